/*
 * Exposes the layout's spawn spots: every EndlessLayoutEntry on or beneath this object, inactive
 * ones included, gathered into a new list on each read.
 */
using UnityEngine;
using System.Collections.Generic;

public class EndlessLayout : MonoBehaviour
{

    public List<EndlessLayoutEntry> Entries
    {
        get
        {
            return new List<EndlessLayoutEntry>(GetComponentsInChildren<EndlessLayoutEntry>(true));
        }
    }
    
}
