/*
 * Runs one instantiated boss phase. BeginPhase teleports the players into place and wakes the
 * child spawners with spawn effects; Update then counts down the preparation time. If no objective
 * spawner is still keeping the phase alive, the defeat sequence runs; otherwise, when the
 * countdown ends, the objectives turn invincible and the child attacks fire for a fixed window.
 * Done becomes true when that window ends or the phase is defeated, and the owner then calls
 * EndPhase, which saves the objective's health into the shared BossPhaseData and destroys the
 * phase. The timers pause while global input is restricted.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/*  BossPhase encapsulates a few things:
    Preparation - where the player can fight
    During - where the boss defends and has attacks to dodge
    Defeat - where the boss falls over in pain
*/
public class BossPhaseData
{
    /// <summary>
    /// Kept per phase by BossPhaseManager: EndPhase writes the surviving objective's health here
    /// and the next BeginPhase restores it, so damage carries across repeated runs. 1 is the
    /// starting value.
    /// </summary>
    public float objectiveHealth = 1f;
}

public class BossPhase : MonoBehaviour
{
    private const float preparationTime = 20f;
    private const float attackTime = 10f;
    public Vector2 playerPosition = new Vector2(0f, 0f);
    public GameObject pwoofPrefab;
    public GameObject spawnFXPrefab;
    public Animator bossAnimator;

    private List<BossPhaseSpawner> spawners;
    private List<BossPhaseAttack> attacks;

    /// <summary>
    /// Cleared by DisableTimer for the final phase, which can then only end through defeat.
    /// </summary>
    private bool useTimer = true;
    private BossPhaseData data;
    private bool phaseStarted;
    /// <summary>
    /// Counts the preparation time down from 20 seconds, then is reset to attackTime for the attack
    /// window.
    /// </summary>
    private float timeLeft = preparationTime;
    private bool attackStarted;
    private bool attackDone;
    private bool beingDefeated;

    public bool Done
    {
        get { return attackDone || Defeated; }
    }

    public bool Defeated
    {
        get;
        private set;
    }

    public void DisableTimer()
    {
        useTimer = false;
    }

    public Coroutine BeginPhase(BossPhaseData _data)
    {
        // Owners can yield on the returned coroutine to wait until every spawner has been woken.
        return StartCoroutine(BeginPhaseCoroutine(_data));
    }

    private IEnumerator BeginPhaseCoroutine(BossPhaseData _data)
    {
        data = _data;

        spawners = new List<BossPhaseSpawner>(GetComponentsInChildren<BossPhaseSpawner>());
        attacks = new List<BossPhaseAttack>(GetComponentsInChildren<BossPhaseAttack>());

        foreach (PlayerData pdata in PlayerManager.Players)
        {
            // Each player lands at the phase position plus playerPosition plus that player's own
            // spawn offset.
            Vector3 nextPos = transform.position + (Vector3)playerPosition + (Vector3)pdata.spawnPos;
            pdata.controls.TeleportTo(nextPos);
        }

        Debug.Log("BossPhase BeginPhase");

        foreach (BossPhaseSpawner spawner in spawners)
        {
            // Objective spawners are woken first and get their saved health; the rest follow one
            // second later.
            if (spawner.KeepsPhaseAlive)
            {
                Instantiate(spawnFXPrefab, spawner.transform.position, Quaternion.identity);
                yield return new WaitForSeconds(0.1f);
                spawner.OnPhaseBegin();
                spawner.SetHealthAmount(data.objectiveHealth);
                yield return new WaitForSeconds(0.1f);
            }
        }

        yield return new WaitForSeconds(1f);

        foreach (BossPhaseSpawner spawner in spawners)
        {
            if (!spawner.KeepsPhaseAlive)
            {
                Instantiate(spawnFXPrefab, spawner.transform.position, Quaternion.identity);
                yield return new WaitForSeconds(0.1f);
                spawner.OnPhaseBegin();
                yield return new WaitForSeconds(0.1f);
            }
        }

        // Updates the pathfinding graph over a box centred on the phase. Update does nothing until
        // phaseStarted is set just after.
        AstarPath.active.UpdateGraphs(new Bounds(transform.position, new Vector2(23, preparationTime)));
        phaseStarted = true;
    }

    public void EndPhase()
    {
        Debug.LogWarning("BossPhase EndPhase");

        BossPhaseSpawner objective = GetObjective();

        // Health is saved only while an objective is still keeping the phase alive; a defeated
        // phase leaves the data untouched.
        if (objective != null)
        {
            data.objectiveHealth = objective.GetHealthAmount();
        }

        if (pwoofPrefab != null)
        {
            GameObject pwoof = Instantiate(pwoofPrefab, transform.position, Quaternion.identity);
            pwoof.transform.parent = SceneParent.InstanceTransform;
        }

        // Unity destroys the object at the end of the frame, so the graph update below still runs
        // and reads this transform.
        Destroy(gameObject);

        AstarPath.active.UpdateGraphs(new Bounds(transform.position, new Vector2(23, preparationTime)));
    }

    private bool ObjectiveKeepingPhaseAlive
    {
        get
        {
            foreach (BossPhaseSpawner spawner in spawners)
            {
                // The null check skips spawners that have been destroyed.
                if (spawner != null && spawner.KeepingPhaseAlive)
                {
                    return true;
                }
            }

            return false;
        }
    }

    private BossPhaseSpawner GetObjective()
    {
        foreach (BossPhaseSpawner spawner in spawners)
        {
            if (spawner != null && spawner.KeepingPhaseAlive)
            {
                return spawner;
            }
        }

        return null;
    }

    private void Update()
    {
        // The timers freeze while input is blocked, for example during the manager's transition
        // flash.
        if (PlayerManager.GetGlobalInputAccess() != InputAccess.AllowAll)
            return;

        if (phaseStarted)
        {
            timeLeft = Mathf.Max(0f, timeLeft - Time.deltaTime);

            if (!attackStarted)
            {
                foreach (BossPhaseAttack attack in attacks)
                {
                    attack.UpdateCountdown(timeLeft);
                }

                // This is checked on every preparation frame; DoDefeat's flag keeps the defeat
                // coroutine from starting twice.
                if (!ObjectiveKeepingPhaseAlive)
                {
                    DoDefeat();
                }
                else if (useTimer && timeLeft <= 0f)
                {
                    BeginAttack();
                }
            }
            else if (!attackDone && timeLeft <= 0f)
            {
                // Once the 10-second attack window runs out, Done turns true and the owner ends
                // the phase.
                attackDone = true;
            }
        }
    }

    private void DoDefeat()
    {
        if (!beingDefeated)
        {
            beingDefeated = true;
            StartCoroutine(DefeatCoroutine());
        }
    }

    private IEnumerator DefeatCoroutine()
    {
        // Without a boss animator, the phase is marked defeated in the same frame. With one, all
        // enemies are killed and the power-down animations get seven seconds to play.
        if (bossAnimator != null)
        {
            GameManager.Instance.KillAllEnemies();
            bossAnimator.SetTrigger("PowerDown");
            bossAnimator.SetTrigger("Melt");
            yield return new WaitForSeconds(7f);
        }

        Defeated = true;
    }

    private void BeginAttack()
    {
        foreach (BossPhaseSpawner spawner in spawners)
        {
            if (spawner != null && spawner.KeepingPhaseAlive)
            {
                spawner.SetInvincible();
            }
        }

        attackStarted = true;
        timeLeft = attackTime;

        foreach (BossPhaseAttack attack in attacks)
        {
            // Attacks get 9 of the 10 seconds, so they finish before the window closes.
            attack.BeginAttack(attackTime * 0.9f);
        }
    }
}
