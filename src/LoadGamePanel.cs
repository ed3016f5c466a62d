/*
 * Drives the save-slot menu: it fills each slot from stored save details, moves a highlight with
 * menu input or hover, and on confirm either switches to new-game class selection for an empty
 * slot or waits until every saved player has a controller before a faded, delayed load. Two flags
 * split Update into modes: while assigning controllers only the join prompts and cancel are
 * handled, while loading nothing is, and otherwise the highlight, confirm, cancel and delete
 * inputs are read. Reset runs on every enable and clears player and controller state, so each
 * visit starts unassigned.
 */
using UnityEngine;
using System.Collections;

public class LoadGamePanel : MonoBehaviour {
    [SerializeField]
    protected TitleManager tm;
    [SerializeField]
    protected SaveSlot[] slots;
    [SerializeField]
    protected SaveManager sm;

    /// <summary>
    /// isLoading locks menu input once confirm or cancel is taken; only Reset clears it, so after
    /// switching to class selection the panel stays locked until it is enabled again.
    /// </summary>
    private bool isLoading, isAssigningControllers;

    protected int slotIndex;

    /// <summary>
    /// Prefix of the stored save names; slot index 0 maps to "gameSaveData1" and index 2 to
    /// "gameSaveData3".
    /// </summary>
    protected virtual string GameSaveDataName {
        get { return "gameSaveData"; }
    }

    void Start() {
        LoadSaveSlots();

        OnSectionSelect();
    }

    void OnEnable() {
        Reset();
    }

    void Reset() {
        isLoading = false;
        PlayerManager.ClearPlayerData();
        ControllerManager.InitializeControllers(-1);

        for (int i = 0; i < slots.Length; i++) {
            for (int j = 0; j < slots[i].PlayerCount; j++) {
                slots[i].SetJoinPromptVisible(j, false);
            }
        }
    }

    void Update() {
        Rewired.Player input = Rewired.ReInput.players.SystemPlayer;

        MenuInput mInput = GameManager.GetSystemMenuInput();

        if (isAssigningControllers) {
            // Controller assignment stuff
            for (int i = 0; i < slots[slotIndex].PlayerCount; i++) {
                // Display Join prompt if there is no player assigned
                slots[slotIndex].SetJoinPromptVisible(i, !ControllerManager.PlayerSlotHasController(i));
            }
            if (mInput.Cancel) {
                isAssigningControllers = false;
                Reset();
            } else if ((ControllerManager.AllPlayersHaveControllers())) {
                isAssigningControllers = false;

                StopCoroutine("DelayedLoad");
                StartCoroutine(DelayedLoad(slotIndex));

                isLoading = true;
            }
        } else if (!isLoading) {
            if (mInput.Up)
                OnPrevSectionSelect();
            else if (mInput.Down)
                OnNextSectionSelect();

            if (mInput.Confirm) {
                OnLoadClick(slotIndex);
                // Set after OnLoadClick, which checks isLoading itself; for a used slot the
                // assignment branch takes over next frame because it is tested first.
                isLoading = true;
            } else if (mInput.Cancel) {
                isLoading = true;
                OnCancel();
            } else if (input.GetButtonDown("Reset")) {
                OnDelete();
            }
        }
    }

    void OnNextSectionSelect() {
        OnSectionDeselect();
        slotIndex++;
        // Wraps around, e.g. with three slots, moving down from index 2 returns to 0.
        if (slotIndex >= slots.Length) slotIndex = 0;
        OnSectionSelect();
    }

    void OnPrevSectionSelect() {
        OnSectionDeselect();
        slotIndex--;
        if (slotIndex < 0) slotIndex = slots.Length - 1;
        OnSectionSelect();
    }

    void OnSectionDeselect() {
        slots[slotIndex].animator.SetBool("Highlighted", false);
    }

    void OnSectionSelect() {
        slots[slotIndex].animator.SetBool("Highlighted", true);
    }

    void OnDelete() {
        if (!isAssigningControllers) {
            SaveManager.DeleteSave(GameSaveDataName + (slotIndex + 1));
            slots[slotIndex].InitEmptySlot();
        }
    }

    public void OnHover(int slotIndex) {
        if (!isAssigningControllers) {
            OnSectionDeselect();
            this.slotIndex = slotIndex;
            OnSectionSelect();
        }
    }

    public virtual void OnLoadClick(int slotIndex) {
        if (!isAssigningControllers && !isLoading) {
            // If there is a save file in this savefile
            if (slots[slotIndex].isUsed) {
                isAssigningControllers = true;

                for (int i = 0; i < slots[slotIndex].PlayerCount; i++) {
                    PlayerManager.GetRawPlayerInSlot(i).playing = true;
                }

                // A one-player save skips the join wait by giving slot 0 the last joining
                // controller, so the all-players check in Update can pass right away.
                if (slots[slotIndex].PlayerCount == 1)
                    ControllerManager.AssignLastJoiningControllerToSlot(0);
            }
            // Otherwise, this is a new save file, so just go into new game creation
            else {
                tm.HideLoadPanel();
                tm.ShowClassSelectPanel();
            }
        }
    }

    IEnumerator DelayedLoad(int slotIndex) {
        // About 1.3 s in all: 0.3 s pause, fade out, 0.5 s, load the 1-based slot, 0.5 s, then
        // fade in, so the scene change happens behind the fade.
        yield return new WaitForSeconds(0.3f);

        UIManager.FadeOut();

        yield return new WaitForSeconds(0.5f);

        SaveManager.LoadGameData(slotIndex + 1);

        yield return new WaitForSeconds(0.5f);

        UIManager.FadeIn();
    }

    public virtual void OnCancel() {
        if (!isAssigningControllers) {
            GameManager.LoadLevel("Graveyard", string.Empty);
        }
    }

    public virtual void OnDeleteClick() {
        if (!isAssigningControllers)
            OnDelete();
    }


    // --- Auxillary Functions ---

    void LoadSaveSlots() {
        // Runs 1-based to match the save names while writing into slots[i - 1]; a missing save
        // (null details) shows as an empty slot.
        for (int i = 1; i <= slots.Length; i++) {
            GameSaveData data = SaveManager.GetPCSaveDetails(GameSaveDataName + i);
            if (data != null) {
                slots[i - 1].Init(data);
            } else {
                slots[i - 1].InitEmptySlot();
            }
        }
    }
}
