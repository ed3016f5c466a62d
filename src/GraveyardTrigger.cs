/*
 * Drives one interactive spot in the graveyard menu. Depending on its type, interacting loads a
 * scene, opens a hero constellation's detail view, quits the game or opens options. Start waits
 * for a player to join, then shows or spawns the hero statue and sets its "new" effect from the
 * meta flag and the saved constellation data. Entering and leaving the trigger lights or unlights
 * the statue, constellation and menu text, and exit re-arms interaction only for options and hero
 * spots.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class GraveyardTrigger : InteractableObject {
  /// <summary>
  /// Latch that blocks repeated interactions. It is set on the first interaction and cleared only
  /// in OnTriggerExit2D for the OptionsMenu and HeroRevive types.
  /// </summary>
  bool done;
  AudioBankManager abm;

  public enum GraveyardTriggerType {
    SceneLoad,
    HeroRevive,
    ExitGame,
    OptionsMenu
  }
  public GraveyardTriggerType type;

  public string sceneToLoad;
  public GraveyardManager.GraveyardMenuTarget mainMenuTarget;
  public Animator constellationAnimator;
  public AnimatedButton mainMenuText;
  public bool playerJoined = false;

  MetaFlag constellationToRevive;
  int playerSlotUsingThisTrigger;

  /// <summary>
  /// Runs as a coroutine that checks once per frame until playerJoined is set true elsewhere, so
  /// nothing below runs before a player has joined.
  /// </summary>
  IEnumerator Start () {
    abm = GetComponent<AudioBankManager>();
    while (!playerJoined) {
      yield return null;
    }

    Constellation constellation = GetComponent<Constellation>();
    if (constellation == null) { // Don't do anything more if we're not associated with a constellation
      yield break;
    }

    constellationToRevive = constellation.metaFlag;

    // A meta flag value above zero means the hero is unlocked; zero or below leaves the
    // constellation locked.
    bool isActive = EventFlagManager.GetMetaFlag (constellation.metaFlag.ToString ()) > 0;

    constellationAnimator.SetBool ("Unlocked", isActive);

    // Dynamic constellations get a new statue instance at this trigger's origin, and only on
    // HeroRevive spots. Other constellations use a statue already placed under the trigger.
    if (constellation.hasDynamicData) {
      if (type == GraveyardTriggerType.HeroRevive) {
        GameObject statue = Instantiate(GraveyardManager.Instance.heroStatuePrefab);
        statue.transform.SetParent(transform);
        statue.transform.localPosition = Vector3.zero;
        statue.GetComponent<GraveHeroStatue>().SetConstellation(constellation);
      }
    } else {
      GraveHeroStatue statue = GetComponentInChildren<GraveHeroStatue> ();
      if (statue == null) {
        Debug.LogError ("Could not find GraveHeroStatue for statue " + constellation.metaFlag);
      }
      // The placed statue is shown only when unlocked.
      statue.gameObject.SetActive (isActive);

      if (isActive) {
        // The first time an unlocked statue is seen, a save entry flagged isNew is created in
        // memory. SaveManager.SaveMetaData writes it only after OnInteractSuccessful clears the
        // flag.
        MetaSaveData.ConstellationData data;
        // Initialize 
        if (SaveManager.Instance.msd.constellationData.ContainsKey(constellation.metaFlag)) {
          data = SaveManager.Instance.msd.constellationData[constellation.metaFlag];
        } else {
          data = new MetaSaveData.ConstellationData();
          data.isNew = true; // we just found this statue, so it's new
          SaveManager.Instance.msd.constellationData[constellation.metaFlag] = data;
        }

        // The new-statue effect stays on as long as the saved entry is flagged isNew.
        statue.newStatueFX.SetActive(data.isNew);
      }
    }
  }

  public override void OnInteractSuccessful(GameObject interactor) {
    if (done) { return; }
    done = true;
    switch (type) {
    // The chosen menu target goes into a static on GraveyardManager before the fade, so it is
    // still available after the scene change.
    case GraveyardTriggerType.SceneLoad:
      base.OnInteractSuccessful(interactor);
      GraveyardManager.selectedMenuTarget = mainMenuTarget;
      StartCoroutine(FadeOutAndLoad(sceneToLoad));
      break;
    case GraveyardTriggerType.HeroRevive:
      // Runs the base exit handling for the interactor's collider before the detail view opens.
      base.OnTriggerExit2D(interactor.GetComponent<Collider2D>());
      GraveyardCanvas.Instance.ShowConstellationDetail (GetComponent<Constellation>(), interactor);
      // Only unlocked heroes clear the new flag, and metadata is saved only when the flag actually
      // changes from true to false.
      if (EventFlagManager.GetMetaFlag (constellationToRevive.ToString ()) > 0) {
        GraveHeroStatue statue = GetComponentInChildren<GraveHeroStatue> ();
        if (statue != null) {
          statue.newStatueFX.SetActive (false);
          if (SaveManager.Instance.msd.constellationData [GetComponent<Constellation> ().metaFlag].isNew) {
            SaveManager.Instance.msd.constellationData [GetComponent<Constellation> ().metaFlag].isNew = false;
            SaveManager.SaveMetaData ();
          }
        }
      }
      break;
    case GraveyardTriggerType.ExitGame:
      Application.Quit ();
      break;
    case GraveyardTriggerType.OptionsMenu:
      // Every player's input is locked to menus before the options panel opens. done is reset when
      // the player leaves the trigger.
      PlayerManager.SetGlobalInputAccess (InputAccess.OnlyMenu);
      UIManager.ShowOptionsPanel ();
      break;
    default:
      return;
    }
  }

  /// <summary>
  /// Starts the background switch and fade, then waits 0.6 seconds so they can play. It then resets
  /// game state with Reset_Internal(false) before loading the scene.
  /// </summary>
  IEnumerator FadeOutAndLoad(string sceneToLoad) {
    GraveyardManager.Instance.SwitchBG ("Menus", 1f);
    UIManager.FadeOut ();
    yield return new WaitForSeconds (0.6f);
    GameManager.Instance.Reset_Internal (false);
    UnityEngine.SceneManagement.SceneManager.LoadScene(sceneToLoad);
  }

  void OnTriggerEnter2D (Collider2D character) {
    base.OnTriggerEnter2D (character);

    // Colliders without PlayerControls get only the base handling.
    PlayerControls controls = character.GetComponent<PlayerControls> ();
    if (controls == null) {
      return;
    }
    
    GraveHeroStatue statue = GetComponentInChildren<GraveHeroStatue> ();
    if (statue != null) {
      SetLit (true);
    }

    if (mainMenuText != null) {
      mainMenuText.OnHighlight (1, false);
    }
    if(GetComponent<Animator>()) {
      GetComponent<Animator>().SetTrigger("Lit");
    }
  }

  void OnTriggerExit2D (Collider2D character) {
    base.OnTriggerExit2D (character);

    PlayerControls controls = character.GetComponent<PlayerControls> ();
    if (controls == null) {
      return;
    }

    if (mainMenuText != null) {
      mainMenuText.OnExit (1);
    }

    // Options spots re-arm here without playing any unlit animation. SceneLoad and ExitGame return
    // with done still set, so they cannot fire a second time.
    if (type == GraveyardTriggerType.OptionsMenu) {
      done = false;
      return;
    } else if (type != GraveyardTriggerType.HeroRevive) {
      return;
    }

    GraveHeroStatue statue = GetComponentInChildren<GraveHeroStatue> ();
    if (statue != null) {
      SetLit (false);
    }
    if (GetComponent<Animator>()) {
      GetComponent<Animator>().SetTrigger("Unlit");
    }
    done = false;
  }

  /// <summary>
  /// The opposite trigger is reset first, so a trigger queued by a quick enter then exit cannot
  /// play after the new state. The constellation's Active bool follows lit even with no statue, and
  /// the hover sound plays only when lighting.
  /// </summary>
  public void SetLit (bool lit) {
    GraveHeroStatue statue = GetComponentInChildren<GraveHeroStatue> ();
    if (statue != null) {
      print ("SetLit: " + lit);
      if (lit) {
        statue.anim.ResetTrigger ("Unlit");
        statue.anim.SetTrigger ("Lit");
      } else {
        statue.anim.ResetTrigger ("Lit");
        statue.anim.SetTrigger ("Unlit");
      }
    }
    constellationAnimator.SetBool ("Active", lit);
    if (lit && abm != null) {
      abm.Play ("hover");
    }
    return;
  }

  /// <summary>
  /// Lights the spot and plays the constellation's Spawn animation on top.
  /// </summary>
  public void LightAndShowSpawnAnimation() {
    SetLit (true);
    constellationAnimator.SetTrigger ("Spawn");
  }
}
