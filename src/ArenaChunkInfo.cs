/*
 * Runs a combat arena. When a player enters its trigger, OnArenaTriggered teleports the party to a
 * start point, focuses or bounds the camera and raises the wall objects. It then runs the
 * configured waves through DoWave. Each wave fires its actions and then waits on its end
 * condition. CloseArena then lowers the walls, restores the camera and reveals the reward. Update
 * sums boss health into the health bar and sets bossIsDead, which DoWave checks to cut waits and
 * waves short. In networked sessions the server sends open, close and object messages, clients
 * wait on closedFromServer, and graveyard variants gate the start on revived heroes and replace
 * themselves when closed.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Trigger volume that starts the arena; OnArenaTriggered disables it so it fires only once per
/// instance.
/// </summary>
[RequireComponent (typeof (BoxCollider2D))]
public class ArenaChunkInfo : MonoBehaviour {
		
		/// <summary>
		/// Routes player entry to GraveyardArenaTriggered, which refuses to start while any
		/// player's class name contains "Wisp".
		/// </summary>
		public bool isGraveyardArena;

		public NewDialogueGraphInfo heroesMustBeRevivedDialogue;
		
		public bool lockCamera = true;
		
		/// <summary>
		/// Offset (x,y) from the transform plus the arena size. Without a locked camera, the
		/// tracking bounds use the size centred on the transform itself. Example: the default
		/// (0,0,18,11) with the transform at (10,5) gives bounds from (1,-0.5), size 18×11.
		/// </summary>
		public Rect wallRect = new Rect(0,0, 18, 11);
		
		/// <summary>
		/// Awake forces this false whatever the inspector says. It turns true only when a
		/// SpawnBossEnemy action returns a spawn, and OnArenaTriggered clears it after the boss
		/// phase.
		/// </summary>
		public bool isBossFight;
		
		/// <summary>
		/// Set at the start of OnArenaTriggered. TriggerArena and TriggerArenaFromServer check it
		/// so the run starts once, and OnCameraLerpFinished ignores lerps after it.
		/// </summary>
		private bool hasActivated = false;
		
		/// <summary>
		/// Set by Update once combined boss health reaches zero or no bosses remain, and never
		/// reset. Paired with isBossFight, it breaks out of waits and the wave loop.
		/// </summary>
		private bool bossIsDead = false;

		/// <summary>
		/// Set only by CloseArena; any DoWave still running stops after its current wave.
		/// </summary>
		private bool arenaInterrupted = false;

		public Transform cameraLoc;

		public Transform playerStartLoc;

		/// <summary>
		/// Filled in Awake with the children of wallSpawnParent that have no ArenaWallSoundPlayer;
		/// they stay hidden until the arena starts.
		/// </summary>
		private List<GameObject> wallsSpawned = new List<GameObject>();

		/// <summary>
		/// Child of wallSpawnParent that carries the sound player; if several do, the last one seen
		/// is kept. Both wall timers call it.
		/// </summary>
		private ArenaWallSoundPlayer wallSoundPlayer;

		public GameObject wallSpawnParent;
		
		public float wallSpawnShakeMagnitude = 0.1f;
		
		/// <summary>
		/// Regular enemies counted by AllEnemiesDead waits; entries are pruned when null or dead.
		/// </summary>
		private List<BasicEnemyAI> spawnedEnemies = new List<BasicEnemyAI>();
		
		/// <summary>
		/// Cleared when the arena triggers. SpawnBossEnemy adds to it, and Update, selectBoss
		/// actions and spawnAtBoss read it.
		/// </summary>
		private List<BasicEnemyAI> spawnedBosses = new List<BasicEnemyAI>();

		/// <summary>
		/// Only the latest SpawnPrefab result is kept; PrefabDestroyed waits on it and CloseArena
		/// destroys it.
		/// </summary>
		private GameObject spawnedPrefab;

		/// <summary>
		/// Empty object made only when lockCamera is on and cameraLoc is null, giving the camera a
		/// target; CloseArena destroys it.
		/// </summary>
		private GameObject cameraCenterObj;

		/// <summary>
		/// Networked toggles send an object's index in this list rather than the object, so both
		/// sides need the same order. Objects missing from the list send no message.
		/// </summary>
		public List<GameObject> arenaObjects = new List<GameObject>();

		public List<ArenaWave> arenaWaves = new List<ArenaWave>();
		
		public List<ArenaWave> bossDeadWaves = new List<ArenaWave>();

		/// <summary>
		/// Shared group record; every enemy from a SpawnEnemies action is added to it and given
		/// this reference.
		/// </summary>
		public EnemyGroupData egd = new EnemyGroupData();

		private int bossHealthMax;
	
		private int bossHealth;

		/// <summary>
		/// Starts at -1 so the first computed ratio always differs and the bar gets an initial
		/// update.
		/// </summary>
		private float lastHealthBarPercentage = -1;

		public GameObject rewardObject;
		
		public GameObject spawnFXPrefab;
		
	#region Editor
		/// <summary>
		/// Editor drawing: the arena rectangle, a white sphere per enemy spawn action, and a red
		/// sphere per boss spawn at its transform if set, otherwise at its offset.
		/// </summary>
		void OnDrawGizmos () {
	
			Gizmos.DrawWireCube(new Vector3(wallRect.x,wallRect.y,0)+transform.position, new Vector3(wallRect.width, wallRect.height,0));	
			
			for (int i=0; i<arenaWaves.Count; i++) {
				
				for (int j=0; j<arenaWaves[i].arenaActions.Count; j++) {
					if (arenaWaves[i].arenaActions[j].actionType == ArenaActionType.SpawnEnemies) {
						Gizmos.DrawWireSphere((Vector3)arenaWaves[i].arenaActions[j].spawnLocation+transform.position, arenaWaves[i].arenaActions[j].spawnRadius);
						
					} else if (arenaWaves[i].arenaActions[j].actionType == ArenaActionType.SpawnBossEnemy) {
						Gizmos.color = Color.red;
						if (arenaWaves[i].arenaActions[j].spawnAtTransform == null) {
							Gizmos.DrawWireSphere((Vector3)arenaWaves[i].arenaActions[j].spawnLocation+transform.position, arenaWaves[i].arenaActions[j].spawnRadius);
						} else {
							Gizmos.DrawWireSphere(arenaWaves[i].arenaActions[j].spawnAtTransform.position, arenaWaves[i].arenaActions[j].spawnRadius);

						}
						Gizmos.color = Color.white;

					}
				}
				
			}

		}
		
		#endregion
		
		
	#region Main	
		public bool HasActivated () {
			return hasActivated;
		}

		void Awake () {
			
			isBossFight = false;
			
			// Walls start hidden, leaving the arena open until triggered.
			foreach (Transform wall in wallSpawnParent.transform) {
				if (wall.GetComponent<ArenaWallSoundPlayer>() == null) {
					wallsSpawned.Add(wall.gameObject);
				
					wall.gameObject.SetActive(false);
				} else {
					wallSoundPlayer = wall.GetComponent<ArenaWallSoundPlayer>();
				}
			}
			
			// The reward stays hidden until OnArenaTriggered finishes closing the arena.
			if (rewardObject) {
				rewardObject.SetActive(false);
			}
		}
		
		
		/// <summary>
		/// Whole arena run as one coroutine: lock-in, waves, close, reward. The waits between steps
		/// let teleports and the camera move finish before walls rise and input returns.
		/// </summary>
		IEnumerator OnArenaTriggered () {
			
			hasActivated = true;

			if (GetComponent<GraveyardArena>()) {
				GetComponent<GraveyardArena>().OnArenaStarted();
			}

			Debug.Log("OnArenaTriggered");

			// Disabling the collider stops further OnTriggerEnter2D calls on this arena.
			GetComponent<BoxCollider2D>().enabled = false;
			
			spawnedBosses.Clear();
			
			// Input stays blocked until two seconds after the walls begin to appear.
			PlayerManager.SetGlobalInputAccess(InputAccess.BlockAll);

			MiniMapLogic.HideMiniMap();

			// Clears enemies already in the chunk. The query box spans ±width and ±height around
			// the transform, so twice the chunk size. Enemies whose start location lies inside it
			// are destroyed; the rest go back to their start with motion zeroed. Example: a 10×8
			// chunk at (0,0) checks (-10,-8) to (10,8).
			Chunk chu = GetComponent<Chunk>();
			if (chu) {
				Collider2D[] cols = Physics2D.OverlapAreaAll((Vector2)transform.position + new Vector2(-chu.width, -chu.height), (Vector2)transform.position + new Vector2(chu.width, chu.height), LayerMask.GetMask("Enemy"));
				Rect checkArea = new Rect(transform.position.x - chu.width, transform.position.y - chu.height, chu.width*2, chu.height*2);
				foreach (Collider2D col in cols) {
					if (col.tag == "Enemy") {
						BasicEnemyAI beai = col.gameObject.GetComponent<BasicEnemyAI>();
						if (beai) {
							GameObject teleportEffect = Instantiate(spawnFXPrefab, col.transform.position, Quaternion.identity) as GameObject;
							teleportEffect.transform.parent = SceneParent.InstanceTransform;
							if (checkArea.Contains(beai.startLocation)) {
								Destroy(beai.gameObject);
							} else {
								col.transform.position = beai.startLocation;
								beai.MovementInput = Vector2.zero;
								col.gameObject.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
							}
						}
					}
				}
			}
			
			GameManager.PauseAI();
			
			CameraManager.Instance.PauseCameraBounding();
			
			// Players teleport one at a time, 0.2 s each, to the start location plus their own
			// spawn offset, with an effect before and after.
			foreach (PlayerData pdata in PlayerManager.Players) {
				Instantiate(spawnFXPrefab, pdata.controls.transform.position, Quaternion.identity);
				yield return new WaitForSeconds(0.2f);
				Vector3 nextPos = playerStartLoc.position + (Vector3)pdata.spawnPos;
				pdata.controls.TeleportTo(nextPos);
				Instantiate(spawnFXPrefab, pdata.controls.transform.position, Quaternion.identity);
			}
			
			// An active familiar lands one unit below the start location.
			if (PlayerManager.Instance.partyData.isFamiliarActive && FamiliarManager.Instance.familiarInst != null) {
				Instantiate(spawnFXPrefab, FamiliarManager.Instance.familiarInst.transform.position, Quaternion.identity);
				yield return new WaitForSeconds(0.2f);
				Vector3 nextPos = playerStartLoc.position + Vector3.down;
				FamiliarManager.Instance.familiarInst.GetComponent<BaseMovementManager>().TeleportTo(nextPos);
				Instantiate(spawnFXPrefab, FamiliarManager.Instance.familiarInst.transform.position, Quaternion.identity);
			}
			
			// A locked camera focuses on cameraLoc or on a temporary centre object, and this arena
			// joins the camera listeners so OnCameraLerpFinished reaches it. Otherwise tracking
			// continues inside bounds the size of wallRect.
			if (lockCamera) {
				CameraManager.Instance.listeners.Add(gameObject);
				// Template object used only to instantiate the centre; it is destroyed right
				// after.
				GameObject go = new GameObject();
				if (cameraLoc != null) {
					CameraManager.SetCameraMode(CameraMode.Focused, new Vector3(cameraLoc.position.x, cameraLoc.position.y, -100), cameraLoc, 2f);
				} else {
					Transform centerTrans = ((GameObject)Instantiate(go, new Vector3(wallRect.x,wallRect.y,0)+transform.position, Quaternion.identity)).transform;
					cameraCenterObj = centerTrans.gameObject;
					CameraManager.SetCameraMode(CameraMode.Focused, new Vector3(wallRect.x, wallRect.y, -100)+transform.position, centerTrans, 2f);
				}
				Destroy(go);
				
			} else {
				CameraManager.TrackingBounds = new Rect((Vector2)transform.position-wallRect.size/2, wallRect.size);
			}
			
			yield return new WaitForSeconds(1f);

			// Each wall appears after its own random delay between 0 and 0.8 s.
			for (int i=0; i<wallsSpawned.Count; i++) {
				StartCoroutine(ActivateWallOnTimer(wallsSpawned[i].gameObject,UnityEngine.Random.Range(0,0.8f), true));
			}
			
			CameraManager.ShakeCamera(wallSpawnShakeMagnitude, 1f);
			
			yield return new WaitForSeconds(2f);
			
			PlayerManager.SetGlobalInputAccess(InputAccess.AllowAll);
			
			GameManager.ResumeAI();

			// Offline or on the server the waves run here; a client instead waits for
			// CloseArenaFromServer.
			if (GameSync.instance == null || GameSync.IsServer()) {
				yield return StartCoroutine(DoWave(arenaWaves));
				
				// After the boss phase the bar is hidden, each boss's graph owner is disabled and
				// bossDeadWaves plays.
				if (isBossFight) {

					yield return new WaitForSeconds(1f);
					UIManager.SetBossHealthBarVisible(false);
					isBossFight = false;
					
					for (int i=0; i<spawnedBosses.Count; i++) {
						spawnedBosses[i].GetComponent<NodeCanvas.GraphOwner>().enabled = false;
					}
			
			
					yield return StartCoroutine(DoWave(bossDeadWaves));
				}
				// Tells clients to close their copy, identified by this arena's position.
				if (GameSync.instance != null) {
					GameSync.instance.localPlayerObj.CallRpcCloseArena(transform.position);
				}
			} else {
				while (!closedFromServer) {
					yield return null;
				}
			}
			
			yield return new WaitForSeconds(1f);
			
			// CloseArena sets arenaInterrupted, so a wave coroutine still running ends after its
			// current wave.
			yield return StartCoroutine(CloseArena());
			
			MiniMapLogic.ShowMiniMap(true);
			
			if (rewardObject) {
				rewardObject.SetActive(true);
				Instantiate(spawnFXPrefab, rewardObject.transform.position, Quaternion.identity);
			}
		}

	/// <summary>
	/// During a boss fight, sums current and max health across all bosses each frame and updates
	/// the bar only on change. Example: bosses at 30/100 and 20/50 give 50/150 ≈ 0.33. An empty
	/// boss list also counts as dead.
	/// </summary>
	void Update () {
		if (isBossFight) {
				if (spawnedBosses.Count > 0) {
					bossHealthMax = 0;
					bossHealth = 0;
					for (int i = 0; i < spawnedBosses.Count; i++) {
						bossHealthMax += spawnedBosses[i].baseStats.stats.MaxHealth;
						bossHealth += spawnedBosses[i].baseStats.stats.Health;
					}

					float perc = bossHealth / (float)bossHealthMax;
					if (perc != lastHealthBarPercentage) {
						lastHealthBarPercentage = perc;
						UIManager.UpdateBossHealthBar(perc);
					}

					if (perc <= 0) {
						bossIsDead = true;
					}
				} else {
					bossIsDead = true;	
				}
				
				
				
			}
		}
		/// <summary>
		/// Runs the waves in order. Each wave fires all its actions, waiting only on spawns and
		/// boss hiding, then waits on its end condition. The loop stops early once the boss is dead
		/// during a fight or the arena has closed.
		/// </summary>
		IEnumerator DoWave (List<ArenaWave> waves) {

			for (int i=0; i<waves.Count; i++) {

				ArenaWave wave = waves[i];
				if (wave.arenaActions.Count > 0) {
					for (int j =0; j<wave.arenaActions.Count; j++) {

						ArenaAction action = wave.arenaActions[j];

						Debug.Log("Arena firing action: " + action.actionType);

						if (action.actionType == ArenaActionType.Dialogue) {
							
							// Dialogue starts without waiting; only an EndOfDialogue end condition
							// holds the wave for it.
							action.ShowDialogue(PlayerManager.GetLeader(), !lockCamera);

							
						} else if (action.actionType == ArenaActionType.SpawnEnemies) {
							
							// Spawns between min and max enemies within spawnRadius of the offset
							// point, then reads the spawner's returnedSpawns once the coroutine
							// finishes.
							yield return StartCoroutine(EnemyGroupSpawner.SpawnGroupOfEnemies(null, new EnemySpawnInfo(action.tags, action.spawnRadius, action.minSpawns, action.maxSpawns, false), (Vector3)action.spawnLocation+transform.position, -1f));

							List<GameObject> returnedSpawns = EnemyGroupSpawner.returnedSpawns;
							
							foreach (GameObject spawn in returnedSpawns) {
								BasicEnemyAI beai = spawn.GetComponent<BasicEnemyAI>();
								if (beai != null) {
									spawnedEnemies.Add(beai);
									egd.enemies.Add(beai);
									beai.egd = egd;
								}
								
								if (spawnFXPrefab) {
									Instantiate(spawnFXPrefab, spawn.transform.position, Quaternion.identity);
								}
							}
							
						} else if (action.actionType == ArenaActionType.EnableStaticObjects) {

							// selectBoss acts on every spawned boss. Offline the boss is shown and
							// moved directly. Networked, only the server sends the show message,
							// while any peer sends the position as rounded hundredths, e.g. x
							// 3.456 becomes 346.
							if (action.selectBoss) {
								foreach (BasicEnemyAI beai in spawnedBosses) {
									if (!GameSync.instance) {
										beai.gameObject.SetActive(true);
									} else {
										if (GameSync.IsServer()) {
											Debug.Log("Sending SetBossActive true msg");
											GameSync.instance.localPlayerObj.CallRpcHandleArenaEvent(transform.position, RPCType.SetBossActive, 0, 1);
										}
									}

									if (action.setPosition) {
										Vector3 pos = Vector3.zero;
										if (action.spawnAtTransform) {
											pos = action.spawnAtTransform.position;
										} else {
											pos = transform.position + (Vector3)action.spawnLocation;
										}
										if (!GameSync.instance) {
											beai.gameObject.transform.position = pos;
										} else {
											Debug.Log("Sending SetBossPos msg");
											GameSync.instance.localPlayerObj.CallRpcHandleArenaEvent(transform.position, RPCType.SetBossPosition, Mathf.RoundToInt(pos.x*100), Mathf.RoundToInt(pos.y*100));
										}
									}
								}
							} else {
								// Offline, objects are shown directly; the server sends each by
								// its arenaObjects index. enableAsEnemy makes them count toward
								// AllEnemiesDead.
								foreach (GameObject obj in action.objectsToActivate) {
									if (!GameSync.instance) {
										obj.SetActive(true);
									} else {
										if (GameSync.IsServer()) {
											Debug.Log("Sending SetArenaObjectActive true msg");
											for (int k=0; k<arenaObjects.Count; k++) {
												if (obj == arenaObjects[k]) {
													GameSync.instance.localPlayerObj.CallRpcHandleArenaEvent(transform.position, RPCType.SetArenaObjectActive, k, 1);
												}
											}
										}
									}

									if (action.enableAsEnemy) {
										BasicEnemyAI benemy = obj.GetComponent<BasicEnemyAI>();
										if (benemy != null) {
											spawnedEnemies.Add(benemy);
										}
									}
									
									// Position priority: spawnAtTransform, then the first boss if
									// spawnAtBoss is set and one exists, then the offset from this
									// arena.
									if (action.setPosition) {
										
										if (action.spawnAtTransform) {
											obj.transform.position = action.spawnAtTransform.position;
										} else if (action.spawnAtBoss && spawnedBosses.Count > 0) {
											obj.transform.position = spawnedBosses[0].transform.position;
										} else {
											obj.transform.position = transform.position + (Vector3)action.spawnLocation;
										}
									}
								}
							}
							
						} else if (action.actionType == ArenaActionType.DisableStaticObjects) {
							// Each boss is hidden only after its Animator's base-layer state
							// passes the tag check, polled once per frame.
							if (action.selectBoss) {
								foreach (BasicEnemyAI beai in spawnedBosses) {
									Animator ani = beai.gameObject.GetComponent<Animator>();
									while (ani != null && !ani.GetCurrentAnimatorStateInfo(0).IsTag(string.Empty)) {
										yield return null;
									}
									if (!GameSync.instance) {
										beai.gameObject.SetActive(false);
									} else {
										if (GameSync.IsServer()) {
											Debug.Log("Sending SetBossActive false msg");
											GameSync.instance.localPlayerObj.CallRpcHandleArenaEvent(transform.position, RPCType.SetBossActive, 0, 0);
										}
									}
								}
							} else {
							// Networked, the server sends each match by index while a client hides
							// it locally. enableAsEnemy removes the object from the enemy count.
							foreach (GameObject obj in action.objectsToActivate) {
								if (!GameSync.instance) {
									obj.SetActive(false);
								} else {
								Debug.Log("Sending SetArenaObjectActive false msg");
								for (int k=0; k<arenaObjects.Count; k++) {
									if (obj == arenaObjects[k]) {
										if (GameSync.IsServer()) {
											GameSync.instance.localPlayerObj.CallRpcHandleArenaEvent(transform.position, RPCType.SetArenaObjectActive, k, 0);
										} else {
											arenaObjects[k].SetActive(false);
										}
									}
								}
								}

								if (action.enableAsEnemy) {
									BasicEnemyAI benemy = obj.GetComponent<BasicEnemyAI>();
									if (benemy != null) {
										spawnedEnemies.Remove(benemy);
									}
								}
							}}
						} else if (action.actionType == ArenaActionType.TriggerAnimation) {
							if (action.selectBoss) {
								foreach (BasicEnemyAI beai in spawnedBosses) {
									Animator bossAni = beai.gameObject.GetComponent<Animator>();
									if (bossAni) {
										bossAni.SetTrigger(action.triggerName);
									}
								}
							} else {
								foreach (Animator ani in action.animatorsList) {
									Debug.Log("Triggering " + action.triggerName + " on " + ani.name);
									ani.SetTrigger(action.triggerName);
								}
							}
						} else if (action.actionType == ArenaActionType.SpawnBossEnemy) {
							// A boss spawn asks for exactly one enemy. Any result starts the boss
							// fight and shows the bar, and each BasicEnemyAI found joins
							// spawnedBosses.
							if (action.spawnAtTransform != null) {
								yield return StartCoroutine(EnemyGroupSpawner.SpawnGroupOfEnemies(null, new EnemySpawnInfo(action.tags, action.spawnRadius, 1, 1, true), action.spawnAtTransform.position, -1f));
							} else {
								yield return StartCoroutine(EnemyGroupSpawner.SpawnGroupOfEnemies(null, new EnemySpawnInfo(action.tags, action.spawnRadius, 1, 1, true), (Vector3)action.spawnLocation+transform.position, -1f));
							}
							
							List<GameObject> returnedSpawn = EnemyGroupSpawner.returnedSpawns;

							if (returnedSpawn.Count > 0) {
								isBossFight = true;
								UIManager.SetBossHealthBarVisible(true);
							}
							
							foreach (GameObject spawn in returnedSpawn) {
								BasicEnemyAI beai = spawn.GetComponent<BasicEnemyAI>();
								if (beai != null) {
									spawnedBosses.Add(beai);
								}
							}
						} else if (action.actionType == ArenaActionType.InvokeFunction) {
							
							// Calls the method named triggerName on each target; targets without
							// that method are skipped silently.
							if (action.selectBoss) {
								foreach (BasicEnemyAI beai in spawnedBosses) {
									beai.gameObject.SendMessage(action.triggerName, SendMessageOptions.DontRequireReceiver);
								}
							} else {
								foreach (GameObject obj in action.objectsToActivate) {
									obj.SendMessage(action.triggerName, SendMessageOptions.DontRequireReceiver);
								}
							}
						
						} else if (action.actionType == ArenaActionType.SpawnPrefab) {
							spawnedPrefab = Instantiate(action.prefab, transform.position, transform.rotation) as GameObject;
						}
       
					}
				}
				
				// Timer and AllEnemiesDead also end early on a dead boss. BossDead waits only on
				// that flag, and PrefabDestroyed waits until the last spawned prefab is gone.
				switch (wave.waveEndCondition) {
					
				case ArenaWaveEndCondition.Immediate:
				{
					break;
				}
					
				case ArenaWaveEndCondition.Timer:
				{
					float timer = 0f;
					// Example: a delayTimer of 3 at 60 fps waits about 180 frames.
					while (timer < wave.delayTimer) {
						timer += Time.deltaTime;
						if (isBossFight && bossIsDead) {
							break;
						}
						yield return null;
					}
					break;
				}

				case ArenaWaveEndCondition.AllEnemiesDead:
				{
					while (spawnedEnemies.Count > 0) {
						// Walks backward so removing an entry does not skip the next one.
						for (int j = spawnedEnemies.Count-1; j>=0; j--) {
							if (spawnedEnemies[j] == null || spawnedEnemies[j].baseStats.stats.dead) {
								spawnedEnemies.Remove(spawnedEnemies[j]);

							}
						}
						if (isBossFight && bossIsDead) {
							break;
						}
						yield return null;
					}
					break;
				}
				    
				case ArenaWaveEndCondition.EndOfDialogue:
					
						while (NewDialogueManager.showingDialogue) {
							yield return null;
						}
					    
					break;
				    
				case ArenaWaveEndCondition.BossDead:
				    
				    while (!bossIsDead) {
				        yield return null;
				    }
				    
				    break;
				    
				case ArenaWaveEndCondition.PrefabDestroyed:
				
				    while (spawnedPrefab != null) {
				        yield return null;
				    }
				    
				    break;
				    
				}
				
				if (isBossFight && bossIsDead) {
					break;
				}
				if (arenaInterrupted) {
					break;
				}
				
			}
		}
		
		/// <summary>
		/// Shows or hides one wall after a delay and plays a wall sound.
		/// </summary>
		IEnumerator ActivateWallOnTimer (GameObject _obj, float _time, bool _active) {
			yield return new WaitForSeconds(_time);
			_obj.SetActive(_active);
			wallSoundPlayer.PlayRandomAudio();
		}
		
		/// <summary>
		/// Lowers one wall after a delay, through a "Deactivate" animator trigger if it has an
		/// Animator, otherwise by hiding it.
		/// </summary>
		IEnumerator DeactivateWallOnTimer (GameObject _obj, float _time) {
			yield return new WaitForSeconds(_time);
			Animator animator = _obj.GetComponent<Animator>();
			if (animator) {
				animator.SetTrigger("Deactivate");
			} else {
				_obj.SetActive(false);
			}
			wallSoundPlayer.PlayRandomAudio();
		}	


	/// <summary>
	/// Network receiver; acts on the first BossSync found in the scene and does not use index.
	/// </summary>
	public void SetBossActive (int index, bool active) {
		Debug.Log("Setting boss " + index + " active: " + active);
		BossSync bs = GameObject.FindObjectOfType<BossSync>();
		if (bs) {
			bs.NetworkisActive = active;
		}
	}

	/// <summary>
	/// index must lie within arenaObjects, matching the sender's list.
	/// </summary>
	public void SetArenaObjectActive (int index, bool active) {
		Debug.Log("Setting object " + index + " active " + active);

		arenaObjects[index].SetActive(active);
	}

	public void SetBossPosition (Vector3 pos) {
		Debug.Log("Setting boss position to " + pos);
		BossSync bs = GameObject.FindObjectOfType<BossSync>();
		if (bs) {
			bs.Networkpos = pos;
		}
	}

	public void SetArenaObjectPosition (int index, Vector3 pos) {
	}

		/// <summary>
		/// Camera callback; before activation it locks the camera on the start location, and it
		/// does nothing once the arena has run.
		/// </summary>
		void OnCameraLerpFinished () {
			if (hasActivated) {
				return;
			}
			CameraManager.SetCameraMode(CameraMode.Locked, playerStartLoc.position+new Vector3(0,0,-100), playerStartLoc, 10);
		}
		
		void OnTriggerEnter2D (Collider2D col) {
			
			if (col.tag == "Player") {
				if (isGraveyardArena) {
					GraveyardArenaTriggered();
				} else {
					TriggerArena();
				}
			}
		}

		/// <summary>
		/// Acts only offline or on the server, and only before activation; networked, it sends an
		/// open message instead of starting locally.
		/// </summary>
		public void TriggerArena () {
			if (GameSync.instance == null || GameSync.IsServer()) {
				if (!hasActivated) {
					if (GameSync.instance != null) {
						GameSync.instance.localPlayerObj.CallRpcOpenArena(transform.position);
					} else {
						StartCoroutine("OnArenaTriggered");
					}
				}
			}
		}

		/// <summary>
		/// While any player's class name contains "Wisp", shows the revive dialogue and stops.
		/// Otherwise it notifies the graveyard manager and revives heroes before starting the run.
		/// </summary>
		void GraveyardArenaTriggered () {
			if (isGraveyardArena && !allPlayersRevivedHeroes()) {
				NewDialogueManager.InitializeDialogue(heroesMustBeRevivedDialogue, PlayerManager.GetLeader(), true, null);
				return;
			}
			GraveyardManager.Instance.OnArenaTriggered();
			GraveyardManager.Instance.ReviveRealHeroes();
			StartCoroutine(OnArenaTriggered());
		}

		/// <summary>
		/// Shared close: stops waves, removes the spawned prefab and lowers walls with random
		/// delays. After 1.1 s it hides the bar, restores tracking and clears the bounds, playing
		/// exploration music only when no graveyard manager exists.
		/// </summary>
		IEnumerator CloseArena () {
			
			arenaInterrupted = true;

			Destroy(spawnedPrefab);
			
			for (int i=0; i<wallsSpawned.Count; i++) {
				StartCoroutine(DeactivateWallOnTimer(wallsSpawned[i].gameObject,UnityEngine.Random.Range(0,0.8f)));
			}
	
			CameraManager.ShakeCamera(wallSpawnShakeMagnitude, 1f);
			
			yield return new WaitForSeconds(1.1f);
			
			UIManager.SetBossHealthBarVisible(false);
			if(GraveyardManager.Instance == null)
				MusicManager.PlayExploration(string.Empty);
			
			CameraManager.SetCameraMode(CameraMode.Tracking, Vector3.zero, null, 10f);
			
			if (cameraCenterObj != null) {
				Destroy(cameraCenterObj);
			}
			
			CameraManager.TrackingBounds = null;
		}
		
		
		/// <summary>
		/// Graveyard end: kills all enemies and closes, then replaces this arena with a fresh
		/// graveyard arena prefab under the manager's parent and destroys itself.
		/// </summary>
		public IEnumerator GraveyardCloseArena () {
			if (GetComponent<GraveyardArena>()) {
				GetComponent<GraveyardArena>().OnArenaEnded();
			}
			GameManager.Instance.SendMessage("KillAllEnemies");
			yield return CloseArena();
			GraveyardManager.Instance.OnArenaClosed();
			
			//Instanciate a new empty graveyard arena to keep track of waves and enemies spawned
			MiniMapLogic.ShowMiniMap(false);
			GameObject newArena = Instantiate(GraveyardManager.Instance.graveyardArenaPrefab, transform.position, Quaternion.identity) as GameObject;
			newArena.transform.SetParent(GraveyardManager.Instance.transform.parent);
			newArena.SetActive(true);
			
			Destroy(gameObject);
		}
		
		public void OnGraveyardArenaCleared () {
			GraveyardManager.Instance.GraveyardArenaCleared();
		}
		
		/// <summary>
		/// Waits one frame, then ends the graveyard arena, kills enemies, closes and destroys
		/// itself without creating a replacement.
		/// </summary>
		public IEnumerator GraveyardArenaCleared () {
			
			yield return null;
			if (GetComponent<GraveyardArena>()) {
				GetComponent<GraveyardArena>().OnArenaEnded();
			}
			
			//kill the spawned prefab if it still exists
			Destroy(spawnedPrefab);
			
			GameManager.Instance.SendMessage("KillAllEnemies");
			
			UIManager.SetBossHealthBarVisible(false);
			MiniMapLogic.ShowMiniMap(false);
			
			yield return CloseArena();
			
			Destroy(gameObject);
		}
		
		
		public void EndlessArenaCleared () {
			EndlessArenaManager.Instance.OnEndlessArenaCleared();
		}
		
		#region Network handling
		public void TriggerArenaFromServer () {
			if (!hasActivated) {
				StartCoroutine("OnArenaTriggered");
			}
		}
		
		/// <summary>
		/// True unless some player's class default name contains "Wisp".
		/// </summary>
		bool allPlayersRevivedHeroes () {
			bool returnVal = true;
			foreach (PlayerData p in PlayerManager.Players) {
				if (p.playerClassData.defaultName.Contains("Wisp")){
					returnVal = false;
				}
			}
			return returnVal;
		}
		
		/// <summary>
		/// Set by the server's close message; a client's OnArenaTriggered waits on it instead of
		/// running waves.
		/// </summary>
		bool closedFromServer = false;

		public void CloseArenaFromServer () {
			closedFromServer = true;
		}
		#endregion

		/// <summary>
		/// Stops any wave, wall or close coroutines still running on this object.
		/// </summary>
		void OnDestroy () {
			StopAllCoroutines ();
		}
				
		#endregion
	}
