// Marks a ClassSelectPanel that runs inside the online lobby (ClassSelectPanel tests for it).
using UnityEngine;

public class LobbyClassSelectPanel : MonoBehaviour
{
}
