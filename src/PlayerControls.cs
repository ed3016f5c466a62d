/*
 * Drives one player character in a Unity game. Each frame, Update ticks active skills, then reads
 * Rewired input into movement, aiming and a queue of combat actions. It dispatches that queue to
 * skill activation and release, then updates movement, the aim arrow and the night light. Init and
 * InitSkills bind a PlayerData's stats, animator palette and upgraded skill lists, which
 * ActivateSkill and DeactivateSkill index by button. FixedUpdate ramps run speed, pushes the body
 * back into camera bounds and accumulates distance statistics. The remaining methods are UNET
 * commands that run on the server and relay to client RPCs, with RpcRemoteCall2Integers packing
 * many small events as an RPCType plus two integers.
 */
using UnityEngine.Networking;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rewired;
using System;

public partial class PlayerControls : BaseMovementManager
{
  /// <summary>
  /// Player data bound by Init; its stats are shared with the BaseStatsManager, and its Rewired
  /// player, colour, skills and tracking counters are read throughout the input and network code.
  /// </summary>
  public PlayerData pData;

  [Range(1, 4)]
  public int playerNumber;
  public ParticleSystem footParticles;
  public ParticleSystem shadowParticles;
  public GameObject spiritFX;


  public GameObject totemCollider;
  public GameObject attachedTotemObject;
  public SpriteRenderer playerColourRingSprite;
  public Light2D shadowCaster;
  public Light pointLight;
  public Transform aimArrowParent;
  public SpriteRenderer aimArrowSprite;
  public GameObject afterImagePrefab;
  public GameObject attentionPrefab;
  public GameObject reviveFXPrefab;

  /// <summary>
  /// Set by Init when the night light should be used; Update only lights the character if this is
  /// true and the player is also the current leader.
  /// </summary>
  bool useLight;
  private Transform thisTransform;
  /// <summary>
  /// Seconds elapsed in the current dash, advanced by DashCountdown and compared against dashTimer;
  /// ForceStopDash moves it close to the limit.
  /// </summary>
  float dashCurTime = 0.0f;

  public List<GameObject> interactables = new List<GameObject>();          /* List of objects the player can interact with */
  InputAccess _inputAccess;

  /// <summary>
  /// Access level restored by UnblockInput when a TimedInputBlock expires.
  /// </summary>
  InputAccess newInputAccess;

  /// <summary>
  /// Queue of press and release events filled by SaveCombatInput and consumed, then cleared, by
  /// ReadCombatInput in the same UpdateInput pass.
  /// </summary>
  public List<ActionData> actions;
  private Vector2 rawInput;
  public bool dashBeingApplied;

  /// <summary>
  /// Position at the end of the previous FixedUpdate, used to measure how far the character moved
  /// for the walked and pushed tracking totals.
  /// </summary>
  Vector3 previousPos = Vector3.zero;

  /// <summary>
  /// Dash length in seconds; DashCountdown ends the dash once dashCurTime exceeds this value.
  /// </summary>
  public float dashTimer = 0.5f;

  /// <summary>
  /// Zero-based slot index derived from playerNumber, e.g. player 3 is slot 2.
  /// </summary>
  public int PlayerSlot { get { return playerNumber - 1; } }

  public Rewired.Player RewiredPlayer
  {
      get
      {
          // Only a locally controlled character with bound data exposes its Rewired player; remote
          // or uninitialised characters return null, which is why most input methods bail out on a
          // null RewiredPlayer.
          if (IsLocalBmm && pData != null)
          {
              return pData.player;
          }
          else
          {
              return null;
          }
      }
  }

    private void OnDestroy()
    {
        Debug.Log("Player controls was destroyed!");
    }

  private void Start()
  {
      // Caches the transform for the per-physics-step distance tracking in FixedUpdate.
      thisTransform = transform;
    animator.logWarnings = false;
    if (playerColourRingSprite != null && pData != null) {
      playerColourRingSprite.color = pData.color;
    }
        aimArrowSprite.color = pData.color;
        // Seeds the tracking baseline so the first FixedUpdate does not count the distance from
        // the origin as movement.
        previousPos = transform.position;

        // Registers this character with the networked spawn handshake; outside an online session
        // PlayerSpawnedOnThisClient does nothing.
        PlayerSpawnedOnThisClient();

        // For the local character under a tracking camera, the tracking target is moved onto the
        // player and the camera is snapped there at once instead of panning, with bounding paused.
        if (IsLocalBmm && CameraManager.Instance.mode == CameraMode.Tracking)
        {
            CameraManager.Instance.trackingTarget.position = transform.position;
            CameraManager.Instance.TeleportToTarget(CameraManager.Instance.trackingTarget);
            CameraManager.Instance.PauseCameraBounding();
        }

        // Offline there is no spawn handshake to hide the loading panel, so it is hidden here
        // directly.
        if (GameSync.instance == null)
        {
            UIManager.HideLoadingPanel();
        }
  }

  

  /// <summary>
  /// Seconds after a press during which a released Attack or Skill is still treated as a tap; after
  /// this, SaveCombatInput emits the release event.
  /// </summary>
  private float tapDetectWindow = 0.25f;
  /// <summary>
  /// Button name of the most recent press dispatched by ReadCombatInput; DeactivateSkill falls back
  /// to it when called with no name, and UpdateSkills uses it to cancel a skill that ran out of
  /// energy.
  /// </summary>
  string lastActionName = string.Empty;

    /// <summary>
    /// Rebinds this character to a PlayerData and rebuilds its runtime state. It first deactivates
    /// and clears all active effects and skills so nothing from a previous binding keeps running.
    /// It then copies the stats into the BaseStatsManager and optionally refills health and energy.
    /// It applies the palette animator, rebuilds the skills and decides whether the night light is
    /// used.
    /// </summary>
    public virtual void Init (PlayerData pData, bool fullHeal = false) {

        foreach (ActiveEffect effect in activeEffects)
        {
            effect.Deactivate(this);
        }
        activeEffects.Clear();
        activeSkills.Clear();

    this.pData = pData;

    this.pData.stats = pData.stats;

    // The player number is only taken from the data when it is in the 1 to 4 range; any other
    // value keeps the inspector value.
    if ( pData.playerNumber > 0 && pData.playerNumber <=4 )
        playerNumber = pData.playerNumber;

    // Stats are derived before being handed to BaseStatsManager so the manager sees the computed
    // values; the temporary speed modifier is then reset to zero.
    this.pData.stats.DeriveStats (true, true);
    baseStats = GetComponent<BaseStatsManager> ();

    if (this.pData == null) {
      Debug.Log ("P data is null");
    }
    
    baseStats.stats = this.pData.stats;
    baseStats.stats.tempSpeedModifier = 0.0f;

    // The first attack collider's scale is remembered as the base size, so later scaling can be
    // measured against it; with no colliders it is left unchanged.
    if (attackColliders.Count > 0) {
      //Save original local scale of main attack collider object
      baseColliderSize = attackColliders [0].transform.localScale;
    }

    if (fullHeal) {
      baseStats.stats.Health = baseStats.stats.MaxHealth;
      baseStats.stats.Energy = baseStats.stats.MaxEnergy;
    }

    // The palette animator becomes both the running and the default controller; spiritFX is shown
    // only when the palette index equals 4.
    if ( pData.paletteAnimator != null )
    {
        animator.runtimeAnimatorController = pData.paletteAnimator;
        defaultAnimator = pData.paletteAnimator;
        spiritFX.SetActive(pData.playerPaletteIndex == 4);
    }


    InitSkills();

    //WE should turn on the light if it is night, and we are on the overworld
    GameObject go = GameObject.Find("MapGenerator");
    // The light starts off and is enabled only when a MapGenerator object with that component
    // exists, it is night and the party is not in camp.
    useLight = false;
    if(go)
    {
        MapGenerator mapGenerator = go.GetComponent<MapGenerator>();
        if (mapGenerator && CalendarLogic.timeOfDay == TimeOfDay.Night && !GameManager.IsInCamp)
        {
            useLight = true;
        }
    }

    // The level named "Graveyard" always turns the light off, overriding the night check above.
    if ( GameManager.lastLoadedLevel == "Graveyard" )
    {
        useLight = false;
    }
  }

  /// <summary>
  /// Builds the three skill lists from the player data and prepares them. activeSkills and
  /// cachedSkills are assigned the same list instance, so changing one changes the other. Every
  /// pooled skill object is destroyed and the pool emptied before SetupSkills runs, so setup starts
  /// from an empty pool.
  /// </summary>
  protected virtual void InitSkills()
  {
      skillManager.allCharacterSkills = pData.skills;
      skillManager.activeSkills = skillManager.cachedSkills = ApplySkillUpgrades(pData.skills);
      skillManager.comboSkills = ApplySkillUpgrades(pData.comboSkills);

      foreach (KeyValuePair<string, List<GameObject>> keyValuePair in skillObjPool)
      {
          foreach (GameObject go in keyValuePair.Value)
          {
              Destroy(go);
          }
      }
      skillObjPool.Clear();

      SetupSkills(skillManager.activeSkills);
      SetupSkills(skillManager.comboSkills);
  }

  /// <summary>
  /// Wraps each skill info in a SkillData, then applies the player's improvements in two passes.
  /// First, an improved skill replaces any entry whose id equals the improvement's baseSkill id.
  /// Second, each upgrade is attached to every entry whose id, or whose baseSkill id, matches the
  /// upgrade's base skill. For example, if base skill A was replaced by improved A2 whose baseSkill
  /// is A, an upgrade for A still lands on A2 through the baseSkill check. Duplicate matches
  /// receive the upgrade each time they match.
  /// </summary>
  protected List<SkillData> ApplySkillUpgrades(List<BasicSkillInfo> skillInfos)
  {
      List<SkillData> skills = new List<SkillData>();

        foreach (BasicSkillInfo skillInfo in skillInfos)
        {
            skills.Add(new SkillData(skillInfo, null));
        }

        foreach (BasicSkillInfo skillInfo in pData.improvedSkills)
        {
            for (int i = 0; i < skills.Count; ++i)
            {
                if (skills[i].skillInfo.id == skillInfo.baseSkill.id)
                {
                    skills[i].skillInfo = skillInfo;
                }
            }
        }

        foreach (SkillUpgradeInfo skillUpgrade in pData.skillUpgrades)
        {
            List<SkillData> baseSkills = skills.FindAll((SkillData s) => s.skillInfo.id == skillUpgrade.baseSkillInfo.id || (s.skillInfo.baseSkill != null && s.skillInfo.baseSkill.id == skillUpgrade.baseSkillInfo.id));
            foreach (SkillData skill in baseSkills)
            {
                skill.skillUpgrades.Add(skillUpgrade);
            }
        }

      return skills;
  }

  protected void SetupSkills(List<SkillData> skills)
  {
      foreach (SkillData skill in skills)
      {
          // Aggregate data is refreshed first so SetupSkill receives values that already include
          // the upgrades attached by ApplySkillUpgrades.
          skill.UpdateAggregateData();
          skill.skillInfo.SetupSkill(this, skill.AggregateData);
      }
  }

    public InputAccess inputAccess {
        get { return _inputAccess; }
        set { _inputAccess = value; }
    }

    /// <summary>
    /// Per-frame input entry point, called from Update. It exits when there is neither a Rewired
    /// player nor an online session. When input is blocked or a UI panel is open, input is routed
    /// only to the UI and movement and combat are stopped. Otherwise, if the character is not hurt,
    /// it reads direction, menus, pause and soft reset. It then either sends the frame's confirm to
    /// interactables or falls through to combat input. In an online session, the local slot
    /// forwards its input to the server when it interacts with objects.
    /// </summary>
    public void UpdateInput () {
        if (RewiredPlayer == null && GameSync.instance == null)
            return;

        if (IsLocalBmm)
        {
            // Clears the Attention trigger each frame so a trigger set by an earlier confirm press
            // does not linger.
            animator.ResetTrigger("Attention");
        }

        UpdateTrackingInfo();
        
        // A blocked state and an open UI panel share this branch, so opening any panel also stops
        // the character and lets Cancel reach interactables.
        if (inputAccess == InputAccess.BlockAll || inputAccess == InputAccess.OnlyMenu
          || UIManager.Instance.CurrentPanel != null )
        {
            UIManager.UpdateInput(playerNumber,RewiredPlayer);
            StopInteraction();
            CancelInteraction();
        } else {
            // While hurt, no movement, menu or combat input is read at all.
            if (!baseStats.isHurt) {

                UpdateDirectionInput ();

                CheckPlayerMenu();

                if (GameManager.playerInput[playerNumber - 1].SystemMenuPressed && GraveyardManager.allowPausePanel) {
                    UIManager.ShowPausePanel();
                }

                if (GraveyardManager.Instance) {
                    GraveyardManager.Instance.UpdateInput(playerNumber);
                }

                CheckSoftReset();

                // A confirm press consumed by an interactable skips UI and combat input for this
                // frame, so the same press does not also trigger an attack.
                if (!CheckInteractableObjects()) {
                    UIManager.UpdateInput(playerNumber,RewiredPlayer);

                    if (inputAccess == InputAccess.OnlyMenu) {
                        return;
                    }

                    // Dead characters still get UI input above, but queue no combat actions.
                    if (baseStats.stats.dead) {
                      return;
                    }
                    // Saving must come before reading: SaveCombatInput appends this frame's events
                    // to the actions queue, and ReadCombatInput dispatches and clears it.
                    SaveCombatInput ();
                    ReadCombatInput ();
                }
                else
                {
                    if (GameSync.instance != null && playerNumber - 1 == GameSync.instance.localPlayerSlot)
                    {
                        Debug.Log("Propagating local input by interacting with objects");
                        PropagateLocalInput(playerNumber - 1);
                    }
                }
            }
        }
    }

  /// <summary>
  /// Applies a radial dead zone and a squared response curve while keeping the stick direction.
  /// Magnitudes up to 0.2 give zero and magnitudes from 0.9 up give a full-length vector. In
  /// between, the normalised distance is squared: a stick at magnitude 0.55 gives (0.55-0.2)/0.7 =
  /// 0.5, squared to 0.25, so the output points the same way with length 0.25. A zero input is
  /// returned unchanged.
  /// </summary>
  public static Vector2 CleanDirectionInput (Vector2 v) {
    float v_mag = v.magnitude;
    float ud = 0.2f;
    float up = 0.9f;
    float ratio = Mathf.Clamp01((v_mag - ud) / (up - ud));
    ratio *= ratio;

    //Remove diagonal shuffling
    if (v_mag != 0) {
      // Dividing by the magnitude rescales the vector to length ratio, which also means a vector
      // longer than 1 is capped at length 1.
      v *= ratio / v_mag;
    }

    return v;
  }

  /// <summary>
  /// Reads the movement stick into MovementInput when the character is not dashing, input is not
  /// blocked and facing may change. It also refreshes the aiming direction first. For a character
  /// in an online session whose slot is not the local one, it switches off direction and facing
  /// changes; this method does not switch them back on.
  /// </summary>
  private void UpdateDirectionInput () {
      if (RewiredPlayer == null)
      {
          return;
      }
      if (!dashBeingApplied && inputAccess != InputAccess.BlockAll && inputAccess != InputAccess.OnlyMenu && allowFacingChange) {

      UpdateMouseInput();

      float axis_x = RewiredPlayer.GetAxisRaw("Move X");
      float axis_y = RewiredPlayer.GetAxisRaw("Move Y");

      rawInput.Set (axis_x, axis_y);
      Vector2 cleanedInput = CleanDirectionInput (rawInput);

      if (GameSync.instance && playerNumber - 1 != GameSync.instance.localPlayerSlot) {
        allowDirectionChange = false;
        allowFacingChange = false;
      }

      if (allowDirectionChange) {
        // A dead character keeps its input read but is given zero movement.
        if (!baseStats.stats.dead) {
            MovementInput = cleanedInput;
        } else {
            MovementInput = Vector2.zero;
        }
      }
    }
  }

    /// <summary>
    /// Record data for the user's overall playing session to keep track of behaviour and what the user is doing
    /// </summary>
    private void UpdateTrackingInfo()
    {
        // Each listed button counts once per press, on the frame it goes down, not while held.
        if (RewiredPlayer == null)
        {
            return;
        }
        if (RewiredPlayer.GetButtonDown("Attack"))
        {
            pData.trackingInfo.buttonsPressed++;
        }
        if (RewiredPlayer.GetButtonDown("Defend"))
        {
            pData.trackingInfo.buttonsPressed++;
        }
        if (RewiredPlayer.GetButtonDown("Skill"))
        {
            pData.trackingInfo.buttonsPressed++;
        }
        if (RewiredPlayer.GetButtonDown("Skill2"))
        {
            pData.trackingInfo.buttonsPressed++;
        }
        if (RewiredPlayer.GetButtonDown("MiniMap"))
        {
            pData.trackingInfo.buttonsPressed++;
        }
    }

    private void UpdateMouseInput()
    {
        // The mouse player aims from the character's screen position toward the cursor. Any other
        // player aims with the aim axes, and a stick at rest yields a zero vector after
        // normalising.
        if (PlayerManager.MousePlayer == pData)
        {
            Vector2 pos = Camera.main.WorldToScreenPoint(transform.position);
            AimingInput = (new Vector2(Input.mousePosition.x, Input.mousePosition.y) - pos).normalized;
        }
        else
        {
            AimingInput = new Vector2(RewiredPlayer.GetAxisRaw("Aim X"), RewiredPlayer.GetAxisRaw("Aim Y")).normalized;
        }
    }

    /// <summary>
    /// Shows and rotates the aim arrow only for the local mouse player. Vector2.Angle returns an
    /// unsigned angle from straight down, 0 to 180 degrees, so it is negated for aims to the left
    /// to get a signed rotation. For example, aiming right gives +90 degrees and aiming left gives
    /// -90 degrees about the z axis.
    /// </summary>
    private void UpdateAimArrow()
    {
        if (aimArrowParent != null)
        {
            if (IsLocalBmm && PlayerManager.MousePlayer == pData)
            {
                aimArrowParent.gameObject.SetActive(true);
                float angle = Vector2.Angle(-Vector2.up, AimingInput);
                if (AimingInput.x < 0)
                {
                    angle *= -1;
                }
                aimArrowParent.localEulerAngles = new Vector3(0, 0, angle);
            }
            else
            {
                aimArrowParent.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Stop moving and combat actions.
    /// </summary>
    private void StopInteraction () {
    
    //Stop combat actions
    if (currentSkill) {
      // Releasing every combat button ends whatever skill is running, whichever button started it.
      OnButtonRelease ("Attack");
      OnButtonRelease ("Skill");
      OnButtonRelease ("Skill2");
      OnButtonRelease ("Defend");
    }

    //Stop Player Movement
    MovementInput = Vector2.zero;
  }

  /// <summary>
  /// Cancels the interaction with an object.
  /// </summary>
  private void CancelInteraction () {

    //Cancel with object interaction
    if (interactables.Count > 0 && !baseStats.stats.dead) {

      // When Cancel is pressed, every interactable in range receives OnCancel, not just one.
      foreach (GameObject interactable in interactables) {
        if (GameManager.playerInput[playerNumber - 1].MenuInput.Cancel) {
          interactable.SendMessage ("OnCancel", gameObject, SendMessageOptions.DontRequireReceiver);
        }
      }
    }
  }

  /// <summary>
  /// Activates the interaction with an in game object.
  /// </summary>
  public bool CheckInteractableObjects () {

        // True only if a confirm press was sent to at least one interactable this frame;
        // UpdateInput uses it to skip combat input.
        bool didConfirmButton = false;
        // Get rid of interactable objects that no longer exist
        List<GameObject> distanceInteractables = new List<GameObject>();

    if (interactables.Count > 0 && !baseStats.stats.dead) {

      //Check for what interactable objects player wants to interact with
      // Make a new list to iterate over so we don't throw an exception in HandleInteraction()
      foreach (GameObject interactable in new List<GameObject>(interactables)) {
        // Destroyed objects compare equal to null in Unity; they are collected here and removed
        // from interactables after the loop.
        if (interactable == null) {
          distanceInteractables.Add(interactable);
        }
        // If the player hits "interact" we iterate over all interactable objects
        // and call their OnInteract() methods
        else if (GameManager.playerInput[playerNumber - 1].MenuInput.Confirm) {
          Debug.Log("On interact");
          // Every live interactable in range receives OnInteract for the same confirm press.
          interactable.SendMessage("OnInteract", gameObject, SendMessageOptions.DontRequireReceiver);
          didConfirmButton = true;
        }
      }

    } else if (GameManager.playerInput[playerNumber - 1].MenuInput.Confirm) {
      // A confirm with nothing in range spawns the attention effect parented to the character, and
      // for the local character plays the Attention animation.
      GameObject _asTempObj = Instantiate (attentionPrefab);
      _asTempObj.transform.parent = transform;
      _asTempObj.transform.position = transform.position;

      if (IsLocalBmm) {
        animator.SetTrigger("Attention");
      }
    }

    // Remove elements from the interactable's collider list that have "fallen off"
    if (distanceInteractables.Count > 0) {
      foreach (GameObject interactable in distanceInteractables) {
        interactables.Remove(interactable);
      }

      // Once pruning empties the list, the interact prompt for this player is closed.
      if (interactables.Count == 0) {
        UIManager.CloseInteractPanel(playerNumber);
      }
    }

        return didConfirmButton;
  }

    ///<summary>
    /// Remote procedure call to revive this PlayerControls character from a given healer PlayerControls character
    /// </summary>
    public void RevivedByPlayer(int healerPlayer, bool fromServer = false)
    {
        // Offline, or when invoked from the relayed RPC, the revive runs locally. Online callers
        // instead send a RevivePlayer remote call through the local player object. That call
        // reaches InternalRpcRevivePlayer on every client, which calls back here with fromServer
        // set. healerPlayer is a one-based player number, hence the -1 for its slot.
        if (fromServer || GameSync.instance == null)
        {
            // Perform revival
            Instantiate(reviveFXPrefab, transform.position, Quaternion.identity);
            gameObject.SendMessage("ReviveTrigger", SendMessageOptions.DontRequireReceiver);

            // Credits the healer's tracking statistics, not the revived player's.
            PlayerManager.GetPlayerInSlot(healerPlayer - 1).controls.pData.trackingInfo.revivedOther++;

            // Removes each player index from the attached totem's revive panel input, when a totem
            // object is attached.
            for (int i = 0; i < PlayerManager.PlayerCount + 1; i++)
            {
                if (attachedTotemObject != null)
                {
                    attachedTotemObject.GetComponent<RevivePanel>().RemoveInputPlayer(i);
                }
            }

            UIManager.ShowRevive(false, gameObject, healerPlayer, PlayerManager.GetPlayerInSlot(healerPlayer - 1).controls.gameObject);
        }
        else if (GameSync.instance)
        {
            // Call RPC to revive
            GameSync.instance.localPlayerObj.CallCmdRemoteCall2Integers(RPCType.RevivePlayer, playerNumber, healerPlayer);
        }
    }

  /// <summary>
  /// Opens the player menu if the player hits the player menu button.
  /// </summary>
  private void CheckPlayerMenu () {
    if (RewiredPlayer != null)
    {
        // The player panel cannot be opened in camp; opening it also zeroes movement so the
        // character does not keep walking behind the panel.
        if (RewiredPlayer.GetButtonDown("PlayerMenu") && !GameManager.IsInCamp)
        {
            UIManager.ShowPlayerPanel(pData);
            MovementInput = Vector2.zero;
        }
    }
  }

  /// <summary>
  /// Checks if the soft reset button combo has been hit.
  /// </summary>
  private void CheckSoftReset () {
        if (RewiredPlayer != null)
        {
            // All five buttons must be held at the same time; the message is shown again on every
            // frame the combination stays held.
            if (RewiredPlayer.GetButton("Attack") && RewiredPlayer.GetButton("Defend") && RewiredPlayer.GetButton("Skill") && RewiredPlayer.GetButton("Skill2") && RewiredPlayer.GetButton("MiniMap"))
            {
                Debug.Log("Soft reset");
                UIManager.ShowResetMessage();
            }
        }
    }

    /// <summary>
    /// Starts a tap: records the press time for the tap window, queues AttackPress and resets the
    /// charge timer.
    /// </summary>
    private void TapAttack() {
        lastAttackTime = Time.time;
        attackTapStarted = true;

        actions.Add(new ActionData("AttackPress"));
        attackChargeTime = 0f;
    }

    private void TapAttackStop() {
        // The flag makes the release fire only once per press, whether it comes from the tap
        // window expiring or from another button interrupting.
        if (attackTapStarted) {
            actions.Add(new ActionData("AttackRelease"));
            attackTapStarted = false;
        }
    }

    private float lastAttackTime = 0f;
    private bool attackTapStarted = false;

    /// <summary>
    /// Same as TapAttack for the Skill button.
    /// </summary>
    private void TapSkill() {
        lastSkillTime = Time.time;
        skillTapStarted = true;

        actions.Add(new ActionData("SkillPress"));
        attackChargeTime = 0f;
    }

    private void TapSkillStop() {
        // Emits SkillRelease at most once per started skill tap.
        if (skillTapStarted) {
            actions.Add(new ActionData("SkillRelease"));
            skillTapStarted = false;
        }
    }

    private float lastSkillTime = 0f;
    private bool skillTapStarted = false;

    /// <summary>
    /// Reports whether the current input source of Attack, Skill, Defend or Confirm is the given
    /// controller type.
    /// </summary>
    private bool PressedButtonOfControllerType(ControllerType type)
    {
        return RewiredPlayer.IsCurrentInputSource("Attack", type)
            || RewiredPlayer.IsCurrentInputSource("Skill", type)
            || RewiredPlayer.IsCurrentInputSource("Defend", type)
            || RewiredPlayer.IsCurrentInputSource("Confirm", type);
    }

    /// <summary>
    /// Saves the combat button input.  This is important for the tap checking system since button commands should still accumulate
    /// even if the character can't currently perform an action.
    /// </summary>
    protected virtual void SaveCombatInput()
    {
        // Pressing one combat button ends any running tap on the other button first, so the queue
        // keeps press and release events in order. Attack and Skill releases come only from the
        // tap window check at the end, not from a button-up event. For example, Attack pressed at
        // t=1.00 and let go at t=1.10 still yields AttackRelease once the time passes 1.25.
        if (RewiredPlayer == null)
        {
            return;
        }
        if (RewiredPlayer.GetButtonUp("Skill2"))
        {
            actions.Add(new ActionData("Skill2Release"));
        }
        if (RewiredPlayer.GetButtonUp("Defend"))
        {
            actions.Add(new ActionData("DefendRelease"));
        }

        if (RewiredPlayer.GetButtonDown("Attack"))
        {
            TapSkillStop();
            TapAttack();
            abm.Play("startCharge");
        }
        // The charge timer grows while any of the four combat buttons is held, and the animator
        // receives the charging state and time only on the local character.
        if (RewiredPlayer.GetButton("Attack") || RewiredPlayer.GetButton("Skill") || RewiredPlayer.GetButton("Skill2") || RewiredPlayer.GetButton("Defend"))
        {

            attackChargeTime += Time.deltaTime;
            if (IsLocalBmm)
            {
                animator.SetBool("Charging", true);
                animator.SetFloat("ChargeTime", attackChargeTime);
            }

            // A full charge is reached when Skill is held at least as long as the current skill's
            // ChargeTime; checking ChargeLevel against 2 makes the fullCharge sound play once
            // rather than every frame.
            if (currentSkillData != null
                && currentSkillData.skillInfo != null
                && RewiredPlayer.GetButton("Skill")
                && attackChargeTime >= currentSkillData.ChargeTime
                && baseStats.ChargeLevel != 2)
            {
                baseStats.ChargeLevel = 2;
                abm.Play("fullCharge");
            }
        }

        if (RewiredPlayer.GetButtonDown("Skill"))
        {
            TapAttackStop();
            TapSkill();
            attackChargeTime = 0f;
            abm.Play("startCharge");
        }
        if (RewiredPlayer.GetButtonDown("Skill2"))
        {
            TapAttackStop();
            TapSkillStop();
            attackChargeTime = 0f;
            actions.Add(new ActionData("Skill2Press"));
        }
        if (RewiredPlayer.GetButtonDown("Defend"))
        {
            TapAttackStop();
            TapSkillStop();
            attackChargeTime = 0f;
            actions.Add(new ActionData("DefendPress"));
            abm.Play("startCharge");
        }
        // Cheer and Dance each queue a press on the down frame or a release on the up frame, never
        // both in one frame.
        if (RewiredPlayer.GetButtonDown("Cheer")) 
        {
            actions.Add(new ActionData("CheerPress"));
        }
        else if (RewiredPlayer.GetButtonUp("Cheer")) 
        {
            actions.Add(new ActionData("CheerRelease"));
        }
        if (RewiredPlayer.GetButtonDown("Dance"))
        {
            actions.Add(new ActionData("DancePress"));
        }
        else if (RewiredPlayer.GetButtonUp("Dance"))
        {
            actions.Add(new ActionData("DanceRelease"));
        }
        
        // Stop taps in their tracks if we're finished with the tap detect window
        if (!RewiredPlayer.GetButton("Attack") && Time.time - lastAttackTime > tapDetectWindow) {
            TapAttackStop();
        }
        if (!RewiredPlayer.GetButton("Skill") && Time.time - lastSkillTime > tapDetectWindow) {
            TapSkillStop();
        }
    }// SaveCombatInput

    /// <summary>
    /// Checks for the perform combat button inputs.
    /// </summary>
    private void ReadCombatInput () {
    // Dispatches the queued events in the order they were added. Presses go to OnButtonPress and
    // record lastActionName, releases go to OnButtonRelease, and emote events go to DoEmote.
    // Unknown names are ignored. The queue is cleared afterwards, so each event is handled once.
    if (RewiredPlayer == null)
    {
        return;
    }

    if (actions.Count > 0)
    {
        for (int i = 0; i < actions.Count; i++)
        {
            ActionData action = actions[i];
            switch (action.actionName)
            {
                case "AttackPress":
                    OnButtonPress("Attack");
                    lastActionName = "Attack";
                    break;
                case "SkillPress":
                    OnButtonPress("Skill");
                    lastActionName = "Skill";
                    break;
                case "Skill2Press":
                    OnButtonPress("Skill2");
                    lastActionName = "Skill2";
                    break;
                case "DefendPress":
                    OnButtonPress("Defend");
                    lastActionName = "Defend";
                    break;

                case "AttackRelease":
                    OnButtonRelease("Attack");
                    break;
                case "SkillRelease":
                    OnButtonRelease("Skill");
                    break;
                case "Skill2Release":
                    OnButtonRelease("Skill2");
                    break;
                case "DefendRelease":
                    OnButtonRelease("Defend");
                    break;
                case "CheerPress":
                    DoEmote("Cheering", true);
                    break;
                case "CheerRelease":
                    DoEmote("Cheering", false);
                    break;
                case "DancePress":
                    DoEmote("Dancing", true);
                    break;
                case "DanceRelease":
                    DoEmote("Dancing", false);
                    break;
            }
        }
     

        actions.Clear();
    }
}

    /// <summary>
    /// Clears both emote flags before setting the requested one, so only one emote can be active;
    /// the Emote trigger fires only on a press. Remote characters ignore emotes here.
    /// </summary>
    private void DoEmote (string emoteType, bool isDown) 
    {
        if (IsLocalBmm)
        {
            animator.SetBool("Cheering", false);
            animator.SetBool("Dancing", false);
            animator.SetBool(emoteType, isDown);
            if (isDown)
            {
                animator.SetTrigger("Emote");
            }
        }
    }


    /// <summary>
    /// Maps a button name to its index in skillManager.activeSkills: Attack 0, Skill 1, Defend 2,
    /// Skill2 3. Any other name gives -1, which ActivateSkill and DeactivateSkill treat as no
    /// skill.
    /// </summary>
    int GetActionIndex (string actionName) {
    switch (actionName) {
    case "Attack":
      return 0;
    case "Skill":
      return 1;
    case "Defend":
      return 2;
    case "Skill2":
      return 3;
    default:
      return -1;
    }
  }

  /// <summary>
  /// Check what combat button has been released.
  /// Repeat the process for each user defined skill.
  /// </summary>
  /// <param name="actionName">Action name.</param>
  void OnButtonRelease (string actionName) {
    // Sets the animator stop flags and then deactivates the skill bound to that button.
    StopAction ();
    DeactivateSkill (actionName);
  }

  void OnButtonPress (string actionName) 
  {
        // Each press restarts the charge level, before the early return below can skip activation.
        baseStats.ChargeLevel = 0;
        // Pressing again while the animator's base layer is in a state tagged with the current
        // skill's id is ignored, so a running skill animation cannot be restarted by repeat
        // presses.
        if (currentSkill != null && animator.GetCurrentAnimatorStateInfo(0).IsTag(currentSkill.id))
        {
            return;
        }

    //If the skill isn't toggled, then pressing the button will cancel the dash march
    if (currentSkill && currentSkill.activationType != ActivationType.Toggled)
    {
        if (IsLocalBmm)
        {
            animator.SetBool("DashStop", true);
        }
    }
    
    // Marks this frame as having taken combat input; Update resets the flag at the start of every
    // frame.
    TookInputThisFrame = true;
    // check what combat button has been pressed
    // activate the skill depending on the action value
    ActivateSkill (actionName);

  }

  public override void Attack() {
    base.Attack();
  }

  /// <summary>
  /// Activates the skill bound to a button. Names without an index, or indexes beyond the skill
  /// list, do nothing; with only two skills, for example, Defend at index 2 is ignored. When the
  /// skill's ActivateSkill returns an instance, it becomes the current skill and its data the
  /// current skill data. The instance joins activeSkills unless one with the same id is already
  /// there.
  /// </summary>
  protected virtual void ActivateSkill (string actionName) {
        if (IsLocalBmm)
        {
            animator.SetBool("AttackStop", false);
        }
        int index = GetActionIndex(actionName);

        if (index == -1 || index >= skillManager.activeSkills.Count)
        {
            return;
        }

    ActiveSkill aSkill = skillManager.activeSkills[index].skillInfo.ActivateSkill(this, skillManager.activeSkills[index].AggregateData);
    if (aSkill != null) {

      currentSkill = skillManager.activeSkills[index].skillInfo;
      if (currentSkill == null) {
        Debug.Log ("Couldn't find current skill at "+index);
      }
      currentSkillData = skillManager.activeSkills[index];

      if (activeSkills.Find((ActiveSkill ae) => ae.id == aSkill.id) == null)
      {
          activeSkills.Add(aSkill);
      }
    }
  }

  /// <summary>
  /// Ends the skill bound to a button, using lastActionName when no name is given. Held and Pressed
  /// skills flagged deactivateOnRelease are deactivated, but only when they are the current skill,
  /// and then removed from activeSkills. Held skills update energy recharge only on that path,
  /// while Pressed skills update it either way. Skills of other activation types stay active here.
  /// The charge level is reset on every call.
  /// </summary>
  public virtual void DeactivateSkill (string actionName = "") {
    if ( string.IsNullOrEmpty( actionName ) )
      actionName = lastActionName;
    int index = GetActionIndex (actionName);
    if (index != -1 && index < skillManager.activeSkills.Count) {

        ActiveSkill aSkill = activeSkills.Find((ActiveSkill a) => a.id == skillManager.activeSkills[index].skillInfo.id);
    if (aSkill != null) {//Get active skill with right button
      if (aSkill.skillObj) {
        if (aSkill.skillObj.activationType == ActivationType.Held) {
            if (aSkill.skillObj.deactivateOnRelease) {
                if (currentSkillData != null && currentSkillData.skillInfo != null && aSkill.id == currentSkillData.skillInfo.id)
                {
                    aSkill.Deactivate(this, currentSkillData.AggregateData);
                    currentSkillData = null;
                }
                currentSkill = null;
                baseStats.allowEnergyCharge = aSkill.skillObj.enableStaminaRegenOnDeactivate;

                activeSkills.RemoveAll((ActiveSkill a) => a.id == aSkill.id);
            }
        } else if (aSkill.skillObj.activationType == ActivationType.Pressed) {
            if (aSkill.skillObj == null || aSkill.skillObj.deactivateOnRelease) {

                if (currentSkillData != null && currentSkillData.skillInfo != null && aSkill.id == currentSkillData.skillInfo.id) {
                    aSkill.Deactivate(this, currentSkillData.AggregateData);
                    currentSkillData = null;
                }
                currentSkill = null;

                activeSkills.RemoveAll((ActiveSkill a) => a.id == aSkill.id);
            }
            baseStats.allowEnergyCharge = aSkill.skillObj.enableStaminaRegenOnDeactivate;
        }
      } else { //Backup for if skillObj is broken for some reason; this never happens, but just to be safe
          // An active skill with no skill object is just dropped from the list without calling
          // Deactivate.
          Debug.Log("askill case");
        activeSkills.Remove (aSkill);
      }
    }

        if (IsLocalBmm)
        {
            animator.SetBool("Charging", false);
        }
    }

    baseStats.ChargeLevel = 0;
  }

  /// <summary>
  /// Checked every frame: when energy falls below the current skill's sustain cost, the character
  /// stops and the skill of the last pressed button is deactivated.
  /// </summary>
  private void UpdateSkills () {

    //if no more stamina 
    if (currentSkillData != null && currentSkillData.skillInfo != null && baseStats.stats.Energy < currentSkillData.SustainCost) {

      //cancel any actions
      StopAction ();

      if ( !string.IsNullOrEmpty( lastActionName ) )
        DeactivateSkill(lastActionName);
    }
  }

    protected override void FixedUpdate()
    {
        // Run speed is updated before the base physics step so the speed modifier set here applies
        // to this step.
        UpdateRunSpeed();
        base.FixedUpdate();

        if (baseStats.stats.dead)
        {
            return;
        }
        if (IsLocalBmm && !baseStats.stats.dead)
        {
            // For the local character, GetVectorIntoCameraBounds gives the offset back into
            // bounds; dividing by the step length turns it into a velocity that covers that offset
            // in one step. For example, an offset of 0.1 units with a 0.02 second step adds 5
            // units per second. A zero step is skipped to avoid dividing by zero.
            if (CameraManager.Instance != null && CameraManager.Instance.EnforceBounds)
            {
                Vector2 pushToBounds = CameraManager.Instance.GetVectorIntoCameraBounds(transform.position);
                if (Time.deltaTime > 0)
                {
                    BmmRigidbody.velocity += pushToBounds / Time.deltaTime;
                }
            }
        }

        //Update tracking info
        if (MovementInput.magnitude > 0.1f)
        {
            pData.trackingInfo.distanceWalked += Vector3.Distance(previousPos, thisTransform.position);
        }
        else {
            pData.trackingInfo.distancePushedByOthers += Vector3.Distance(previousPos, thisTransform.position);
        }

        previousPos = thisTransform.position;
    }

    /// <summary>
    /// True on frames where a combat button press reached OnButtonPress.
    /// </summary>
    public bool TookInputThisFrame { get; private set; }
    /// <summary>
    /// Per-frame order matters: the input flag is cleared first, effect and skill timers expire
    /// before new input is read, and movement then uses the MovementInput set by this frame's
    /// input. The aim arrow follows the freshly read aim, and the animator gets the base layer's
    /// normalised time every frame.
    /// </summary>
    protected override void Update () {
    TookInputThisFrame = false;
        UpdateActiveEffects();
        UpdateSkills();
        UpdateInput ();
        UpdateMovement ();
        UpdateAimArrow();

        animator.SetFloat("NormalizedTime", animator.GetCurrentAnimatorStateInfo(0).normalizedTime);

        // Only the party leader carries the light, so at most one light is lit no matter how many
        // players are present.
        bool shouldUseLight = useLight && (PlayerManager.GetLeader().playerNumber == pData.playerNumber);

        if (shouldUseLight)
        {
            shadowCaster.gameObject.SetActive(true);
            pointLight.gameObject.SetActive(true);
        }
        else
        {
            shadowCaster.gameObject.SetActive(false);
            pointLight.gameObject.SetActive(false);
        }
  }

    /// <summary>
    /// After the base effects, each active skill's timer is checked. Expired skills are deactivated
    /// and their entries set to null during the loop, then removed in one RemoveAll pass, so
    /// indexes do not shift while iterating.
    /// </summary>
    protected override void UpdateActiveEffects()
    {
        base.UpdateActiveEffects();

        if (activeSkills.Count > 0)
        {
            for (int i = 0; i < activeSkills.Count; ++i)
            {
                if (activeSkills[i] != null)
                {
                    bool kill = activeSkills[i].CheckTimer(this);
                    if (kill)
                    {
                        activeSkills[i].Deactivate(this, null);
                        activeSkills[i] = null;
                    }
                }
            }

            activeSkills.RemoveAll(ae => ae == null);
        }
    }

    protected override void UpdateMovement()
    {
        // The dash timer is advanced before the base movement so a dash that ends this frame no
        // longer counts as applied.
        if (dashBeingApplied)
        {
            DashCountdown();
        }

        base.UpdateMovement();
    }

  public override void StopMomentum () {
    base.StopMomentum ();
    // Also turns off the foot dust when momentum is stopped.
    footParticles.emissionRate = 0f;
  }

  ///ANIMATION TIMED TRIGGERS
  public override void AnimationDelayedStartTrigger () {
     // The delayed start trigger from animation events is ignored when no skill is running.
     if (currentSkill != null) {
      base.AnimationDelayedStartTrigger ();
     }
  }

  public override void AnimationContinueTrigger (int index) {

    // The continue action runs only when the facing direction still matches the animation event's
    // index, or when the index is -1. It also needs enough energy for the skill's sustain cost.
    // Invulnerability is cleared on every call, continued or not.
    if (_direction == index || index == -1) { //Only do the continue action trigger if the character hasn't moved

      if ( currentSkillData != null && currentSkillData.skillInfo != null && baseStats.stats.Energy >= currentSkillData.skillInfo.sustainCost) {
        currentSkillData.skillInfo.ContinueSkill (this, currentSkillData.AggregateData);
      }
    }
        baseStats.isInvulnerable = false;
  }

  /// <summary>
  /// Enables the totem collider; turning it on also creates a minimap icon for this player.
  /// </summary>
  public void SetTotem (bool isActive) {
    totemCollider.SetActive (isActive);
    if (isActive) {
      MiniMapLogic.instance.createTotemIcon (this);
    }
  }

  /// <summary>
  /// Finds the active skill whose id, or whose base skill's id, equals the given id. It calls that
  /// skill's DeactivateSkill, then removes every active skill instance with the same id. An id that
  /// matches nothing does nothing.
  /// </summary>
  public void OnSpecificSpecialFinished (string id) {
        SkillData skillToDisable = skillManager.activeSkills.Find((SkillData skillData) => skillData.skillInfo.id == id || (skillData.skillInfo.baseSkill != null && skillData.skillInfo.baseSkill.id == id));
        if (skillToDisable == null)
        {
            return;      // ESSENTIAL: means an invalid special was attempted - make sure to always check your special id call in your prefab matches the id being sent
        }
        BasicSkillInfo findSkill = skillToDisable.skillInfo;
        if (findSkill) {
            findSkill.DeactivateSkill (this, skillToDisable.AggregateData);
        }
        //Deactivate the active skill
        activeSkills.RemoveAll ((ActiveSkill a) => a.id == findSkill.id);
    }

  /// <summary>
  /// Advances the dash timer. Once it passes dashTimer it resets the timer and ends the dash:
  /// energy recharge resumes, invulnerability ends and the layer returns to "Player". Foot and
  /// shadow particles are also stopped. With the default 0.5 seconds, a dash ends on the first
  /// frame after half a second has accumulated.
  /// </summary>
  private void DashCountdown () {
        if (dashBeingApplied)
        {
            dashCurTime += Time.deltaTime;
            if (dashCurTime > dashTimer)
            {
                dashCurTime = 0f;
                dashBeingApplied = false;
                baseStats.allowEnergyCharge = true;
                baseStats.isInvulnerable = false;
                if (IsLocalBmm)
                {
                    animator.SetBool("DashStop", true);
                }
                gameObject.layer = LayerMask.NameToLayer("Player");

                if (footParticles != null)
                {
                    footParticles.emissionRate = 0.0f;
                }

                if (shadowParticles != null)
                {
                    shadowParticles.gameObject.SetActive(false);
                }
            }
        }
    }

  public void ForceStopDash () {
        if (dashBeingApplied)
        {
            // Leaves 0.1 seconds on the dash timer, so the dash ends through DashCountdown's
            // normal cleanup once that much more time has elapsed.
            dashCurTime = dashTimer - .1f;
        }
    }

  /// <summary>
  /// Noopes the player.  Mostly used to instantly stop a player's movements to prevent player's from clipping through walls as a result of partial movement.
  /// </summary>
  public virtual void ForceIdle ()
  {
        // Clears the icy surface timer, velocity and last movement together, so no leftover
        // momentum moves the character after this call.
        icySurfaceTime = 0;
        BmmRigidbody.velocity = Vector2.zero;
        lastMovement = Vector2.zero;
        StopAction();
    }

    public void SpawnAfterImage()
    {
        // The afterimage shows the character's current sprite at its current position and is
        // parented under the scene parent; without one it is left unparented and an error is
        // logged.
        GameObject afterImage = Instantiate(afterImagePrefab, transform.position, Quaternion.identity) as GameObject;

        afterImage.GetComponent<SpriteRenderer>().sprite = GetComponent<SpriteRenderer>().sprite;

        if (SceneParent.InstanceTransform)
        {
            afterImage.transform.parent = SceneParent.InstanceTransform;
        }
        else
        {
            Debug.LogError("Failed to spawn after image: no scene parent");
        }
    }

  /// <summary>
  /// Stops the combat trigger and true stop action used to make skills seamlessly interchangeable
  /// If the player is charging, reset the charge, or if dashing, stop dashing.
  /// </summary>
  void StopAction () 
  {
    // Only the local character drives these animator flags: attack stop is raised and defend is
    // lowered.
    if (IsLocalBmm)
    {
        animator.SetBool("AttackStop", true);
        animator.SetBool("Defend", false);
    }
  }

  /// <summary>
  /// Blocks all input for a duration, then UnblockInput restores newInputAccess. With
  /// usePreviousState, the current access is saved only if no unblock is already pending. Otherwise
  /// a second block would save BlockAll and leave input blocked after both expire. Without it, the
  /// given access is restored instead.
  /// </summary>
  public void TimedInputBlock (float duration, bool usePreviousState = true, InputAccess _newInputAccess = InputAccess.AllowAll) {
    if (usePreviousState) {
      if (!IsInvoking ("UnblockInput"))
        newInputAccess = inputAccess;
    } else {
      newInputAccess = _newInputAccess;
    }
    inputAccess = InputAccess.BlockAll;
    Invoke ("UnblockInput", duration);
  }

  void UnblockInput () {
    inputAccess = newInputAccess;
  }

  public void PropagateLocalInput(int _playerSlot)
  {
     // Sends this slot's current PlayerInput to the server through the command below.
     CallCmdPropagateInput(_playerSlot, GameManager.playerInput[_playerSlot]);
  }

  [Command (channel = 1)]
  public void CmdPropagateInput(int _playerSlot, PlayerInput input)
  {
      // On the server, the input is relayed to every client through the sync object for that slot.
      GameSync.instance.playerSyncs[_playerSlot].CallRpcReceiveInput(_playerSlot, input);
  }

  public void PropagateLocalDamage(DamageData damage, NetworkIdentity networkId)
  {
      // Sends the damage and its target's network identity to the server, which relays it to all
      // clients.
      CallCmdPropagateDamage(damage, networkId);
  }

    [Command (channel = 2)]
    public void CmdPropagateDamage(DamageData damage, NetworkIdentity networkId) {
      CallRpcPropagateDamage(damage, networkId);
    }

    [ClientRpc (channel = 2)]
    public void RpcPropagateDamage(DamageData damage, NetworkIdentity networkId)
    {
        try
        {
            // A target not spawned on this client arrives as null and is only logged.
            if (networkId == null)
            {
                Debug.LogError("Recipient of damage was not found on client.");
                return;
            }
            DamageInfo info = new DamageInfo();
            info.damageData = damage;
            // fromServer is set before the Damage message is sent, so the receiving object can
            // tell the damage came through the network.
            info.damageData.fromServer = true;
            networkId.gameObject.SendMessage("Damage", info);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Same relay as PropagateLocalDamage, but the clients apply the damage through the target's
    /// LavaGiantControls.ApplyKneeDamage instead of a Damage message.
    /// </summary>
    public void PropagateLavaGiantKneeDamage(DamageData damage, NetworkIdentity networkId)
    {
        Debug.Log("Propagating lava giant knee damage");
        CallCmdPropagateLavaGiantKneeDamage(damage, networkId);
    }

    [Command(channel = 1)]
    public void CmdPropagateLavaGiantKneeDamage(DamageData damage, NetworkIdentity networkId)
    {
        CallRpcPropagateLavaGiantKneeDamage(damage, networkId);
    }

    [ClientRpc(channel = 1)]
    public void RpcPropagateLavaGiantKneeDamage(DamageData damage, NetworkIdentity networkId)
    {
        try
        {
            if (networkId == null)
            {
                Debug.LogError("Recipient of lava giant knee damage was not found on client.");
                return;
            }
            Debug.Log("Applying propagated lava giant knee damage");
            DamageInfo info = new DamageInfo();
            info.damageData = damage;
            info.damageData.fromServer = true;
            networkId.GetComponent<LavaGiantControls>().ApplyKneeDamage(info);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    // ---------------------------------------------------------------
    //  SYNC HEALTH AND ENERGY
    // ---------------------------------------------------------------

    [Command (channel = 2)]
    public void CmdSyncHealthAndEnergy(int playerSlot, int health, int energy)
    {
        CallRpcSyncHealthAndEnergy(playerSlot, health, energy);
    }

    [ClientRpc (channel = 2)]
    public void RpcSyncHealthAndEnergy(int playerSlot, int health, int energy)
    {
        try
        {
            // Each client skips the update for its own slot, so locally simulated health and
            // energy are not overwritten by the relayed values.
            if (playerSlot == GameSync.instance.localPlayerSlot)
            {
                return;
            }

            PlayerManager.GetPlayerInSlot(playerSlot).stats.Health = health;
            PlayerManager.GetPlayerInSlot(playerSlot).stats.Energy = energy;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    // ---------------------------------------------------------------
    //  SYNC DEATH
    // ---------------------------------------------------------------

    [Command (channel = 1)]
    public void CmdSyncDeath(GameObject deadCreature, DamageData damageData) {
      // The server relays the death through GameSync's RPC.
      GameSync.instance.CallRpcSyncDeath(deadCreature, damageData);
    }

    // ---------------------------------------------------------------
    //  WORLD MAP
    // ---------------------------------------------------------------

    [Command (channel = 1)]
    public void CmdSetWorldMapCursorPos(int playerSlot, Vector2 pos) {
        // Runs on the server and stores the cursor position for the slot. The float coordinates
        // are truncated toward zero, e.g. (3.7, -1.5) becomes (3, -1).
        try
        {
            var pos2 = new GameSync.NetWorldMapPos();
            pos2.x = (int)pos.x;
            pos2.y = (int)pos.y;
            GameSync.instance.worldMapCursorPos[playerSlot] = pos2;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    [Command (channel = 1)]
    public void CmdPortalInteraction(GameObject portalObject, GameObject interactor, NetworkHash128 netHash) {
      CallRpcPortalInteraction(portalObject, interactor, netHash);
    }

    [ClientRpc (channel = 1)]
    public void RpcPortalInteraction(GameObject portalObject, GameObject interactor, NetworkHash128 netHash) {
        try
        {
            // The client whose player did the interaction skips this, as does any portal flagged
            // goToCamp. When the object reference did not resolve on this client, the portal is
            // looked up by its network hash.
            if (interactor != null && interactor.GetComponent<PlayerControls>() == GameSync.instance.localPlayerObj)
            {
                return;
            }

            if (portalObject == null)
            {
                portalObject = GameSync.FindNetworkedObject(netHash);
            }

            if (portalObject != null && portalObject.GetComponent<PortalObject>() != null)
            {
                if (portalObject.GetComponent<PortalObject>().goToCamp)
                {
                    return;
                }
                portalObject.GetComponent<PortalObject>().OnInteractSuccessful(interactor);
            }
            else
            {
                Debug.LogError("Could not call portal interaction");
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    [Command (channel = 1)]
    public void CmdShowWorldMap() {
        CallRpcShowWorldMap();
    }

    [ClientRpc (channel = 1)]
    public void RpcShowWorldMap() {
        try
        {
            // The world map event is queued only if the map is not already showing, so a repeated
            // call does not stack events.
            if (!WorldMapManager.instance.gameObject.activeSelf)
            {
                EventManager.AddEvent(new EventData(EventDataType.WorldMap, EventEndTrigger.Immediate, CameraMode.Locked, CameraManager.Instance.cameraPos));
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    [Command (channel = 1)]
    public void CmdWorldMapSelectSpot(int playerNumber, MapCoordinate spot, bool cancelSelection) {
      CallRpcWorldMapSelectSpot(playerNumber, spot, cancelSelection);
    }

    [ClientRpc (channel = 1)]
    public void RpcWorldMapSelectSpot(int playerNumber, MapCoordinate spot, bool cancelSelection) {
        try
        {
            // A null spot is accepted only when the call cancels a selection.
            if (spot == null && !cancelSelection)
            {
                Debug.LogError("RpcWorldMapSelectSpot with an empty spot!");
                return;
            }

            WorldMapManager.instance.SelectSpot(playerNumber, spot, cancelSelection);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    // ---------------------------------------------------------------
    //  SPAWN PROJECTILE
    // ---------------------------------------------------------------

    public struct NetProjectileData
    {
        /// <summary>
        /// Everything a client needs to rebuild a projectile: a prefab reference, type, owning
        /// slot, spawn pose, launch velocity and damage.
        /// </summary>
        public ProjectileLogic.ProjectileRef reference;
        public ProjectileLogic.ProjectileType type;
        public int playerOwnerSlot;
        public Vector3 position;
        public Quaternion rotation;
        public Vector2 velocity;
        public DamageData damageData;
    }


    [Command (channel = 2)]
    public void CmdSpawnProjectileOnClients(NetProjectileData data) {
        CallRpcSpawnProjectileOnClients(data);
    }

    [ClientRpc (channel = 2)]
    public void RpcSpawnProjectileOnClients(NetProjectileData data) {
        try
        {
            // Each client rebuilds the projectile from the prefab reference, marks it as coming
            // from the server with its owner and type, then launches it with the sent velocity and
            // damage.
            GameObject projectilePrefab = GameSync.instance.GetProjectilePrefab(data.reference);
            if (projectilePrefab == null)
            {
                Debug.LogError("Could not find prefab for projectile " + data.reference);
                return;
            }

            GameObject spawnObj = Instantiate(projectilePrefab, data.position, data.rotation) as GameObject;
            ProjectileLogic logic = spawnObj.GetComponent<ProjectileLogic>();
            if (logic == null)
            {
                Debug.LogError("Could not find projectileLogic on prefab for " + data.reference);
                return;
            }

            logic.playerOwnerSlot = data.playerOwnerSlot;
            logic.fromServer = true;
            logic.projectileType = data.type;

            logic.NetworkShootProjectile(data.velocity.x, data.velocity.y, data.damageData);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    [Command (channel = 1)]
    public void CmdStartCamp(string[] campChoices) {
        CallRpcStartCamp(campChoices);
    }

    [ClientRpc (channel = 1)]
    public void RpcStartCamp(string[] campChoices) {
        try
        {
            if (!CampManager.Instance)
            {
                Debug.LogError("Camp Manager instance is invalid!");
                return;
            }

            // The true argument is passed on to CampManager for every relayed camp call.
            CampManager.StartCamp(campChoices, true);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    [Command (channel = 1)]
    public void CmdSelectCampActivity(int playerSlot, string activityName) {
        CallRpcSelectCampActivity(playerSlot, activityName);
    }

    [ClientRpc (channel = 1)]
    public void RpcSelectCampActivity(int playerSlot, string activityName) {
        try
        {
            if (CampManager.Instance == null)
            {
                Debug.LogError("Camp Manager instance is invalid! p: " + playerSlot + " a: " + activityName);
                return;
            }

            CampManager.SelectActivity(playerSlot, activityName, true);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    [Command (channel = 1)]
    public void CmdUnselectCampActivity(int playerNumber, string activityName) {
      CallRpcUnselectCampActivity(playerNumber, activityName);
    }

    [ClientRpc (channel = 1)]
    public void RpcUnselectCampActivity(int playerNumber, string activityName) {
        try
        {
            if (CampManager.Instance == null)
            {
                Debug.LogError("Camp Manager instance is invalid! p: " + playerNumber + " a: " + activityName);
                return;
            }

            CampManager.UnselectActivity(playerNumber, activityName, true);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }


    public bool ClientObjectsSpawned { get; private set; }
    public bool SpawnedHere { get; private set; }
    /// <summary>
    /// Part of the spawn handshake, called from Start for every player character. It counts the
    /// spawn and, if this is the local player, records it as the local player object. Once every
    /// player's controls exist and have spawned here, the local player object tells the server.
    /// Offline it does nothing.
    /// </summary>
    public void PlayerSpawnedOnThisClient()
    {
        if (GameSync.instance != null)
        {
            Debug.Log("Player in slot " + PlayerSlot + " spawned on this client");
            ++GameSync.instance.localPlayersSpawned;
            if (isLocalPlayer)
            {
                GameSync.instance.localPlayerObj = this;
            }
            SpawnedHere = true;

            if (GameSync.instance.localPlayerObj != null)
            {
                // This check reruns on each spawn, so the server is informed by whichever
                // character spawns last on this client; a missing controls entry makes it false.
                if (PlayerManager.Players.All(playerData => playerData.controls != null && playerData.controls.SpawnedHere))
                {
                    Debug.Log("Informing server all players have spawned");
                    GameSync.instance.localPlayerObj.CallCmdAllPlayersSpawnedOnThisClient();
                }
            }
        }
    }

    /// <summary>
    /// Runs on the server for the reporting client's player object and marks that client as fully
    /// spawned. When every player's object carries the mark, the networked all-spawned flag is set
    /// and all clients hide their loading panel.
    /// </summary>
    [Command (channel = 1)]
    public void CmdAllPlayersSpawnedOnThisClient()
    {
        if (GameSync.IsServer())
        {
            Debug.Log("All players spawned for client in slot " + PlayerSlot);
            ClientObjectsSpawned = true;
            if (PlayerManager.Players.All(playerData => playerData.controls.ClientObjectsSpawned))
            {
                Debug.Log("All players spawned everywhere");
                GameSync.instance.NetworkallPlayersSpawned = true;

                CallRpcHideLoadingPanelEverywhere();
            }
        }
    }

    [ClientRpc (channel = 1)]
    public void RpcHideLoadingPanelEverywhere()
    {
        UIManager.HideLoadingPanel();
    }

    [Command (channel = 1)]
    public void CmdStartSyncOperation(int playerSlot) {
      // Forwards the start of a sync operation for the slot to GameSync on the server.
      GameSync.instance.ClientStartSyncOperation(playerSlot);
    }

    [Command (channel = 1)]
    public void CmdEndSyncOperation(int playerSlot) {
        try
        {
            GameSync.instance.ClientFinishedOperation(playerSlot);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Smashing goes through the server, so every client smashes the same object.
    /// </summary>
    public void SmashObject (GameObject obj) {
      CallCmdSmashObject (obj);
    }

    [Command (channel = 1)]
    public void CmdSmashObject (GameObject obj) {
      CallRpcSmashObject (obj);
    }

    [ClientRpc (channel = 1)]
    public void RpcSmashObject (GameObject obj) {
        try
        {
            if (obj == null)
            {
                Debug.LogError("Smashable object not found in client.");
                return;
            }
            // Assumes a SmashableObject component; a missing one throws and is caught and logged
            // below.
            obj.GetComponent<SmashableObject>().Smash();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    // ---------------
    //   Revive Self
    // ---------------
    private void InternalRpcRevivePlayer(int playerNumber, int healerPlayer)
    {
        // Target of the RevivePlayer remote call: finds the revived player's controls by its
        // one-based number and revives it with fromServer set, so it does not send another RPC.
        PlayerManager.GetPlayerInSlot(playerNumber - 1).controls.RevivedByPlayer(healerPlayer, true);
    }

    /// <summary>
    /// Networked version of the initialize shop. Calling RPC on the initializing client and then again on the server
    /// </summary>
    public void NetworkInitializeShop()
    {
        // The shop calls go through the generic two-integer remote call, with unused arguments set
        // to zero.
        CallCmdRemoteCall2Integers(RPCType.InitializeShop, 0, 0);
    }

    public void NetworkShopClose()
    {
        CallCmdRemoteCall2Integers(RPCType.ShopClose, 0, 0);
    }

    public void NetworkShopClosePlayerPanel(int playerSlot)
    {
        CallCmdRemoteCall2Integers(RPCType.ShopClosePlayerPanel, playerSlot, 0);
    }

    private void InternalShopClosePlayerPanel(int playerSlot)
    {
        // Closes the panel for the slot only while the upgrade shop is open; otherwise an error is
        // logged.
        SkillUpgradePanel shopPanel = UIManager.GetUpgradeShopPanel();
        if (shopPanel != null && shopPanel.gameObject.activeSelf)
        {
            SkillUpgradePlayerPanel playerPanel = shopPanel.upgradeTreePanels[playerSlot];
            playerPanel.NetworkClose();
        }
        else
        {
            Debug.LogError("Player in slot " + playerSlot + " tried to close the shop but it is in an invalid state.");
        }
    }

    // ---------------
    //   Remote Call 2 Integers
    // ---------------
    private void InternalRpcShopSelectSlot(int playerSlot, int shopSlot)
    {
        // The client owning the slot already applied its selection, so it is skipped. Other
        // clients find the panel whose first slot belongs to that player and select the same slot.
        // Panels with no slots are never matched.
        if (playerSlot == GameSync.instance.localPlayerSlot)
        {
            return;
        }

        var playerPanels = GameObject.FindObjectsOfType<SkillUpgradePlayerPanel>();
        foreach (var panel in playerPanels)
        {
            if (panel.slots.Count > 0 && panel.slots[0].pData.controls.playerNumber - 1 == playerSlot)
            {
                panel.SelectSlotAt(shopSlot);
                break;
            }
        }
    }

    private void InternalRpcShopPurchaseSlot(int playerSlot, int shopSlot)
    {
        // Same routing as InternalRpcShopSelectSlot, but purchases the slot instead of selecting
        // it.
        if (playerSlot == GameSync.instance.localPlayerSlot)
        {
            return;
        }

        var playerPanels = GameObject.FindObjectsOfType<SkillUpgradePlayerPanel>();
        foreach (var panel in playerPanels)
        {
            if (panel.slots.Count > 0 && panel.slots[0].pData.controls.playerNumber - 1 == playerSlot)
            {
                panel.PurchaseSlotAt(shopSlot);
                break;
            }
        }
    }

    /// <summary>
    /// Boss and arena state is only broadcast from the server; on clients these calls do nothing.
    /// </summary>
    public void NetworkSetBossHealthBarVisible(bool visible)
    {
        if (GameSync.IsServer())
        {
            CallRpcRemoteCall2Integers(RPCType.SetBossHealthBarVisible, visible ? 1 : 0, 0);
        }
    }

    public void NetworkSetBossHealthBarRatio(float ratio)
    {
        if (GameSync.IsServer())
        {
            // The ratio is clamped to 0 to 1 and scaled to the integer range so it fits the
            // two-integer call. For example, 0.5 becomes 1073741824, which the receiver divides by
            // int.MaxValue back to about 0.5.
            CallRpcRemoteCall2Integers(RPCType.SetBossHealthBarRatio, (int)Math.Round(Mathf.Clamp01(ratio) * (double)int.MaxValue), 0);
        }
    }

    public void NetworkSetBossActive(bool active)
    {
        if (GameSync.IsServer())
        {
            CallRpcRemoteCall2Integers(RPCType.SetBossActive, active ? 1 : 0, 0);
        }
    }   

    public void NetworkSetArenaObjectActive(int index, bool active)
    {
        if (GameSync.IsServer())
        {
            CallRpcRemoteCall2Integers(RPCType.SetArenaObjectActive, index, active ? 1 : 0);
        }
    }

    public void NetworkSetLavaGiantSolarPrayerReticleActive(int index, bool active)
    {
        if(GameSync.IsServer())
        {
            // The flag travels as 0 or 1 in the second argument, and the reticle index in the
            // first.
            CallRpcRemoteCall2Integers(RPCType.SetLavaGiantSolarPrayerReticleActive, index, Convert.ToInt32(active));
        }
    }

    private void InternalSetLavaGiantSolarPrayerReticleActive(int index, bool active)
    {
        LavaGiantControls lavaGiant = FindObjectOfType<LavaGiantControls>();
        if(lavaGiant)
        {
            lavaGiant.InternalSetSolarPrayerReticleActive(index, active);
        }
    }

    public void NetworkSetLavaGiantArmBladeAngle(float angle)
    {
        if (GameSync.IsServer())
        {
            // The angle is wrapped into one turn and scaled to the integer range. For example, 450
            // degrees gives 450/360 = 1.25, wrapped to 0.25, sent as 536870912, and decoded by the
            // receiver as 90 degrees. -90 degrees wraps to 0.75 and decodes as 270.
            CallRpcRemoteCall2Integers(RPCType.SetLavaGiantArmBladeAngle, Mathf.RoundToInt(Mathf.Repeat(angle/360.0f, 1f) * ((float)int.MaxValue)), 0);
        }
    }

    private void InternalNetworkSetLavaGiantArmBladeAngle(float angle)
    {
        LavaGiantControls lavaGiant = FindObjectOfType<LavaGiantControls>();
        if (lavaGiant)
        {
            lavaGiant.InternalSetArmBladeAngle(angle);
        }
    }

    public void NetworkLavaGiantContinueStomp()
    {
        if(GameSync.IsServer())
        {
            CallRpcRemoteCall2Integers(RPCType.LavaGiantContinueStomp, 0, 0);
        }
    }

    private void InternalNetworkLavaGiantContinueStomp()
    {
        // Only non-server clients continue the stomp here; the server is skipped.
        if(!GameSync.IsServer())
        {
            LavaGiantControls lavaGiant = FindObjectOfType<LavaGiantControls>();
            if(lavaGiant)
            {
                lavaGiant.InternalContinueStomp();
            }
        }
    }

    public void NetworkUnlockIngredient(CookingIngredient ingredient)
    {
        // The ingredient is sent as its integer type and looked up again by type on each client.
        CallCmdRemoteCall2Integers(RPCType.UnlockIngredient, (int)ingredient.type, 0);
    }

    // ---------------
    //   Award Selected
    // ---------------
    [Command (channel = 1)]
    public void CmdAwardSelected(int playerNumber, string awardTitle, int kills, int deaths)
    {
        CallRpcAwardSelected(playerNumber, awardTitle, kills, deaths);
    }

    [ClientRpc (channel = 1)]
    public void RpcAwardSelected(int playerNumber, string awardTitle, int kills, int deaths)
    {
        Debug.Log("Player " + playerNumber + " received award: " + awardTitle);

        // The award is matched by title; if no award has that title, null is stored as the
        // selection.
        var player = PlayerManager.GetPlayerInSlot(playerNumber - 1);
        if (player != null)
        {
            player.onlineAwardReceived = true;
            var award = UIManager.Instance.adventureAwards.Find((x) => x.title == awardTitle);
            player.selectedAward = award;
            player.trackingInfo.kills = kills;
            player.trackingInfo.deaths = deaths;
        }
    }


    // ---------------------------------------------------------------
    //  DIALOGUE
    // ---------------------------------------------------------------
    public void InitializeServerDialogue(string dialogueID, bool restoreCameraModeOnFinished, int playerSlot, GameObject _sourceTarget, NetworkHash128 netHash)
    {
        // Sends the dialogue request to the server, which opens it there and on every client.
        CallCmdInitializeServerDialogue(dialogueID, restoreCameraModeOnFinished, playerSlot, _sourceTarget, netHash);
    }

    [Command (channel = 1)]
    private void CmdInitializeServerDialogue(string dialogueID, bool restoreCameraModeOnFinished, int playerSlot, GameObject _sourceTarget, NetworkHash128 netHash)
    {
        BugReporting.LogLive("CmdInitializeServerDialogue " + dialogueID + " " + playerSlot);
        // A dialogue already open or queued is not started again, so duplicate requests are
        // dropped on the server.
        if (NewDialogueManager.IsDialogueOpenOrQueued(dialogueID))
        {
            return;
        }

        // The server opens the dialogue directly and then broadcasts. The RPC below skips the
        // server, so a host that is both server and client opens it only once.
        if (GameSync.IsServer())
        {
            InternalInitializeServerDialogue(dialogueID, restoreCameraModeOnFinished, playerSlot, _sourceTarget, netHash);
        }

        CallRpcInitializeServerDialogue(dialogueID, restoreCameraModeOnFinished, playerSlot, _sourceTarget, netHash);
    }
        
    [ClientRpc (channel = 1)]
    private void RpcInitializeServerDialogue(string dialogueID, bool restoreCameraModeOnFinished, int playerSlot, GameObject _sourceTarget, NetworkHash128 netHash)
    {
        BugReporting.LogLive("RpcInitializeServerDialogue " + dialogueID + " " + playerSlot);
        if (!GameSync.IsServer())
        {
            InternalInitializeServerDialogue(dialogueID, restoreCameraModeOnFinished, playerSlot, _sourceTarget, netHash);
        }
    }

    private void InternalInitializeServerDialogue(string dialogueID, bool restoreCameraModeOnFinished, int playerSlot, GameObject _sourceTarget, NetworkHash128 netHash)
    {
        Debug.Log("Received Network Dialogue Request - source: " + (_sourceTarget == null ? "null" : _sourceTarget.name) + " netHash: " + netHash.ToString());

        NewDialogueManager.InitializeNetworkDialogue(dialogueID, restoreCameraModeOnFinished, playerSlot, _sourceTarget, netHash);
    }

    public void NetDialogueShowNextNode(string nodeID)
    {
        // Advancing to the next node goes through the server so every client shows the same node.
        CallCmdNetDialogueShowNextNode(nodeID);
    }

    [Command (channel = 1)]
    private void CmdNetDialogueShowNextNode (string nodeID)
    {
        BugReporting.LogLive("CmdNetDialogueShowNextNode " + nodeID);
        CallRpcNetDialogueShowNextNode(nodeID);
    }
        
    [ClientRpc (channel = 1)]
    private void RpcNetDialogueShowNextNode(string nodeID)
    {
        BugReporting.LogLive("RpcNetDialogueShowNextNode " + nodeID);
        Debug.Log("Received Network Dialogue Show Next Node");
        NewDialogueManager.ShowNextNodeInternal(nodeID);
    }

    [ClientRpc (channel = 1)]
    public void RpcCloseDialogue(string dialogueID)
    {
        try
        {
            BugReporting.LogLive("RpcCloseDialogue: " + dialogueID);
            EventData top = EventManager.Instance.CurrentEvent;
            // The dialogue closes only when the current event is a dialogue whose graph id
            // matches; a request for any other dialogue is logged and ignored.
            if (top != null && top.eventDataType == EventDataType.Dialogue && top.newDialogueGraphInfo != null && dialogueID == top.newDialogueGraphInfo.dialogueGraphId)
            {
                NewDialogueManager.CloseDialogue();
            }
            else
            {
                Debug.LogError("ERROR: CloseDialogue tried to close dialogue " + dialogueID + " but it is not the current one");
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Finds the object of type T nearest to the position. If none lies within 1 unit, an error is
    /// logged and null returned; with no objects of that type the distance stays infinite, which
    /// also returns null. The arena RPCs use it to identify an arena by position.
    /// </summary>
    private T FindObjectAtPosition<T>(Vector2 position) where T : Component
    {
        T[] allObjects = FindObjectsOfType(typeof(T)) as T[];
        float bestDistance = float.PositiveInfinity;
        T bestObj = null;
        foreach (T obj in allObjects)
        {
            float dist = Vector2.Distance(obj.transform.position, position);
            if (dist < bestDistance)
            {
                bestDistance = dist;
                bestObj = obj;
            }
        }
        if (bestDistance > 1.0f)
        {
            Debug.LogError("Couldn't find object by position: " + typeof(T).Name + " at " + position);
            return null;
        }
        return bestObj;
    }

    [ClientRpc (channel = 1)]
    public void RpcOpenArena(Vector2 position)
    {
        try
        {
            Debug.LogWarning("RpcOpenArena");
            ArenaChunkInfo arena = FindObjectAtPosition<ArenaChunkInfo>(position);
            if (arena != null)
            {
                arena.TriggerArenaFromServer();
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    [ClientRpc (channel = 1)]
    public void RpcCloseArena(Vector2 position)
    {
        try
        {
            Debug.LogWarning("RpcCloseArena");
            ArenaChunkInfo arena = FindObjectAtPosition<ArenaChunkInfo>(position);
            if (arena != null)
            {
                arena.CloseArenaFromServer();
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Relays an arena event from a client to all clients, keyed by the arena's position.
    /// </summary>
    [Command(channel = 1)]
    public void CmdHandleArenaEvent(Vector2 position, RPCType type, int arg1, int arg2)
    {
        try
        {
            Debug.Log("Sending arena event command: " + type);
            CallRpcHandleArenaEvent(position, type, arg1, arg2);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }


    [ClientRpc (channel = 1)]
    public void RpcHandleArenaEvent(Vector2 position, RPCType type, int arg1, int arg2)
    {
        try
        {
            Debug.Log("Received arena event command: " + type);
            ArenaChunkInfo info = FindObjectAtPosition<ArenaChunkInfo>(position);
            if (info == null)
            {
                Debug.LogError("No arena found!");
                return;
            }
            switch (type)
            {
                case RPCType.SetBossActive:
                    info.SetBossActive(arg1, arg2 == 1);
                    break;
                case RPCType.SetArenaObjectActive:
                    info.SetArenaObjectActive(arg1, arg2 == 1);
                    break;
                // Boss positions travel as hundredths of a unit, so arg1 = 1250 and arg2 = -300
                // place the boss at (12.5, -3, 0).
                case RPCType.SetBossPosition:
                    info.SetBossPosition(new Vector3(arg1 / 100.0f, arg2 / 100.0f, 0));
                    break;
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    // ---------------------------------------------------------------
    //  SPAWN EFFECT
    // ---------------------------------------------------------------
    [Command (channel = 2)]
    public void CmdSpawnEffectPrefab(EffectInstance.Type effectType, Vector3 effectPos, int ownerPlayerSlot)
    {
        CallRpcSpawnEffectPrefab(effectType, effectPos, ownerPlayerSlot);
    }

    [ClientRpc (channel = 2)]
    public void RpcSpawnEffectPrefab(EffectInstance.Type effectType, Vector3 effectPos, int ownerPlayerSlot)
    {
        try
        {
            GameObject effectPrefab = GameSync.instance.GetEffectPrefab(effectType);
            if (!effectPrefab)
            {
                Debug.LogError("Could not find prefab for effect " + effectType);
                return;
            }
            // Don't propagate information to our host
            if(ownerPlayerSlot == GameSync.instance.localPlayerObj.PlayerSlot)
            {
                return;
            }
            // The modular armor effect is placed at the owner's current position on this client
            // instead of the sent position.
            if (effectType == EffectInstance.Type.ModularArmor)
            {
                effectPos = PlayerManager.GetPlayerControlsInSlot(ownerPlayerSlot).transform.position;
            }
            GameObject spawnObj = Instantiate(effectPrefab, effectPos, Quaternion.identity) as GameObject;
            if (SceneParent.InstanceTransform != null)
            {
                spawnObj.transform.SetParent(SceneParent.InstanceTransform);
            }

            EffectInstance effect = spawnObj.GetComponent<EffectInstance>();
            if (effect)
            {
                // The spawned effect is marked initialized and given its owner slot; a prefab
                // without EffectInstance is only logged.
                effect.initialized = true;
                effect.ownerPlayerSlot = ownerPlayerSlot;
            }
            else
            {
                Debug.LogError("Could not find prefab for effect " + effectType);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    // ---------------------------------------------------------------
    //  MISC
    // ---------------------------------------------------------------

    [Command (channel = 1)]
    public void CmdRemoteCall2Integers(RPCType type, int arg1, int arg2)
    {
        // Generic relay from a client through the server to all clients for events that fit in an
        // RPCType and two integers.
        CallRpcRemoteCall2Integers(type, arg1, arg2);
    }

    [ClientRpc (channel = 1)]
    public void RpcRemoteCall2Integers(RPCType type, int arg1, int arg2)
    {
        // Decodes each RPCType into its local action. Several cases skip the server or the owning
        // slot so an action already applied there does not run twice. Unknown types are logged as
        // errors, and any exception is caught and logged so one failed event does not stop the
        // others.
        try
        {
            switch (type)
            {
                case RPCType.ShopSelecSlot:
                    InternalRpcShopSelectSlot(arg1, arg2);
                    break;

                case RPCType.ShopPurchaseSlot:
                    InternalRpcShopPurchaseSlot(arg1, arg2);
                    break;

                case RPCType.InitializeShop:
                    if (!GameSync.IsServer())       // Don't call on server twice.
                    {
                        UIManager.InitializeUpgradeShopPanel();
                    }
                    break;

                case RPCType.ShopClose:
                    if (!GameSync.IsServer())
                    {
                        SkillUpgradePanel.InternalCloseShopPanel();
                    }
                    break;

                case RPCType.RevivePlayer:
                    InternalRpcRevivePlayer(arg1, arg2);
                    break;

                case RPCType.SetBossHealthBarVisible:
                    UIManager.InternalSetBossHealthBarVisible(arg1 != 0);
                    break;

                case RPCType.SetBossHealthBarRatio:
                    // Inverse of NetworkSetBossHealthBarRatio: dividing by int.MaxValue restores a
                    // ratio from 0 to 1.
                    UIManager.InternalSetBossHealthBarRatio(arg1 / ((float)int.MaxValue));
                    break;

                case RPCType.SetLavaGiantArmBladeAngle:
                    // Inverse of NetworkSetLavaGiantArmBladeAngle: the integer fraction of the
                    // range is turned back into degrees from 0 to 360.
                    InternalNetworkSetLavaGiantArmBladeAngle((arg1 / ((float)int.MaxValue)) * 360.0f);
                    break;

                case RPCType.SetLavaGiantSolarPrayerReticleActive:
                    InternalSetLavaGiantSolarPrayerReticleActive(arg1, Convert.ToBoolean(arg2));
                    break;

                case RPCType.UnlockIngredient:
                    CookingManager.Instance.unlockIngredientFromNetwork(CookingManager.Instance.getIngredient((CookingIngredient.IngredientType)arg1));
                    break;

                case RPCType.ShopClosePlayerPanel:
                    BugReporting.LogLive("Rpc " + type.ToString() + " " + arg1);
                    InternalShopClosePlayerPanel(arg1);
                    break;

                // Songweaver events act on this character's own SongweaverControls, and do nothing
                // when it has none.
                case RPCType.SongweaverMusicOpen:
                {
                    SongweaverControls songweaver = GetComponent<SongweaverControls>();
                    if (songweaver != null)
                    {
                        songweaver.OnMusicOpen(arg1);
                    }
                    break;
                }

                case RPCType.SongweaverMusicSetIcon:
                {
                    SongweaverControls songweaver = GetComponent<SongweaverControls>();
                    if (songweaver != null)
                    {
                        songweaver.OnMusicSetIcon(arg1, arg2);
                    }
                    break;
                }

                case RPCType.SongweaverMusicClose:
                {
                    SongweaverControls songweaver = GetComponent<SongweaverControls>();
                    if (songweaver != null)
                    {
                        songweaver.OnMusicClose();
                    }
                    break;
                }

                case RPCType.CookingIngredientChosen:
                    Debug.Log("Received Cooking button click: " + arg1);
                    UIManager.Instance.cookingPanel.ConfirmOnButton(arg1);
                    break;

                case RPCType.CookingSelectButton:
                    Debug.Log("Received Cooking button select: " + arg1);
                    UIManager.Instance.cookingPanel.OnRemoteIngredientButtonSelect(arg1);
                    break;

                case RPCType.GainCurrency:
                    Debug.Log("Player " + arg1 + " collected " + arg2 + " opals");
                    // arg1 is passed as the player and arg2 as the amount collected.
                    GameManager.LocalGainCurrency(arg1, arg2);
                    break;

                case RPCType.LavaGiantContinueStomp:
                    Debug.Log("Received LavaGiantContinueStomp");
                    InternalNetworkLavaGiantContinueStomp();
                    break;

                case RPCType.SnowDancerSpawnPuppet:
                    // The spawn position arrives as whole-unit integers, so the icy surface prefab
                    // appears at integer coordinates with z 0.
                    UnityEngine.Object.Instantiate(GameSync.instance.GetProjectilePrefab(ProjectileLogic.ProjectileRef.SNOWDANCER_ICYSURFACE), new Vector3(arg1, arg2), Quaternion.identity);
                    break;

                default:
                    Debug.LogError("RPC failed: could not call for type " + type);
                    break;
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Ramps a run amount from 0 to 1 while the stick exceeds 0.8 in a state tagged Walk, and drops
    /// it 8 times faster otherwise: about 1 second to reach full, about 0.125 seconds to empty.
    /// Death resets it to 0. Raising it to the fourth power keeps low values small. At 0.5 that
    /// gives 0.0625, for a speed modifier of about 1.019 and about 1.25 foot particles per second.
    /// At 1 the modifier is 1.3 and the particle rate 20.
    /// </summary>
    private void UpdateRunSpeed()
    {
        float sign = (MovementInput.magnitude > 0.8f && animator.GetCurrentAnimatorStateInfo(0).IsTag("Walk")) ? Time.deltaTime : (-Time.deltaTime * 8.0f);

        runAmount = Mathf.Clamp01(runAmount + sign);
        if (baseStats.stats.dead)
        {
            runAmount = 0;
        }
        float smoothedRunAmount = Mathf.Pow(runAmount, 4.0f);
        selfSpeedModifier = Mathf.Lerp(1, 1.3f, smoothedRunAmount);
        footParticles.emissionRate = Mathf.Lerp(0, 20f, smoothedRunAmount);
    }

    /// <summary>
    /// Run ramp value from 0 to 1, kept between frames by UpdateRunSpeed.
    /// </summary>
    private float runAmount;
}
