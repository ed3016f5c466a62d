/*
 * Runs the Spirit Guardian's bombing attack: aiming reticles are spawned on living players on a
 * repeating timer, and all of them are removed when bombing ends. Begin and end go through
 * RemoteCall using static handlers registered in Awake. Those handlers have no instance, so they
 * find one in the scene and call its private start or stop method.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpiritGuardianBombingLogic : MonoBehaviour
{
    public GameObject aimingReticlePrefab;
    private List<GameObject> aimingReticles = new List<GameObject>();

    private void Awake()
    {
        RemoteCall.RegisterHandler(RemoteCall.Key.SpiritGuardianBeginBombing, BeginBombingFromNetwork);
        RemoteCall.RegisterHandler(RemoteCall.Key.SpiritGuardianEndBombing, EndBombingFromNetwork);
    }

    public void BeginBombing()
    {
        RemoteCall.Send(BeginBombingFromNetwork);
    }

    public void EndBombing()
    {
        RemoteCall.Send(EndBombingFromNetwork);
    }

    private static SpiritGuardianBombingLogic FindBombingLogic()
    {
        // Takes the first instance found; if none is in the scene, indexing the empty array
        // throws.
        var objects = FindObjectsOfType(typeof(SpiritGuardianBombingLogic)) as SpiritGuardianBombingLogic[];
        return objects[0];
    }

    private static void BeginBombingFromNetwork()
    {
        FindBombingLogic().InternalBeginBombing();
    }

    private static void EndBombingFromNetwork()
    {
        FindBombingLogic().InternalEndBombing();
    }

    private void InternalEndBombing()
    {
        // StopAllCoroutines also cancels staggered spawns that are still waiting, so no reticle
        // appears after bombing ends.
        CancelInvoke("SpawnReticlesOnAllPlayers");
        StopAllCoroutines();

        for (int i = 0; i < aimingReticles.Count; i++)
        {
            Destroy(aimingReticles[i].gameObject);
        }

        aimingReticles.Clear();
    }

    private void InternalBeginBombing()
    {
        // The first volley comes 3 s after start and then one every 12 s, until the CancelInvoke
        // in InternalEndBombing stops it by the same method name.
        InvokeRepeating("SpawnReticlesOnAllPlayers", 3.0f, 12.0f);
    }

    private void SpawnReticlesOnAllPlayers()
    {
        // Players are staggered 1.5 s apart, so with four players the reticles appear 0, 1.5, 3
        // and 4.5 s into each volley.
        float delay = 0.0f;

        foreach (PlayerData pData in PlayerManager.Players)
        {
            StartCoroutine(SpawnRetOnPlayer(pData, delay));
            delay += 1.5f;
        }
    }

    private IEnumerator SpawnRetOnPlayer(PlayerData pData, float delay)
    {
        yield return new WaitForSeconds(delay);

        // Death is checked after the wait, so a player who dies while waiting gets no reticle.
        if (!pData.stats.dead)
        {
            Vector3 spawnPos = pData.controls.gameObject.transform.position;
            GameObject newRet = Instantiate(aimingReticlePrefab, spawnPos, Quaternion.identity) as GameObject;
            newRet.transform.parent = SceneParent.InstanceTransform;
            newRet.GetComponent<SpiritGuardianAimingReticleLogic>().StartFollowing(pData);
            aimingReticles.Add(newRet);
        }
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
    }
}
