/*
 * Runs a boss fight as a series of phase prefabs picked at random, never repeating the previous
 * phase while another remains. Before each phase a flash animation plays with all input blocked.
 * The phase is then instantiated as a child, started and polled until Done, and if it was defeated
 * its slot in phasePrefabs is set to null. Once every slot is null the final phase runs, and when
 * no phase is left Done becomes true for BossEncounter.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class BossPhaseManager : MonoBehaviour
{
    [SerializeField]
    private Animator flashAnimator;

    [Header("Alternate until defeated:")]
    [SerializeField]
    private List<BossPhase> phasePrefabs;

    [Header("Followed by:")]
    [SerializeField]
    private BossPhase finalPhase;

    private BossPhase previousPhasePrefab;
    private BossPhase activePhasePrefab;
    private BossPhase activePhase;
    private List<BossPhaseData> phaseDataList;
    private float betweenPhaseDelay;

    public bool Done
    {
        get;
        private set;
    }

    private void Start()
    {
        // One data entry per slot, matched by index, so objective health carries over each time
        // that slot's phase repeats.
        phaseDataList = new List<BossPhaseData>();

        foreach (BossPhase phase in phasePrefabs)
        {
            phaseDataList.Add(new BossPhaseData());
        }

        StartCoroutine(RunAllPhases());
    }

    private IEnumerator RunAllPhases()
    {
        BossPhase selectedPhase = SelectNextPhase();

        while (selectedPhase != null)
        {
            yield return StartCoroutine(RunPhase(selectedPhase));

            yield return new WaitForSeconds(4f); 
            
            selectedPhase = SelectNextPhase();

            // Waits for input to be unblocked before starting the next flash.
            while (PlayerManager.GetGlobalInputAccess() != InputAccess.AllowAll)
            {
                yield return null;
            }
        }

        Debug.Log("Phases over");

        Done = true;
    }

    private IEnumerator StartFlash()
    {
        PlayerManager.SetGlobalInputAccess(InputAccess.BlockAll);
        
        flashAnimator.SetBool("Active", true);

        bool running = true;

        while (running)
        {
            yield return null;

            AnimatorStateInfo state = flashAnimator.GetCurrentAnimatorStateInfo(0);
            // Keeps waiting until the animator has entered the Active state and played it through
            // once. The first frame is skipped so the bool change can take effect.
            running = !state.IsName("Active") || state.normalizedTime < 1f;
        }

        flashAnimator.SetBool("Active", false);

        PlayerManager.SetGlobalInputAccess(InputAccess.AllowAll);
    }

    private BossPhase SelectNextPhase()
    {
        var possibles = new List<BossPhase>();

        foreach (BossPhase phase in phasePrefabs)
        {
            if (phase != null && phase != previousPhasePrefab)
            {
                possibles.Add(phase);
            }
        }

        // Trace with slots A and B after A ran: B is chosen. If B was defeated, only A is left and
        // this fallback allows it. Once both slots are null the final phase follows, and after it
        // has run nothing is returned.
        if (possibles.Count == 0)
        {
            // maybe the last one was removed from the list, allow any
            foreach (BossPhase phase in phasePrefabs)
            {
                if (phase != null)
                {
                    possibles.Add(phase);
                }
            }
        }

        if (possibles.Count == 0 && previousPhasePrefab != finalPhase)
        {
            possibles.Add(finalPhase);
        }

        if (possibles.Count == 0)
        {
            return null;
        }

        return possibles[Random.Range(0, possibles.Count)];
    }

    private IEnumerator RunPhase(BossPhase phasePrefab)
    {
        yield return StartCoroutine(StartFlash());

        Debug.Log("BeginPhase " + phasePrefab);
        activePhasePrefab = phasePrefab;
        activePhase = (BossPhase)GameObject.Instantiate(phasePrefab, transform.position, transform.rotation);
        activePhase.transform.parent = transform;

        if (phasePrefab == finalPhase)
        {
            // The final phase has no timer, so it ends only by being defeated.
            activePhase.DisableTimer();
        }

        int phaseIndex = phasePrefabs.IndexOf(phasePrefab);
        BossPhaseData data;

        if (phaseIndex >= 0)
        {
            data = phaseDataList[phaseIndex];
        }
        else
        {
            // IndexOf gives -1 for a phase absent from the list, which then gets fresh data on
            // each run.
            data = new BossPhaseData();
        }

        yield return activePhase.BeginPhase(data);

        while (!activePhase.Done)
        {
            yield return null;
        }

        previousPhasePrefab = activePhasePrefab;

        if (activePhase.Defeated)
        {
            Debug.LogWarning("removing defeated phase");
            int index = phasePrefabs.IndexOf(activePhasePrefab);

            if (index >= 0)
            {
                // Setting the slot to null rather than removing it keeps indices aligned with
                // phaseDataList.
                phasePrefabs[index] = null;
            }
        }

        activePhase.EndPhase();
        activePhase = null;
        activePhasePrefab = null;
    }
}
