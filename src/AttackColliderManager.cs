/*
 * Tracks the game objects with a matching tag that currently overlap this object's 2D trigger
 * collider. StartColliding sets the tag and, when GameSync.instance is null, clears the list and
 * toggles the collider so overlaps are detected afresh; StopColliding clears the list and disables
 * the collider. Trigger enter and exit callbacks add and remove entries. Destroyed objects are
 * pruned on each callback and on every read of CollidingGameObjects.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AttackColliderManager : MonoBehaviour
{
    private Collider2D attackCollider;
    [SerializeField]
    private string tagToLookFor = "Enemy";
    private List<GameObject> collidingGameObjects = new List<GameObject>();

    public List<GameObject> CollidingGameObjects
    {
        get
        {
            RemoveNulls();
            return collidingGameObjects;
        }
    }

    public void StartColliding(string tag)
    {
        // Restarts only when the tag changes or the collider is disabled, so a repeated call with
        // the same tag on an enabled collider keeps the current list.
        if (tagToLookFor != tag || (attackCollider != null && !attackCollider.enabled))
        {
            tagToLookFor = tag;
            if (GameSync.instance == null)
            {
                // We don't want to clear the list if we're in multiplayer, because it might be resyncing
                collidingGameObjects.Clear();
                if (attackCollider != null)
                {
                    // We clear out the collisions before starting to check by turning it off and on again
                    attackCollider.enabled = false;
                    attackCollider.enabled = true;
                }
            }
        }
    }

    public void StopColliding()
    {
        if (attackCollider != null && GameSync.instance == null)
        {
            collidingGameObjects.Clear();
            attackCollider.enabled = false;
        }
    }

    void Awake()
    {
        attackCollider = GetComponent<Collider2D>();
        StopColliding();
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        // The Contains check keeps each object in the list at most once, even if it has several
        // colliders entering.
        if (IsRightTag(col.gameObject.tag) && !collidingGameObjects.Contains(col.gameObject))
        {
            collidingGameObjects.Add(col.gameObject);
        }

        RemoveNulls();
    }

    void OnTriggerExit2D(Collider2D col)
    {
        collidingGameObjects.RemoveAll((GameObject g) => { return g == col.gameObject; });
        RemoveNulls();
    }

    private bool IsRightTag(string tag)
    {
        // "Breakable" objects match whatever the tag is, and "Familiar" objects also match while
        // the tag is "Player".
        return tag == tagToLookFor || (tagToLookFor == "Player" && tag == "Familiar") || tag == "Breakable";
    }

    private void RemoveNulls()
    {
        // Destroyed Unity objects compare equal to null, so this drops objects that were destroyed
        // while still overlapping.
        collidingGameObjects.RemoveAll((GameObject g) => { return g == null; });
    }
}
