/*
 * Shows the supporter-tier panel. SpawnEntries builds one RankEntry per rank from
 * LauncherManager.ranksData, and Display switches the panel to a rank found by its RankIndex,
 * recording that rank's list position in activeRankIndex. Open picks the signed-in user's tier or
 * the first listed rank, and the two Confirm methods open the Patreon or SubscribeStar link of the
 * active rank. The header, description and confirm label all depend on AccountManager's login type
 * and subscription state.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

public class PatronAdModule : EntriesModule<Ranks.Entry>
{
    public static PatronAdModule instance;

    /// <summary>
    /// Positions in this list, not RankIndex values, are what activeRankIndex refers to.
    /// </summary>
    public List<RankEntry> rankEntries = new List<RankEntry>();
    public Text headerText;
    public CanvasGroup headerCanvasGroup;
    public Text descriptionText;
    public Text confirmButtonText;
    public Image specialRankIcon;
    public Text specialRankName;
    public Text specialRankDesc;
    public GameObject redeemCredentialsButton;
    public Action<int> Callback;
    public Animator animator;
    public RankEntry specialRankEntry;
    public Button patreonButton;
    public Button subscribeStarButton;
    /// <summary>
    /// -1 until Display finds a rank; the Confirm methods treat any out-of-range value as the last
    /// entry.
    /// </summary>
    public int activeRankIndex = -1;

    void Awake()
    {
        instance = this;
    }

    public void Open()
    {
        animator.SetBool("Show", true);

        if (AccountManager.instance.loggedInUsing != AccountManager.LoginType.None && AccountManager.instance.IsSubscribed)
        {
            Display(AccountManager.instance.authCredentials.TitleIndex);
        }
        else
        {
            // Requires at least one spawned entry; rankEntries[0] is the first rank that
            // SpawnEntries kept.
            Display(rankEntries[0].rank.RankIndex);
        }

        AnalyticsEvent.ScreenVisit(ScreenName.FeaturePromo);
    }

    public void Close()
    {
        animator.SetBool("Show", false);
    }

    public void ConfirmPatreon()
    {
        if (rankEntries.Count == 0) return;

        if (activeRankIndex >= rankEntries.Count || activeRankIndex < 0)
        {
            // For example, with 4 entries and activeRankIndex -1, the last entry, index 3, is used
            // and stored.
            activeRankIndex = rankEntries.Count - 1;
        }

        AnalyticsEvent.ScreenVisit("Visiting Patreon Ad for: " + rankEntries[activeRankIndex].rank.Title);
        Application.OpenURL(rankEntries[activeRankIndex].rank.URLPatreon);
    }

    public void ConfirmSubscribeStar()
    {
        if (rankEntries.Count == 0) return;

        if (activeRankIndex >= rankEntries.Count || activeRankIndex < 0)
        {
            activeRankIndex = rankEntries.Count - 1;
        }

        AnalyticsEvent.ScreenVisit("Visiting SubscribeStar Ad for: " + rankEntries[activeRankIndex].rank.Title);
        Application.OpenURL(rankEntries[activeRankIndex].rank.URLSubscribeStar);
    }

    public void Display(int rankIndex)
    {
        // The code-redeem button is offered only to users who are not subscribed.
        if (AccountManager.instance.IsSubscribed)
        {
            redeemCredentialsButton.gameObject.SetActive(false);
        }
        else
        {
            redeemCredentialsButton.gameObject.SetActive(true);
        }
        
        // Maps a RankIndex value to its position in rankEntries, or -1 when no entry has it.
        int newRankIndex = rankEntries.FindIndex(x => x.rank.RankIndex == rankIndex);

        //do the previous and new rank index match?
        if (activeRankIndex != newRankIndex && newRankIndex < rankEntries.Count)
        {
            //if the rank doesnt exist then return
            if (newRankIndex < 0)
            {
                // Unknown rank: the panel keeps its previous selection and text.
                return;
            }

            activeRankIndex = newRankIndex;
            // Resets the description container's position before the new text is shown.
            descriptionText.transform.parent.localPosition = new Vector3(0, 0, 0);

            //update hovering state
            for (int i = 0; i < rankEntries.Count; i++)
            {
                if (i == activeRankIndex)
                {
                    rankEntries[i].hovering = true;
                }
                else
                {
                    rankEntries[i].hovering = false;
                }
            }

            // The text swaps happen in OnComplete after a 0.08 s fade-out. These callbacks read
            // activeRankIndex when they run, so a second selection within that time shows the
            // newer rank.
            headerCanvasGroup.DOFade(0, 0.08f).OnComplete(delegate
            {
                // For example, a rank titled Silver costing 5 shows "Silver" above a larger "$5"
                // and a smaller " per month".
                headerText.text = rankEntries[activeRankIndex].rank.Title + "\n<size=60>$" + rankEntries[activeRankIndex].rank.Cost + "</size><size=50> per month</size>";
                headerCanvasGroup.DOFade(1, 0.08f);
            });
            
            descriptionText.DOFade(0, 0.08f).OnComplete(delegate
            {
                descriptionText.text = rankEntries[activeRankIndex].rank.Description;
                descriptionText.DOFade(1, 0.08f);
                // Rebuilt right after the text changes so the text and its parent resize to the
                // new description in the same frame.
                LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)descriptionText.transform);
                LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)descriptionText.transform.parent);
            });
            
            //set the confirm button text
            if (!AccountManager.instance.IsSubscribed)
            {
                confirmButtonText.text = "";
            }
            //if logged in
            else if (AccountManager.instance.loggedInUsing != AccountManager.LoginType.None)
            {
                // Compares tiers by number: with a TitleIndex of 2, an active RankIndex of 3 gives
                // "Upgrade", 1 gives "Downgrade" and 2 gives "Current".
                if (rankEntries[activeRankIndex].rank.RankIndex > AccountManager.instance.authCredentials.TitleIndex)
                {
                    confirmButtonText.text = "Upgrade";
                }
                else if (rankEntries[activeRankIndex].rank.RankIndex < AccountManager.instance.authCredentials.TitleIndex)
                {
                    confirmButtonText.text = "Downgrade";
                }
                else if (rankEntries[activeRankIndex].rank.RankIndex == AccountManager.instance.authCredentials.TitleIndex)
                {
                    confirmButtonText.text = "Current";
                }
            }
            else
            {
                // Subscribed but with loggedInUsing at None (no login type) closes the panel instead
                // of labelling the button.
                Close();
            }
            
            // Both store buttons are enabled after every successful change of rank.
            patreonButton.interactable = true;
            subscribeStarButton.interactable = true;
        }
    }

    public void EnterCode()
    {
        RedeemCredentialsModule.instance.Open();
    }

    internal override async Task<Ranks.Entry[]> GetData()
    {
        // Returns the ranks LauncherManager already holds, without a network request.
        return LauncherManager.instance.ranksData;
    }

    internal override void SpawnEntries(Ranks.Entry[] ranks)
    {
        rankEntries.Clear();

        for (int i = 0; i < ranks.Length; i++)
        {
            // skip entries with an empty patreon link or a cost of 1
            if (ranks[i].URLPatreon == "" || ranks[i].Cost == 1f)
                continue;

            // spawn a new icon
            GameObject rankObject = Instantiate(entryTemplate.gameObject, entryHolder);

            // find necessary components
            CanvasGroup c = rankObject.GetComponent<CanvasGroup>();
            c.alpha = 0f;
            c.DOFade(1, 0.15f);

            RectTransform r = rankObject.GetComponent<RectTransform>();
            // Each row gets a height of 25 and keeps ranksData order, unlike the news and social
            // rows.
            r.sizeDelta = new Vector2(0, 25f);
            r.ForceUpdateRectTransforms();

            // customize rank entry
            RankEntry rankEntry = rankObject.GetComponent<RankEntry>();
            rankEntry.rank = ranks[i];
            // Gives the row a reference back to this module.
            rankEntry.adModule = this;

            rankEntries.Add(rankEntry);
        }
    }
}
