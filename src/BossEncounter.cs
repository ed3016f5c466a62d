/*
 * Starts the boss music and arena wave on Start, then destroys its own object once the child
 * BossPhaseManager reports Done.
 */
using UnityEngine;

public class BossEncounter : MonoBehaviour
{
    BossPhaseManager bossPhaseManager;

    void Start()
    {
        MusicManager.PlayCombat("HardBossFight");
        GraveyardManager.Instance.NewArenaWaveStarted();
        bossPhaseManager = GetComponentInChildren<BossPhaseManager>();
    }
    
    void Update()
    {
        if (bossPhaseManager.Done)
        {
            Destroy(this.gameObject);
        }
    }
}
