/*
 * Tracks the party's companion creature: which one the party has, granting a new one, spawning it
 * beside the leader, and removing it. The single instance kept by Awake serves the static entry
 * points. acquireFamiliar stores the candidate in newFamiliar. It then either opens the replace
 * dialogue or goes straight to setNewFamiliar, which releases any current companion, records the
 * new type in party data and calls spawnFamiliar. All these methods read and write the party
 * data's familiar type and isFamiliarActive flag.
 */
using UnityEngine;

public class FamiliarManager : MonoBehaviour
{

	/// Static singleton instance

	static FamiliarManager instance;

	public NewDialogueGraphInfo replaceFamiliarDialogue;
	public System.Collections.Generic.List<FamiliarData> familiarDataList = new System.Collections.Generic.List<FamiliarData> ();
	/// <summary>
	/// Set by spawnFamiliar and cleared by releaseFamiliar; familiarDied reads its deadDialogue
	/// when the companion dies.
	/// </summary>
	FamiliarData currentFamiliar;
	public FamiliarData newFamiliar;

	public GameObject familiarInst;

	public static FamiliarManager Instance{
		get{
			return instance;
		}

	}

    /// <summary>
    /// Reads the static instance, so it must run after Awake has set it; it only records the type,
    /// the active flag and newFamiliar, and nothing appears until spawnFamiliar runs.
    /// </summary>
    public static void InitStartingFamiliar()
    {
        SettingsManager.UnlockableFamiliar startingFamiliar = SettingsManager.GetChosenFamiliar();
        if (startingFamiliar != null)
        {
            print("using familiar " + startingFamiliar.familiarType);
            PlayerManager.Instance.partyData.familiar = startingFamiliar.familiarType;
            PlayerManager.Instance.partyData.isFamiliarActive = true;
            instance.newFamiliar = instance.familiarDataList.Find(fd => fd.type == startingFamiliar.familiarType);
        }
    }

	/// <summary>
	/// The first instance to wake is kept, and any later copy destroys its whole GameObject.
	/// </summary>
	void Awake () {
		if (instance == null)
			instance = this;
		else
			Destroy(this.gameObject);

	}

	// Use this for initialization
	void Start () {

	}

	public void acquireFamiliar(FamiliarData familiar)
	{
		newFamiliar = familiar;
		PartyData partyData = PlayerManager.Instance.partyData;
		// With a companion already active, the swap goes through the replace dialogue, which
		// receives this GameObject; without one, the new companion takes over at once.
		if (partyData.isFamiliarActive) {
			bool inFortress = !GameManager.IsInCamp;
			NewDialogueManager.InitializeDialogue(replaceFamiliarDialogue, PlayerManager.GetLeader(), inFortress, gameObject);
		} else {
			setNewFamiliar();
		}
	}

	public void setNewFamiliar()
	{
		PartyData partyData = PlayerManager.Instance.partyData;
		if (partyData.isFamiliarActive) {
			releaseFamiliar();
		}
		partyData.familiar = newFamiliar.type;
		spawnFamiliar ();
	}

	/// <summary>
	/// In a synced game only the server spawns; a client returns here before any state changes.
	/// </summary>
	public void spawnFamiliar()
	{
		if (GameSync.instance && !GameSync.IsServer ()) {
			return;
		}
		releaseFamiliar ();
		PlayerManager.Instance.partyData.isFamiliarActive = true;
		currentFamiliar = newFamiliar;
		familiarInst = null;

		FamiliarData familiarData = familiarDataList.Find (fd => fd.type == PlayerManager.Instance.partyData.familiar);

		// sometimes it gets called before the lists fill in
		if (currentFamiliar == null) {
			currentFamiliar = familiarData;
		}
		if (familiarData) {
			if (familiarData.prefab == null) {
				Debug.LogError(familiarData.name + ": No prefab assigned");
				return;
			}

			// In camp the state is updated as active, but no object is created.
			if (!GameManager.IsInCamp) {
				familiarInst = Instantiate (familiarData.prefab) as GameObject;
				Debug.Log("Spawned familiar: " + familiarInst.name);
				if (familiarInst && PlayerManager.currentLeader != null && PlayerManager.currentLeader.controls != null) {
					familiarInst.transform.position = PlayerManager.currentLeader.controls.transform.position;
					familiarInst.transform.parent = SceneParent.InstanceTransform;
					// Places the companion one unit below the leader's position.
					familiarInst.transform.Translate(new Vector2(0, -1));
					Familiar fam = familiarInst.GetComponent<Familiar> ();
					if (fam == null) {
						Debug.LogError("missing familiar component on " + familiarInst.name, fam);
					} else if (fam.familiarData != currentFamiliar) {
						Debug.LogError("wrong familiar data on " + fam.name, fam);
					}
				}
			}
		}
	}

	public void releaseFamiliar()
	{
		PlayerManager.Instance.partyData.isFamiliarActive = false;
		// Destroys the first object found with the Familiar tag, not familiarInst, which keeps its
		// reference until the next spawn clears it.
		GameObject familiar = GameObject.FindGameObjectWithTag ("Familiar");
		if (familiar) {
			Destroy (familiar);
		}
		familiar = null;
		currentFamiliar = null;
	}

	public void familiarDied()
	{
		PartyData partyData = PlayerManager.Instance.partyData;
		// If no companion is active, this returns without changes; otherwise it plays the death
		// dialogue, if any, and resets the type to NONE.
		if (!partyData.isFamiliarActive) {
			return;
		}
		NewDialogueGraphInfo deathDialogue = null;
		deathDialogue = currentFamiliar.deadDialogue;
		if (deathDialogue) {
			NewDialogueManager.InitializeDialogue(deathDialogue, PlayerManager.currentLeader, true, gameObject);
		}
		partyData.isFamiliarActive = false;
		partyData.familiar = FamiliarType.NONE;
	}

}
