/*
 * One myth-generation rule: a condition string, the target text it yields and its priority.
 */
using UnityEngine;
using System;

[Serializable]
public class MythGenRule : IValidator
{
    public string condition;
    public string target;
    public int priority;

    /// <summary>
    /// Returns false at the first problem: an empty condition, an empty target, or a priority below
    /// 1. name prefixes the logged messages.
    /// </summary>
    public bool Validate(string name = "")
    {
        if (string.IsNullOrEmpty(condition))
        {
            if (Util.Debug)
                Debug.LogError(name + ": rule condition is null");
            return false;
        }
        if(string.IsNullOrEmpty(target))
        {
            if (Util.Debug)
                Debug.LogError(name + ": rule target is null");
            return false;
        }
        if(priority < 1)
        {
            if (Util.Debug)
                Debug.LogError(name + ": rule priority is invalid");
            return false;
        }
        return true;
    }
}
