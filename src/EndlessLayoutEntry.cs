/*
 * Marks one spawn spot with a type and rank, and its radius bounds where objects scatter. In the
 * editor it is drawn as a wire sphere, red for enemy spots and blue for others.
 */
using UnityEngine;

public class EndlessLayoutEntry : MonoBehaviour
{
    public EndlessSpawnType type;
    public EndlessSpawnRank rank;
    public float radius = 2;

    
    void OnDrawGizmos()
    {
        Gizmos.color = type == EndlessSpawnType.Enemy ? Color.red : Color.blue;
        Gizmos.DrawWireSphere(transform.position, radius);
    }
}
