/*
 * Fetches foreground entries from the URL chosen by foregroundsType, downloads each one's image
 * into a sprite, and cycles through them in foregroundImage with their header and description.
 * Each Refresh shows the entry at foregroundIndex and then advances it, wrapping to 0.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

public class ForegroundModule : EntriesModule<Foregrounds.Entry>
{
    public enum ForegroundType
    {
        Launcher,
        LoK
    }

    public ForegroundType foregroundsType;

    public Foregrounds.Entry[] entries;

    public Image foregroundImage;

    public Text headerText;

    public Text descriptionText;

    public int foregroundIndex;

    private string GetURL()
    {
        string url = "";
        switch (foregroundsType)
        {
            case ForegroundType.Launcher:
                url = LauncherManager.instance.configData.LauncherForegroundsURL;
                break;
            case ForegroundType.LoK:
                url = LauncherManager.instance.configData.LoKForegroundURL;
                break;
        }
        return url;
    }

    internal override async Task<Foregrounds.Entry[]> GetData()
    {
        // The textures of the entries loaded before are destroyed, then the list is fetched again.
        for (int i = 0; entries != null && i < entries.Length; i++)
        {
            if (entries[i].sprite != null)
            {
                Destroy(entries[i].sprite.texture);
            }
        }
        entries = await Https.GetForegrounds(GetURL());
        // An entry whose image fails to download is skipped, so its sprite is not set here.
        for (int j = 0; entries != null && j < entries.Length; j++)
        {
            Texture2D texture = await Https.GetImageWebRequest(entries[j].spriteURL);
            if (texture == null)
                continue;
            // The pixels are written back, compressed in high quality and applied with mipmaps
            // before being wrapped in a sprite pivoted at its centre.
            Color[] pixels = texture.GetPixels(0, 0, texture.width, texture.height);
            texture.SetPixels(pixels);
            texture.filterMode = FilterMode.Bilinear;
            texture.Compress(highQuality: true);
            texture.Apply(updateMipmaps: true);
            entries[j].sprite = Sprite.Create(texture, new Rect(Vector2.zero, new Vector2(texture.width, texture.height)), Vector2.one * 0.5f);
        }
        // Restarting at 0 makes the first new entry show first, and the Reset trigger restarts the
        // animator.
        foregroundIndex = 0;
        Refresh();
        GetComponent<Animator>().SetTrigger("Reset");
        return entries;
    }

    internal override void SpawnEntries(Foregrounds.Entry[] foregroundEntries)
    {
        entries = foregroundEntries;
    }

    private void Start()
    {
        Refresh();
    }

    public void Refresh()
    {
        // Nothing is shown until the first entry has a sprite; with 3 entries the index runs 0, 1,
        // 2, 0.
        if (entries != null && entries.Length != 0 && entries[0].sprite != null)
        {
            foregroundImage.sprite = entries[foregroundIndex].sprite;
            headerText.text = entries[foregroundIndex].header;
            descriptionText.text = entries[foregroundIndex].description;
            foregroundIndex++;
            if (foregroundIndex >= entries.Length)
            {
                foregroundIndex = 0;
            }
        }
    }
}
