/*
 * Connects to the GOG Galaxy SDK and unlocks achievements through it. Start initializes the SDK,
 * registers global listeners and signs the user in. Once start succeeds, Update calls ProcessData
 * every frame, which delivers the listener callbacks. A successful sign-in requests the user's
 * stats and achievements, and their arrival sets the static statsReady flag. UnlockAchievement
 * needs that flag before it sets and stores an achievement. OnDestroy disposes the listeners and
 * shuts the SDK down.
 */
using Galaxy.Api;
using System;
using System.Collections.Generic;
using UnityEngine;

// aka GOG Galaxy manager
public class GogGalaxyManager : MonoBehaviour
{
	/// <summary>
	/// These values are passed to GalaxyInstance.Init in Start.
	/// </summary>
	private const string clientID = "YOUR_GALAXY_CLIENT_ID";
    private const string clientSecret = "YOUR_GALAXY_CLIENT_SECRET";

	#region Listeners

    /// <summary>
    /// Its success handler starts the chain by requesting stats, which in turn enables unlocking.
    /// </summary>
    private class AuthListener : GlobalAuthListener
    {
        public override void OnAuthFailure(
                IAuthListener.FailureReason failureReason)
        {
            Debug.LogError("Galaxy AuthListener.OnAuthFailure " + failureReason);
        }

        public override void OnAuthLost()
        {
            Debug.LogError("Galaxy AuthListener.OnAuthLost");
        }

        public override void OnAuthSuccess()
        {
            Debug.Log("Galaxy AuthListener.OnAuthSuccess");
			GalaxyInstance.Stats().RequestUserStatsAndAchievements();
        }
    }

    private class UserStatsAndAchievementsRetrieveListener :
            GlobalUserStatsAndAchievementsRetrieveListener
    {
        public override void OnUserStatsAndAchievementsRetrieveFailure(
            GalaxyID userID,
            IUserStatsAndAchievementsRetrieveListener.FailureReason failureReason)
        {
            Debug.LogError("Galaxy error getting user stats " + failureReason);
        }

        public override void OnUserStatsAndAchievementsRetrieveSuccess(
            GalaxyID userID)
        {
            Debug.Log("Galaxy got user stats");
            // statsReady is static so the static UnlockAchievement can read it; it is set only
            // here and never cleared.
            statsReady = true;
        }
    }
	#endregion

    private static bool statsReady = false;

    /// <summary>
    /// Held so OnDestroy can dispose of every listener created in Start.
    /// </summary>
    private List<IGalaxyListener> listeners = new List<IGalaxyListener>();

    private bool started;

    public static void ResetAllAchievements() {
    }

	#region Achievement Unlock

	/// <summary>
	/// Before stats arrive, the request is logged and dropped, with nothing queued for later; SDK
	/// exceptions are logged and not rethrown.
	/// </summary>
	public static void UnlockAchievement(string achievement) {
        try
        {
            if (!statsReady)
            {
                Debug.LogError("Galaxy: trying to unlock achievement before stats ready: " + achievement);
                return;
            }
            GalaxyInstance.Stats().SetAchievement(achievement);

            GalaxyInstance.Stats().StoreStatsAndAchievements();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
	}
	#endregion
    
	#region Galaxy SDK Init and maintenance

	// Use this for initialization
	void Start()
	{
        try
        {
            Debug.Log("GogGalaxyManager.Start");

            // Initializing Galaxy
            GalaxyInstance.Init(clientID, clientSecret);
            
            // Add global listeners
            listeners.Add(new AuthListener());
            listeners.Add(new UserStatsAndAchievementsRetrieveListener());
            
            // User Signing In
            GalaxyInstance.User().SignIn();
            
            // Set only after Init and SignIn return without throwing, so Update never pumps a
            // failed SDK.
            started = true;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }
    
    void OnDestroy()
    {
        try
        {
            foreach (var listener in listeners)
            {
                listener.Dispose();
            }
            
            listeners.Clear();

            GalaxyInstance.Shutdown();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

	// Update is called once per frame
	void Update()
	{
		if (started)
			GalaxyInstance.ProcessData();
	}
	#endregion
}
