// Added to the game manager at start-up (GameManager.Awake); the game reads none of its members: the mouse's
// owner comes from PlayerManager.MousePlayerNumber.
using UnityEngine;

public class MouseManager : MonoBehaviour
{
}
