/*
 * Sets the Animator's Wave integer to the number of arena waves started since this object's Start,
 * re-reading GraveyardManager every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class AshurRingWaveDisplay : MonoBehaviour
{
    private Animator animator;
    private int initialWave;

    void Start()
    {
        animator = GetComponent<Animator>();
        initialWave = GraveyardManager.Instance.CurrentArenaWave;
        Refresh();
    }

    void Update()
    {
        Refresh();
    }

    void Refresh()
    {
        int waveDisplayNumber = GraveyardManager.Instance.CurrentArenaWave - initialWave;
        animator.SetInteger("Wave", waveDisplayNumber);
    }
}
