/*
 * Loads social media links from the config's SocialMediaURL once, keeps them in entries, and
 * spawns a row showing each entry's icon.
 */
using System.Threading.Tasks;
using DG.Tweening;
using UnityEngine;

public class SocialMediaModule : EntriesModule<SocialMedia.Entry>
{
    public SocialMedia.Entry[] entries;

    private string GetURL()
    {
        return LauncherManager.instance.configData.SocialMediaURL;
    }

    internal override async Task<SocialMedia.Entry[]> GetData()
    {
        // A non-empty cached array is reused; a null or empty result is fetched again on the next
        // call.
        if (entries != null && entries.Length != 0)
        {
            return entries;
        }

        entries = await Https.GetSocialMedia(GetURL());
        return entries;
    }

    internal override void SpawnEntries(SocialMedia.Entry[] entries)
    {
        ClearEntries();

        // Here entries is the parameter, which hides the cached field of the same name.
        for (int i = 0; i < entries.Length; i++)
        {
            GameObject g = Instantiate(entryTemplate.gameObject, entryHolder);

            CanvasGroup c = g.GetComponent<CanvasGroup>();
            c.alpha = 0f;
            c.DOFade(1, 0.15f);

            RectTransform r = g.GetComponent<RectTransform>();
            r.sizeDelta = new Vector2(0, 50f);
            r.ForceUpdateRectTransforms();

            SocialMediaEntry s = g.GetComponent<SocialMediaEntry>();
            s.entry = entries[i];

            s.icon.sprite = entries[i].sprite;

            // Rows end up in reverse array order, as in the news feed.
            g.transform.SetAsFirstSibling();
        }
    }
}
