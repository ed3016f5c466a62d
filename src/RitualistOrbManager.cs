/*
 * Keeps a player's queue of orbs. On the local player it spawns one every orbTime seconds up to
 * OrbLimit while menus leave input open, consumes the oldest on UseOrb, and broadcasts the new
 * count. Other clients rebuild the same number of orbs through the registered handler. Orbs closer
 * than 0.25 units are pushed apart each frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using RemoteCallKey = RemoteCall.Key;

public class RitualistOrbManager : MonoBehaviour {
	[SerializeField]
	RitualistOrb orbPrefab;

	[SerializeField]
	Transform followTarget;
	
	[SerializeField]
	float orbTime = 0.5f;
	
	PlayerControls playerControls;
	
	List<RitualistOrb> orbs;
	float timer;
	
	Animator animator;
	
	public int OrbLimit { get; set; }
	
	/// <summary>
	/// True only when the oldest orb has finished its ready delay.
	/// </summary>
	public bool HasOrb {
		get {
			ClearNullOrbs();
			return orbs.Count > 0 && orbs[0].Ready;
		}
	}
	
	public void UseOrb() {
		if (playerControls.IsLocalBmm) {
			RemoveOrb();
			SyncOrbCount();
		}
	}
	
	void Awake() {
		// Every instance registers the same static method, which RemoteCall accepts as a repeat.
		RemoteCall.RegisterHandler<GameObject, int>(RemoteCallKey.RitualistSetOrbCount, SetOrbCountRemotely);
		playerControls = GetComponent<PlayerControls>();
		animator = GetComponent<Animator>();
		orbs = new List<RitualistOrb>();
		OrbLimit = 3;
	}
	
	void Update() {
		ClearNullOrbs();
		
		if (!playerControls.IsLocalBmm) {
			return;
		}
		
		animator.SetBool("HasOrb", HasOrb);
		
		if (orbs.Count >= OrbLimit) {
			timer = 0f;
		} else {
			bool menuOpen = playerControls.inputAccess == InputAccess.BlockAll ||
				playerControls.inputAccess == InputAccess.OnlyMenu;
			if (!menuOpen) {
				timer += Time.deltaTime;
				if (timer > orbTime) {
					// Subtracting keeps the overshoot, so a 0.6 s wait with orbTime 0.5 leaves 0.1
					// s toward the next orb.
					timer -= orbTime;
					AddOrb();
					SyncOrbCount();
				}
			}
		}
		
		for (int i = 0; i < orbs.Count; i++) {
			for (int j = i + 1; j < orbs.Count; j++) {
				var orbITransform = orbs[i].transform;
				var orbJTransform = orbs[j].transform;
				
				Vector2 diff = orbITransform.position - orbJTransform.position;
				float mag = diff.magnitude;
				// Each overlapping pair moves apart along its offset by (0.25 - distance), scaled
				// by up to 2*dt, half to each orb; coincident orbs at distance 0 are left alone.
				if (mag > 0f && mag < 0.25f) {
					var push = Mathf.Min(1f, Time.deltaTime * 2f) *
						(0.25f - mag) * (diff / mag);
					
					orbITransform.position += (Vector3)push / 2f;
					orbJTransform.position -= (Vector3)push / 2f;
				}
			}
		}
	}
	
	void AddOrb() {
		RitualistOrb orb = (RitualistOrb)Instantiate(
			orbPrefab,
			followTarget.position + Vector3.down / 2f,
			Quaternion.identity
		);
		orb.transform.parent = SceneParent.InstanceTransform;
		orb.FollowTarget = followTarget;
		orbs.Add(orb);
	}
	
	void RemoveOrb() {
		ClearNullOrbs();
		if (orbs.Count > 0) {
			orbs[0].Use();
			orbs.RemoveAt(0);
		}
	}
	
	void ClearNullOrbs() {
		for (int i = 0; i < orbs.Count; ) {
			if (orbs[i] == null) {
				orbs.RemoveAt(i);
			} else {
				i++;
			}
		}
	}
	
	void SyncOrbCount() {
		RemoteCall.Send(SetOrbCountRemotely, gameObject, orbs.Count);
	}
	
	// Handler
	static void SetOrbCountRemotely(GameObject gameObject, int orbCount) {
		var manager = gameObject.GetComponent<RitualistOrbManager>();
		// The local player's own broadcast echoes back too and is ignored, since its orbs are
		// already current.
		if (manager != null && !manager.playerControls.IsLocalBmm) {
			manager.SetOrbCount(orbCount);
		}
	}
	
	void SetOrbCount(int orbCount) {
		// Clamps to OrbLimit, then adds new orbs or removes the oldest until the counts match.
		orbCount = Mathf.Min(orbCount, OrbLimit);
		ClearNullOrbs();
		while (orbs.Count < orbCount) {
			AddOrb();
		}
		while (orbs.Count > orbCount) {
			RemoveOrb();
		}
	}
}
