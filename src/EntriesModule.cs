/*
 * Base for list panels that load from the network. When the NetworkedModule cooldown allows,
 * ProcessNetwork removes the old rows, shows five placeholder rows and awaits the subclass's
 * GetData. It then fades the rows out and spawns the new ones through SpawnEntries.
 */
using DG.Tweening;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class EntriesModule<T> : NetworkedModule where T : class 
{    
    public GameObject loadingTemplate;
    public EntryModule entryTemplate;
    public Transform entryHolder;

    public async void ForceRefresh()
    {
        // Resetting lastUpdateTime to 0 makes NeedsUpdate true, so the refresh always runs.
        Https.promptNoInternet = 0;
        lastUpdateTime = 0;
        await ProcessNetwork();
    }

    public override async Task ProcessNetwork()
    {
        if (NeedsUpdate())
        {
            // Waits for the launcher config and moves the cooldown ahead before anything is
            // fetched.
            await base.ProcessNetwork();

            ClearEntries(true);
            MakeLoadingEntries(5);

            T[] entries = await GetData();

            if (entries == null)
                return;

            ClearEntries(false, ()=>SpawnEntries(entries));
        }
    }

    public virtual void ClearEntries(bool instant = false, Action onComplete = null)
    {
        if (entryHolder == null)
            return;

        foreach (Transform entry in entryHolder)
        {
            // onComplete is shared by every fade closure: the first fade to finish calls it and
            // nulls it, so the new rows spawn once. With no children, it never runs.
            if (instant)
                Destroy(entry.gameObject);
            else
                entry.GetComponent<CanvasGroup>().DOFade(0, 0.15f).OnComplete(()=> { if (onComplete != null) { onComplete(); onComplete = null; } Destroy(entry.gameObject); });
        }
    }

    private void MakeLoadingEntries(int amount)
    {
        if (loadingTemplate == null)
            return;

        for (int i = 0; i < amount; i++)
        {
            GameObject entryObject = Instantiate(loadingTemplate, entryHolder);
            RectTransform entryRect = entryObject.GetComponent<RectTransform>();
            entryRect.sizeDelta = new Vector2(0, 80);
            entryRect.ForceUpdateRectTransforms();
            CanvasGroup entryGroup = entryObject.GetComponent<CanvasGroup>();
            // Fading placeholders; with 5 rows the alphas are 1, 0.8, 0.6, 0.4 and 0.2.
            entryGroup.alpha = (amount - i) * (1f / amount);
        }
    }

    internal virtual async Task<T[]> GetData()
    {
        return null;
    }

    internal virtual void SpawnEntries(T[] entries)
    {
    }

}
