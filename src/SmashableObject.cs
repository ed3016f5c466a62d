/*
 * Breakable object that counts hits, plays an effect and a sound on each hit, and once enough hits
 * land, hides itself, spawns loot and is destroyed. Damage sends a hit through the network sync's
 * local player, or when offline it credits the attacking player's stats and calls Smash directly.
 * Smash starts DelayedDestroy, which sets isBeingDestroyed so later Damage calls are ignored. It
 * then disables visuals, colliders and interactables before destroying the object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class SmashableObject : MonoBehaviour
{

    public int hitsRequired = 1;
    public GameObject particleEffectObject;

    public RandomLootTable lootTable;

    private AudioBankManager abm;
    public bool isBeingDestroyed;
    int curHits = 0;
    // Use this for initialization
    void Awake()
    {

    }

    // Update is called once per frame
    void Update()
    {
    }

    void Start()
    {
        this.abm = GetComponent<AudioBankManager>();
    }

    void Damage(DamageInfo damageInfo)
    {
        // Only Damage checks this flag, so a direct Smash call still counts a hit.
        if (isBeingDestroyed)
        {
            return;
        }

        if (GameSync.instance != null)
        {
            GameSync.instance.localPlayerObj.SmashObject(this.gameObject);
        }
        else if (PlayerManager.Instance)
        {
            PlayerControls player = damageInfo.SourcePlayerControls;
            if (player)
            {
                player.pData.trackingInfo.smashablesSmashed++;
            }
            Smash();
        }

    }

    public void Smash()
    {
        curHits++;
        if (particleEffectObject)
        {
            Instantiate(particleEffectObject, transform.position, Quaternion.identity);
        }

        if (this.abm)
        {
            this.abm.Play("Destroy");
        }

        // With hitsRequired at 3, the first two hits only show the effect and play the sound; the
        // third hit goes on past this point.
        if (curHits < hitsRequired)
        {
            return;
        }

        // The coroutine runs at once until it first yields, so the object is already flagged and
        // hidden before any loot spawns.
        this.StartCoroutine("DelayedDestroy");

        if (!lootTable)
        {
            return;
        }

        List<GameObject> loot = lootTable.GetLoot();
        if (loot != null)
        {
            for (int i = 0; i < loot.Count; i++)
            {
                if (loot[i])
                {
                    // Loot is only created offline or on the server. It is placed at z 0 and put
                    // under the scene parent.
                    if (GameSync.instance == null || GameSync.IsServer())
                    {
                        var newObj = Instantiate(loot[i], new Vector3(transform.position.x, transform.position.y, 0), Quaternion.identity) as GameObject;
                        newObj.AddComponent<LootSlider>();
                        newObj.transform.parent = SceneParent.InstanceTransform;
                    }
                }
            }
        }

        PeriodicEnemySpawner pes = GetComponent<PeriodicEnemySpawner>();
        if (pes != null)
            pes.Smash();

    }

    IEnumerator DelayedDestroy()
    {
        isBeingDestroyed = true;
        foreach (SpriteRenderer sr in GetComponentsInChildren<SpriteRenderer>())
        {
            sr.enabled = false;
        }

        foreach (MeshRenderer mr in GetComponentsInChildren<MeshRenderer>())
        {
            mr.enabled = false;
        }

        foreach (Collider2D col in GetComponentsInChildren<Collider2D>())
        {
            col.enabled = false;
        }

        foreach (InteractableObject interact in GetComponentsInChildren<InteractableObject>())
        {
            interact.enabled = false;
            // This interactable is removed from each player's list of nearby interactables, and a
            // player left with none has the interact panel closed.
            foreach (PlayerData pl in PlayerManager.Players)
            {
                pl.controls.interactables.Remove(interact.gameObject);
                if (pl.controls.interactables.Count == 0)
                {
                    UIManager.CloseInteractPanel(pl.controls.playerNumber);
                }
            }

        }

        if (this.abm)
        {
            // Waits for the length of the audio source's clip so the sound can finish before the
            // object is removed.
            yield return new WaitForSeconds(GetComponent<AudioSource>().clip.length);
        }

        Destroy(this.gameObject);

        yield break;
    }
}
