// Body-sync component that some networked prefabs carry; enemies remove it, nothing else of it is used.
using UnityEngine;

public class NetworkRigidbodyUpdater : MonoBehaviour
{
}
