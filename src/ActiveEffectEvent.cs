/*
 * A UnityEvent carrying an ActiveEffect, serializable for Inspector-wired listeners.
 */
using System;
using UnityEngine.Events;

[Serializable]
public class ActiveEffectEvent : UnityEvent<ActiveEffect>
{
}
