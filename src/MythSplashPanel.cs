/*
 * Runs a result splash in three stages. ShowWindow picks a result sprite and a random player's
 * portrait, and Update counts 3 seconds before revealing a button. UpdateInput turns a confirm
 * while the button is showing into the final splash. After that, a confirm past 3 seconds, or 20
 * seconds passing, calls GameManager.Instance.Reset(true). The showingPanel, showingButton and
 * showingFinal flags record which stage is active and are shared between these methods.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MythSplashPanel : BasePanel
{
    public Image resultImage;
    public Image playerPortraitImage;

    public List<Sprite> resultSprites;

    public GameObject button;

    bool showingPanel = false;
    float shownTimer = 0f;

    bool showingButton = false;

    /// <summary>
    /// Time since the final splash appeared; Update advances it and UpdateInput reads it.
    /// </summary>
    bool showingFinal = false;
    float finalTimer = 0f;

    public override void UpdateInput(int playerNumber, Rewired.Player player)
    {
        MenuInput m_input = GameManager.GetSystemMenuInput();
        if (showingButton && m_input.Confirm)
        {
            ShowFinalSplash();
        }

        // The same confirm that opened the final splash reaches this block in the same call, but
        // finalTimer is still 0, so it cannot reset straight away.
        if (showingFinal)
        {
            // The 20 second timeout is checked here rather than in Update, so it only fires while
            // UpdateInput is being called.
            if (finalTimer > 20f)
            {
                GameManager.Instance.Reset(true);
            }
            if (m_input.Confirm)
            {
                if (finalTimer > 3f)
                {
                    GameManager.Instance.Reset(true);
                }
            }
        }
    }

    void ShowFinalSplash()
    {
        showingPanel = false;
        // Index 8 holds the final splash image, so resultSprites needs at least nine entries.
        resultImage.sprite = resultSprites[8];
        resultImage.SetNativeSize();
        playerPortraitImage.gameObject.SetActive(false);
        button.SetActive(false);
        showingButton = false;
        showingFinal = true;
    }

    public void Awake()
    {
        button.SetActive(false);
    }

    public void Update()
    {
        if (showingPanel)
        {
            shownTimer += Time.deltaTime;
            if (shownTimer >= 3f)
            {
                showingPanel = false;
                button.SetActive(true);
                showingButton = true;
            }
        }

        if (showingFinal)
        {
            finalTimer += Time.deltaTime;
        }
    }

    public void ShowWindow()
    {
        // Traits are checked in the order Vengeful, Proud, Patient, Selfish, Compassionate,
        // Cunning, Wise. The first trait any player has decides the sprite, and every player with
        // that trait becomes eligible; if none match, all players are eligible with sprite 5.
        // Example: A is Proud and B is Proud and Vengeful, so only B is eligible, with sprite 0.
        List<PlayerData> eligibleResults = new List<PlayerData>();

        button.SetActive(false);

        // Vengeful
        foreach (PlayerData p in PlayerManager.Players)
        {
            if (p.traits.Find(x => x.id == "Vengeful") != null)
            {
                eligibleResults.Add(p);
                resultImage.sprite = resultSprites[0];
            }
        }

        // Proud
        if (eligibleResults.Count < 1)
        {
            foreach (PlayerData p in PlayerManager.Players)
            {
                if (p.traits.Find(x => x.id == "Proud") != null)
                {
                    eligibleResults.Add(p);
                    resultImage.sprite = resultSprites[1];
                }
            }
        }

        // Patient
        if (eligibleResults.Count < 1)
        {
            foreach (PlayerData p in PlayerManager.Players)
            {
                if (p.traits.Find(x => x.id == "Patient") != null)
                {
                    eligibleResults.Add(p);
                    resultImage.sprite = resultSprites[2];
                }
            }
        }

        // Selfish
        if (eligibleResults.Count < 1)
        {
            foreach (PlayerData p in PlayerManager.Players)
            {
                if (p.traits.Find(x => x.id == "Selfish") != null)
                {
                    eligibleResults.Add(p);
                    resultImage.sprite = resultSprites[3];
                }
            }
        }

        // Compassionate
        if (eligibleResults.Count < 1)
        {
            foreach (PlayerData p in PlayerManager.Players)
            {
                if (p.traits.Find(x => x.id == "Compassionate") != null)
                {
                    eligibleResults.Add(p);
                    resultImage.sprite = resultSprites[4];
                }
            }
        }

        // Cunning
        if (eligibleResults.Count < 1)
        {
            foreach (PlayerData p in PlayerManager.Players)
            {
                if (p.traits.Find(x => x.id == "Cunning") != null)
                {
                    eligibleResults.Add(p);
                    // Cunning and Wise use sprites 6 and 7, skipping index 5, which the fallback
                    // case uses.
                    resultImage.sprite = resultSprites[6];
                }
            }
        }

        // Wise
        if (eligibleResults.Count < 1)
        {
            foreach (PlayerData p in PlayerManager.Players)
            {
                if (p.traits.Find(x => x.id == "Wise") != null)
                {
                    eligibleResults.Add(p);
                    resultImage.sprite = resultSprites[7];
                }
            }
        }

        // Normal
        if (eligibleResults.Count < 1)
        {
            foreach (PlayerData p in PlayerManager.Players)
            {
                eligibleResults.Add(p);
                resultImage.sprite = resultSprites[5];
            }
        }

        // Random.Range with integer bounds excludes the upper bound, so any eligible player can be
        // picked.
        var winner = eligibleResults[Random.Range(0, eligibleResults.Count)];
        playerPortraitImage.gameObject.SetActive(true);
        playerPortraitImage.sprite = winner.portrait;

        resultImage.SetNativeSize();
        playerPortraitImage.SetNativeSize();

        // Resets all stage state so the panel can run again after an earlier showing.
        showingPanel = true;
        shownTimer = 0f;
        showingFinal = false;
        finalTimer = 0f;

    }
}
