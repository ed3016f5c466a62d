/*
 * Collects tagged objects touching a charge attack's trigger and applies the skill hit plus a
 * knockback in one of three modes. With neither hitOnTick nor hitOnAnimTrigger set, each
 * qualifying enter shakes the camera, continues the skill (or calls bmm.Attack when no skill is
 * set), knocks back everything collected, then clears the list. With hitOnTick, Update counts down
 * skill.timer and on expiry continues the skill and knocks back all current overlaps, while exits
 * keep the list current. With hitOnAnimTrigger, only the list is maintained here.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChargeColliderManager : MonoBehaviour
{
    public BaseMovementManager bmm;
    public AttackSkillInfo skill;
    public bool hitOnTick, hitOnAnimTrigger;
    float timer;
    public List<GameObject> collidingGameObjects = new List<GameObject>();
    public string tagToLookFor = "Enemy";

    private void OnEnable()
    {
        collidingGameObjects.Clear();
        if (hitOnTick && skill)
        {
            // Restarting the countdown on enable makes the first tick land one full skill.timer
            // after activation.
            timer = skill.timer;
        }
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        if (col.gameObject.tag == tagToLookFor || col.gameObject.tag == "Breakable")
        {
            if (!collidingGameObjects.Contains(col.gameObject))
            {
                // A smashable object that is already being destroyed is not collected, so it gets
                // no further hits or knockback.
                if (col.GetComponent<SmashableObject>()) //If what we're hitting is a breakable bit (i.e. a rock)
                {
                    if (!col.GetComponent<SmashableObject>().isBeingDestroyed) //As long as the thing we're hitting isn't destroyed yet, collide with it
                    {
                        collidingGameObjects.Add(col.gameObject);
                    }
                } //end if is a smashable object

                else
                {
                    collidingGameObjects.Add(col.gameObject);
                }
            } //end if gameobject has been hit

            // This immediate-hit path runs on every qualifying enter, even when the object was not
            // added to the list.
            if (hitOnTick == false && hitOnAnimTrigger == false)
            {
                CameraManager.ShakeCamera(0.20f, 0.2f);
                if (skill == null)
                    bmm.Attack();
                else if (bmm.currentSkillData != null && bmm.currentSkillData.skillInfo != null)
                {
                    // Aggregate data is passed only when the owner has current skill data with
                    // skill info; otherwise the skill continues with null.
                    skill.ContinueSkill(bmm, bmm.currentSkillData.AggregateData);
                }
                else
                {
                    skill.ContinueSkill(bmm, null);
                }

                foreach (GameObject collidingObj in collidingGameObjects)
                {
                    if (collidingObj)
                    {
                        Knockback(collidingObj.GetComponent<Rigidbody2D>());
                    }
                }

                // Clearing after each hit means the same object can be hit again on its next
                // enter.
                collidingGameObjects.Clear();
            }
        }
    }

    void Update()
    {
        // While global input is restricted the countdown is paused, so no ticks happen during
        // menus or cutscenes.
        if (PlayerManager.GetGlobalInputAccess() != InputAccess.AllowAll)
        {
            return;
        }

        if (hitOnTick && skill)
        {
            timer -= Time.deltaTime;
            if (timer <= 0)
            {
                skill.ContinueSkill(bmm, null);
                foreach (GameObject collidingObj in collidingGameObjects)
                {
                    if (collidingObj)
                    {
                        Knockback(collidingObj.GetComponent<Rigidbody2D>());
                    }
                }

                // Resetting to the full interval drops any overshoot; with a timer of 0.5, ticks
                // come every 0.5 seconds plus up to one frame.
                timer = skill.timer;
            }
        }
    }

    void OnTriggerExit2D(Collider2D col)
    {
        // In immediate mode the list is already cleared per hit, so exits only matter for the tick
        // and animation-trigger modes.
        if (hitOnTick || hitOnAnimTrigger)
        {
            if (collidingGameObjects.Contains(col.gameObject))
                collidingGameObjects.Remove(col.gameObject);
        }
    }

    void Knockback(Rigidbody2D targetRb)
    {
        if (targetRb == null) return;

        // Targets whose own Collider2D is a trigger are not pushed.
        if ((targetRb.GetComponent<Collider2D>()).isTrigger)
        {
            return;
        }
        Vector2 launchForceNormalized = (Vector2)(targetRb.transform.position - bmm.transform.position);
        launchForceNormalized.Normalize();
        // The components are swapped, then each is given the sign of the launch direction. For
        // example, launch (-0.6, 0.8) gives (0.8, -0.6), which is flipped to (-0.8, 0.6). A
        // straight-up launch of (0, 1) gives a push of (1, 0).
        Vector2 perpendicularToLaunch = new Vector2(launchForceNormalized.y, launchForceNormalized.x);
        if (launchForceNormalized.x < 0 && perpendicularToLaunch.x > 0)
        {
            perpendicularToLaunch.x *= -1;
        }
        if (launchForceNormalized.x > 0 && perpendicularToLaunch.x < 0)
        {
            perpendicularToLaunch.x *= -1;
        }
        if (launchForceNormalized.y < 0 && perpendicularToLaunch.y > 0)
        {
            perpendicularToLaunch.y *= -1;
        }
        if (launchForceNormalized.y > 0 && perpendicularToLaunch.y < 0)
        {
            perpendicularToLaunch.y *= -1;
        }
        // Normalizing fixes the impulse magnitude at 50, whatever the distance to the target.
        targetRb.AddForce(perpendicularToLaunch.normalized * 50, ForceMode2D.Impulse);
    }
}
