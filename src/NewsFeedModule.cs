/*
 * Fetches news entries from one of two config URLs, chosen by newsType, and spawns a faded-in row
 * for each through the EntriesModule base.
 */
using System.Threading.Tasks;
using DG.Tweening;
using UnityEngine;

public class NewsFeedModule : EntriesModule<News.Entry>
{
    public NewsType newsType;

    private string GetURL()
    {
        string url = "";

        switch (newsType)
        {
            case NewsType.Launcher:
                url = LauncherManager.instance.configData.NewsURL;
                break;
            case NewsType.LoK:
                url = LauncherManager.instance.configData.LoKNewsURL;
                break;
        }
        return url;
    }

    internal override async Task<News.Entry[]> GetData()
    {
        // Awaits the HTTP fetch from the URL that GetURL picked for the current newsType.
        return await Https.GetNews(GetURL());
    }

    internal override void SpawnEntries(News.Entry[] newsEntries)
    {
        ClearEntries();

        for (int i = 0; i < newsEntries.Length; i++)
        {
            GameObject g = Instantiate(entryTemplate.gameObject, entryHolder);
            
            CanvasGroup c = g.GetComponent<CanvasGroup>();
            c.alpha = 0f;
            c.DOFade(1, 0.15f);

            RectTransform r = g.GetComponent<RectTransform>();
            r.sizeDelta = new Vector2(0, 80);
            r.ForceUpdateRectTransforms();

            g.GetComponent<NewsEntry>().Show(newsEntries[i]);

            // Each row moves to the top as it is spawned, so the last array entry ends up first:
            // for [A, B, C] the rows read C, B, A.
            g.transform.SetAsFirstSibling();
        }
    }

    public enum NewsType
    {
        Launcher,
        LoK
    }
}
