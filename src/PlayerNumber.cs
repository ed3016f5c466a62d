// Marks the player-number badge of a shop player panel (SkillUpgradePlayerPanel.playerNumberController).
using UnityEngine;

public class PlayerNumber : MonoBehaviour
{
}
