/*
 * A minimal melee mover: on Start it only copies its inspector speed and attack colliders into
 * BaseMovementManager, and its network serialization adds nothing beyond the base class.
 */
using System.Collections.Generic;
using UnityEngine;

public class BasicMeleeAI : BaseMovementManager
{
    public float Speed = 2000f;
    public List<GameObject> AttackColliders;

    void Start()
    {
        speed = Speed;
        attackColliders = AttackColliders;
    }
    
    private void UNetVersion()
    {
    }
    
    public override bool OnSerialize (UnityEngine.Networking.NetworkWriter writer, bool forceAll)
    {
        bool isDirtyLocal = false;
        bool isDirtyBase = base.OnSerialize (writer, forceAll);

        return isDirtyLocal | isDirtyBase;
    }

    public override void OnDeserialize (UnityEngine.Networking.NetworkReader reader, bool initialState)
    {
        base.OnDeserialize (reader, initialState);
    }
}
