/*
 * Keeps an arena object's position and active state in step over UNet. SyncVar hooks call
 * SetPosition and SetActive on clients when the server changes these values. Awake caches
 * components and, on a client, registers this object in its parent chunk's arenaObjects at its
 * index. SetActive switches the collider, movement, sprite, shadow and behaviour tree together.
 */
using NodeCanvas.BehaviourTrees;
using UnityEngine;
using UnityEngine.Networking;

public partial class ArenaObjectSync : NetworkBehaviour
{
    [SyncVar(hook = "SetPosition")]
    public Vector3 pos;

    Collider2D col;
    BaseMovementManager bmm;
    SpriteRenderer sr;
    SpriteRenderer shadowSr;
    BehaviourTreeOwner bto;

    public int index;

    [SyncVar(hook = "SetActive")]
    public bool isActive = true;

    void Awake()
    {
        col = GetComponent<Collider2D>();
        bmm = GetComponent<BaseMovementManager>();
        sr = GetComponent<SpriteRenderer>();
        Transform shadow = transform.Find("shadow");
        if (shadow != null)
        {
            shadowSr = shadow.GetComponent<SpriteRenderer>();
        }
        bto = GetComponent<BehaviourTreeOwner>();
        if (GameSync.instance != null && !GameSync.IsServer())
        {
            // This needs a parent and a serialized index that fits within arenaObjects.
            ArenaChunkInfo chunkInfo = transform.parent.GetComponent<ArenaChunkInfo>();
            if (chunkInfo)
            {
                chunkInfo.arenaObjects[index] = gameObject;
            }
        }
    }

    public override void OnStartClient()
    {
        if (!isActive)
        {
            SetActive(isActive);
        }
        if (pos != Vector3.zero)
        {
            SetPosition(pos);
        }
    }

    public void SetActive(bool active)
    {
        if (col)
        {
            col.enabled = active;
        }
        if (bmm)
        {
            bmm.enabled = active;
        }
        if (sr)
        {
            sr.enabled = active;
        }
        if (shadowSr)
        {
            shadowSr.enabled = active;
        }
        if (bto)
        {
            // Deactivation pauses the behaviour tree instead of stopping it, and activation starts
            // it again.
            if (active)
            {
                bto.StartBehaviour();
            }
            else
            {
                bto.PauseBehaviour();
            }
        }
    }

    public void SetPosition(Vector3 pos)
    {
        transform.position = pos;
    }
}
