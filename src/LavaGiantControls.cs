/*
 * Drives the lava giant boss. On wake it registers a remote handler for knee revival, finds the
 * knee stats manager among its children, swaps which creatures its spawners produce based on event
 * flags, and triggers a tomb's Explode animation. Arm blade angle and solar prayer reticle changes
 * go through the local player's network object when GameSync exists and are applied directly
 * otherwise. The Internal methods are the ones that change the scene. Knee damage and knee revival
 * are likewise sent through the network or RemoteCall instead of being applied in place.
 */
using UnityEngine;
using System.Collections.Generic;

public class LavaGiantControls : BasicEnemyAI
{
    public Transform armbladeParent;
    public GameObject stonePrisonReticle;
    public GameObject snakePrefab;
    public GameObject boarPrefab;
    public GameObject ghostPrefab;
    public Transform solarPrayerParent;
    public int sunCultistSpawnCounter = 0;
    public List<EnemySpawner> sunCultistSpawners = new List<EnemySpawner>();
    public List<EnemySpawner> friendlySpawners = new List<EnemySpawner>();
    public List<Transform> solarPrayerTargets = new List<Transform> ();

    private BaseStatsManager kneeStatsManager;

    protected override void Awake ()
    {
        base.Awake ();

        // Registers ReviveKneesRemotely under its key so that ReviveKnees can send to it. The
        // handler is static and finds the giant through the GameObject it receives.
        RemoteCall.RegisterHandler<GameObject>(RemoteCall.Key.LavaGiantReviveKnees, ReviveKneesRemotely);

        // Find the kneeStatsManager
        BaseStatsManager[] stats = GetComponentsInChildren<BaseStatsManager>();
        // GetComponentsInChildren also returns this object's own stats manager, so that one is
        // skipped. The first other stats manager found is treated as the knees.
        foreach (BaseStatsManager stat in stats)
        {
            if (stat.gameObject != gameObject)
            {
                kneeStatsManager = stat;
                break;
            }
        }

        if (kneeStatsManager != null)
        {
            Debug.Log("LavaGiantControls found knees: " + kneeStatsManager.name, kneeStatsManager);
        }
        else
        {
            Debug.LogWarning("LavaGiantControls couldn't find knees");
        }

        PlayerData leaderData = PlayerManager.GetLeader();
        // Flags are checked in priority order. BossSnakes replaces the sun cultist spawns;
        // otherwise boars or ghosts go to the friendly spawners, which are also activated. Only
        // one branch applies, and nothing changes when there is no leader.
        if (leaderData != null)
        {
            if (EventFlagManager.GetEventFlag("BossSnakes") > 0)
            {
                for (int i = 0; i < sunCultistSpawners.Count; i++)
                {
                    sunCultistSpawners [i].enemyPrefab = snakePrefab;
                }
            }
            else if (EventFlagManager.GetEventFlag("BossAnimals") > 0)
            {
                for (int i = 0; i < friendlySpawners.Count; i++)
                {
                    friendlySpawners [i].enemyPrefab = boarPrefab;
                    friendlySpawners [i].gameObject.SetActive(true);
                }
            }
            else if (EventFlagManager.GetEventFlag("BossVengeful") > 0)
            {
                for (int i = 0; i < friendlySpawners.Count; i++)
                {
                    friendlySpawners [i].enemyPrefab = ghostPrefab;
                    friendlySpawners [i].gameObject.SetActive(true);
                }
            }
        }

        // Falls back to the super tomb when the normal tomb is not found. If neither exists,
        // nothing is triggered.
        GameObject tomb = GameObject.Find("Lava_BossTomb");
        if (tomb == null)
        {
            tomb = GameObject.Find("Lava_BossSuperTomb");
        }

        if (tomb)
        {
            tomb.GetComponent<Animator>().SetTrigger("Explode");
        }
    }

    protected override void TriggerAttack(int index)
    {
        base.TriggerAttack(index);
        // Every attack also shakes the camera briefly.
        CameraManager.ShakeCamera(0.3f, 0.3f);
    }

    public override void Die(DamageInfo damageInfo)
    {
        base.Die(damageInfo);

        // Only the first spawned enemy of each sun cultist spawner is sent Die. Empty lists and
        // destroyed entries are skipped.
        foreach (EnemySpawner spawner in sunCultistSpawners)
        {
            if (spawner.spawnList.Count > 0 && spawner.spawnList [0] != null)
            {
                spawner.spawnList[0].gameObject.SendMessage("Die", damageInfo, SendMessageOptions.DontRequireReceiver);
            }
        }

        // Stops the behaviour tree so the dead boss runs no further tasks.
        GetComponent<NodeCanvas.GraphOwner>().StopBehaviour();
    }

    public void PropagateKneeDamage(DamageInfo damageInfo)
    {
        // Forwards the damage data along with this giant's NetworkIdentity through the local
        // player's object.
        GameSync.instance.localPlayerObj.PropagateLavaGiantKneeDamage(damageInfo.damageData, GetComponent<UnityEngine.Networking.NetworkIdentity>());
    }

    public void ApplyKneeDamage(DamageInfo damageInfo)
    {
        if (kneeStatsManager != null)
        {
            // Without DontRequireReceiver, SendMessage logs an error if nothing on the knees
            // handles Damage.
            kneeStatsManager.SendMessage("Damage", damageInfo);
        }
    }

    public void SetArmBladeAngle(float angle)
    {
        // Offline there is no GameSync, so the angle is applied locally at once.
        if (GameSync.instance)
        {
            GameSync.instance.localPlayerObj.NetworkSetLavaGiantArmBladeAngle(angle);
        }
        else
        {
            InternalSetArmBladeAngle(angle);
        }
    }

    public void InternalSetArmBladeAngle(float angle)
    {
        // Sets the absolute Z rotation in degrees, replacing any previous angle.
        armbladeParent.eulerAngles = new Vector3(0, 0, angle);
    }

    public void InternalContinueStomp()
    {
        // Looks up the stomp skill by type on every call. Find returns null if the giant has no
        // LavaGiant_Stomp.
        BasicSkillInfo stompSkill = skillManager.allCharacterSkills.Find(s => s is LavaGiant_Stomp);
        stompSkill.ContinueSkill(this, null);
    }

    public void SetSolarPrayerReticleActive(Transform reticle, bool active)
    {
        // Maps a reticle transform to its index so that the network call can carry an int. A
        // transform not in the list is ignored.
        for (int i = 0; i < solarPrayerTargets.Count; i++)
        {
            if (solarPrayerTargets[i] == reticle)
            {
                SetSolarPrayerReticleActive(i, active);
                break;
            }
        }
    }

    public void SetSolarPrayerReticleActive(int index, bool active)
    {
        if (GameSync.instance)
        {
            GameSync.instance.localPlayerObj.NetworkSetLavaGiantSolarPrayerReticleActive(index, active);
        }
        else
        {
            InternalSetSolarPrayerReticleActive(index, active);
        }
    }

    public void InternalSetSolarPrayerReticleActive(int index, bool active)
    {
        // The index must be within solarPrayerTargets.
        solarPrayerTargets[index].gameObject.SetActive(active);
    }

    public void ReviveKnees()
    {
        // Does not revive here; it sends this GameObject to ReviveKneesRemotely through
        // RemoteCall.
        RemoteCall.Send<GameObject>(ReviveKneesRemotely, gameObject);
    }

    public static void ReviveKneesRemotely(GameObject gameObject)
    {
        LavaGiantControls lavaGiantControls = gameObject.GetComponent<LavaGiantControls>();
        if (lavaGiantControls == null)
        {
            Debug.LogError("ReviveKneesRemotely: Couldn't find lava giant controls");
            return;
        }
        BaseStatsManager kneeStats = lavaGiantControls.kneeStatsManager;
        // Only a dead knee is revived: it gets full health, is marked alive, is moved back to its
        // original layer and is reactivated.
        if (kneeStats != null && kneeStats != null && kneeStats.stats.dead)
        {
            kneeStats.stats.Health = kneeStats.stats.MaxHealth;
            kneeStats.stats.dead = false;
            kneeStats.gameObject.layer = kneeStats.originalLayer;
            kneeStats.GetComponent<Collider2D>().enabled = true;
            kneeStats.gameObject.SetActive(true);
        }
    }
}
