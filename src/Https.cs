/*
 * Fetches JSON lists, the launcher config, login credentials and images over HTTP, with every
 * request going through the polling loop in GetWebRequest. GetData<T>.Get parses a response as an
 * array and retries after stripping escapes. When both parses fail, it falls back to a per-URL
 * cache file, and the typed getters mostly wrap it. After a failure the connection popup appears
 * at most once per 500 seconds, tracked in the shared promptNoInternet, which
 * ConfirmInternetConnection can clear. Downloads to a file can be cancelled through the shared
 * cancelCurrentRequest, which every request resets to empty when it starts.
 */
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
public class Https
{
    /// <summary>
    /// Time.time before which a failed request returns quietly instead of opening the popup; 0 lets
    /// the next failure prompt.
    /// </summary>
    public static float promptNoInternet = 0;
    /// <summary>
    /// Polled while a request is in flight: a non-empty value contained in that request's file path
    /// aborts it. It is reset at the start of every request, so it has to be set during the wait.
    /// </summary>
    public static string cancelCurrentRequest;
    public static class GetData<T>
    {
        /// <summary>
        /// Returns null when neither the response nor the cache parses; with useCache false no
        /// cache file is read or written.
        /// </summary>
        public static async Task<T[]> Get(string url, bool useCache = true)
        {
            T[] entries = null;

            Debug.Log("[HTTPS] Getting @ " + url);

            var data = await Https.GetStringWebRequest(url);
            if (string.IsNullOrEmpty(data) == false)
            {
                // Surrounding quotes are trimmed first. Then a first character other than '[' is
                // dropped, so text that does not start as an array loses one character before
                // parsing.
                data = data.Trim('\"');
                if (data.Length > 0 && data[0] != '[')
                {
                    data = data.Substring(1, data.Length - 1);
                }
            }

            entries = Https.GetEntries<T>(data);
            if (entries == null)
            {
                // Second attempt: removing backslashes and line breaks turns an escaped array such
                // as [{\"id\":1}] into [{"id":1}].
                data = data.Replace("\\", string.Empty);
                data = data.Replace("\n", string.Empty);
                data = data.Replace("\r", string.Empty);

                entries = Https.GetEntries<T>(data);
                if (entries == null)
                {
                    Debug.LogError("[HTTPS] Error retrieving @ " + url);
                    // With useCache false, loadData stays empty, parsing it gives null, and the
                    // method returns null.
                    var loadData = "";
                    if (useCache == true)
                    {
                        loadData = Https.LoadFromCache(url);
                    }
                    entries = Https.GetEntries<T>(loadData);
                    if (string.IsNullOrEmpty(loadData) == true || entries == null)
                    {
                        Debug.Log("[HTTPS] Not Found Cached @ " + url);
                        return null;
                    }
                    else
                    {
                        Debug.Log("[HTTPS] Found Cached @ " + url);
                        return entries;
                    }
                }
            }
            
            // The data saved here is the raw response that parsed; a cache fallback returns above
            // and keeps the cached text.
            if (useCache == true)
            {
                // The file name comes from GetURLDirectories, so each URL name gets its own cache
                // file.
                Https.SaveToCache(url, data);
            }

            Debug.Log("[HTTPS] Found and Cached, " + entries.Length);

            return entries;
        }
    }

    /// <summary>
    /// Polls the server for a pending login by session token. The plain-text answers "Expired" and
    /// "Not found" are sentinels, not JSON. The first cancels the login and opens a popup, and the
    /// second returns null without logging.
    /// </summary>
    public static async Task<AuthCredentialsModel> CheckLoginStatus(AccountManager.LoginType loginType, string sessionToken)
    {
        var data = await Https.GetStringWebRequest(LauncherManager.instance.configData.apiCheckLoggedInPatreonURL + "?sessionToken=" + sessionToken);
        
        // Backslashes are stripped before the quotes are trimmed, so an object sent as a quoted,
        // escaped string becomes plain JSON object text.
        data = data.Replace("\\", string.Empty);
        data = data.Trim('\"');

        if (string.IsNullOrEmpty(data) == true)
        {
            Debug.LogError("[Account Manager] Receiving an empty response checking login status...");
            return null;
        }

        if (data == "Expired")
        {
            AccountManager.instance.CancelLoggingIn(true);

            PopupModule.instance.Open(true, "Expired!", "Oh no! Your request expired, you have 15 minutes to approve access to your Patreon account, try again!", "Okay", "", (x) => {

            });

            return null;
        }

        if (data == "Not found")
        {
            return null;
        }

        AuthCredentialsModel credentials = null;
        // A parse error is swallowed here and treated the same as a null result.
        try
        {
            credentials = JsonConvert.DeserializeObject<AuthCredentialsModel>(data);
        } catch (System.Exception) { }
        if (credentials == null)
        {
            Debug.LogError("[Account Manager] Could not deserialize the credentials");
            return null;
        }

        Debug.Log("[Account Manager] Successfully logged in");

        return credentials;
    }

    /// <summary>
    /// Builds the refresh URL per login type, and Manual sends only the access token. A type
    /// outside the three cases leaves apiURL empty. Deserialization is not wrapped in try, so
    /// malformed JSON throws to the caller.
    /// </summary>
    public static async Task<AuthCredentialsModel> RefreshAccessToken(AccountManager.LoginType loginType, string accessToken, string refreshToken, int expiration)
    {
        var apiURL = "";
        switch (loginType)
        {
            case AccountManager.LoginType.Patreon:
                apiURL = LauncherManager.instance.configData.apiRefreshTokenURL + "?accessToken=" + accessToken + "&refreshToken=" + refreshToken + "&expiration=" + expiration;
                break;
            case AccountManager.LoginType.SubscribeStar:
                apiURL = LauncherManager.instance.configData.apiSubscribeStarRefreshTokenURL + "?accessToken=" + accessToken + "&refreshToken=" + refreshToken + "&expiration=" + expiration;
                break;
            case AccountManager.LoginType.Manual:
                apiURL = LauncherManager.instance.configData.apiManualRefreshTokenURL + "?accessToken=" + accessToken;
                break;
        }

        var data = await Https.GetStringWebRequest(apiURL);

        data = data.Replace("\\", string.Empty);
        data = data.Trim('\"');

        if (string.IsNullOrEmpty(data) == true)
        {
            Debug.Log("[Account Manager] Receiving an empty response refreshing the token...");
            return null;
        }

        AuthCredentialsModel credentials = JsonConvert.DeserializeObject<AuthCredentialsModel>(data);
        if (credentials == null)
        {
            Debug.Log("[Account Manager] Could not deserialize the credentials");
            return null;
        }

        Debug.Log("[Account Manager] Successfully refresh the token");
  
        return credentials;
    }

    public static async Task<LauncherVersions.LauncherVersion[]> GetLauncherVersions(string url)
    {
        // Passes useCache false, so a failed fetch of the version list yields null rather than
        // cached data.
        return await GetData<LauncherVersions.LauncherVersion>.Get(url, false);
    }

    /// <summary>
    /// On download failure, or when the answer does not parse, the last saved Config.cache is used;
    /// a successful download overwrites it.
    /// </summary>
    public static async Task<Config.Data> GetConfig(string url)
    {
        Debug.Log("[HTTPS] Getting @ " + url);

        string data = "";
        Config.Data entries = new Config.Data();

        try {
            data = await Https.GetStringWebRequest(url);
            entries = JsonConvert.DeserializeObject<Config.Data>(data);
        }
        catch(System.Exception)
        {
            // Text that does not parse is dropped, so the cached config is used and kept.
            Debug.LogError("[HTTPS] Error retrieving @ " + url);
            data = "";
        }

        // An empty string here means the request failed or the text did not parse. The cached text
        // is then parsed instead, and a JSON error in that text throws to the caller.
        if (string.IsNullOrEmpty(data) == true)
        {
            data = FileHelper.LoadDataFile("Config.cache", true);
            entries = JsonConvert.DeserializeObject<Config.Data>(data);
        }
        else
        {
            FileHelper.SaveDataFile(data, "Config.cache", true);
        }

        return entries;
    }

    public static async Task<Ranks.Entry[]> GetRanks(string url)
    {
        Debug.Log("[HTTPS] Getting @ " + url);
        return await GetData<Ranks.Entry>.Get(url, true);
    }

    public static async Task<Policies.Entry[]> GetPolicies(string url)
    {
        Debug.Log("[HTTPS] Getting @ " + url);
        return await GetData<Policies.Entry>.Get(url, true);
    }

    public static async Task<News.Entry[]> GetNews(string url)
    {
        return await GetData<News.Entry>.Get(url, true);
    }

    public static async Task<SocialMedia.Entry[]> GetSocialMedia(string url)
    {
        // Icons are downloaded one after another. An entry whose icon fails gets no sprite, and
        // the loop continues with the rest.
        var entries = await GetData<SocialMedia.Entry>.Get(url, true);

        for(int i=0; entries != null && i<entries.Length; i++)
        {
            var texture = await GetImageWebRequest(entries[i].IconURL);
            if (texture == null)
                continue;
            // Writes the pixels back onto themselves and calls Apply(true), which uploads them and
            // rebuilds mipmaps. The sprite covers the whole texture with its pivot at the centre.
            texture.SetPixels(texture.GetPixels(0, 0, texture.width, texture.height));
            texture.Apply(true);

            entries[i].sprite = Sprite.Create(texture, new Rect(Vector2.zero, new Vector2(texture.width, texture.height)), Vector2.one * 0.5f);
        }

        return entries;
    }

    public static async Task<Foregrounds.Entry[]> GetForegrounds(string url)
    {
        return await GetData<Foregrounds.Entry>.Get(url, true);
    }

    public static async Task<Credits.Entry[]> GetCredits(string url)
    {
        return await GetData<Credits.Entry>.Get(url, true);
    }
        
    public static async Task<BuildVersions.BuildVersion[]> GetBuildVersions(string url)
    {
        return await GetData<BuildVersions.BuildVersion>.Get(url, true);
    }

    /// <summary>
    /// Any deserialization exception becomes null, which is how Get detects a failed parse.
    /// </summary>
    private static T[] GetEntries<T>(string data)
    {
        T[] entries = null;
        try {
            entries = JsonConvert.DeserializeObject<T[]>(data);
        } catch (System.Exception) { }

        return entries;
    }

    /// <summary>
    /// The texture is read off the handler before the handler is disposed; returns null when the
    /// request failed.
    /// </summary>
    public static async Task<Texture2D> GetImageWebRequest(string url)
    {
        var data = await GetWebRequest(url, true);
        if(data != null)
        {
            Texture2D texture = ((DownloadHandlerTexture)data).texture;
            data.Dispose();
            return texture;
        }
        return null;
    }

    /// <summary>
    /// Returns an empty string, never null, on failure, so callers test with IsNullOrEmpty or
    /// compare the text.
    /// </summary>
    public static async Task<string> GetStringWebRequest(string url, bool showErrorPopup = true)
    {
        var data = await GetWebRequest(url, false, "", null, showErrorPopup);
        if (data != null)
        {
            string text = data.text;
            data.Dispose();
            return text;
        }
        return "";
    }

    /// <summary>
    /// Sends a GET and polls it until done, reporting download progress and checking for
    /// cancellation on each pass. On success it returns the handler, which the caller reads and
    /// disposes. On abort or failure it returns null, and it also returns null at once when
    /// LauncherManager.instance is missing.
    /// </summary>
    public static async Task<DownloadHandler> GetWebRequest(string url, bool image = false, string fileUrl = "", System.Action<float> ProgressUpdate = null, bool errorPopup = true)
    {
        if (LauncherManager.instance == null)
        {
            return null;
        }

        cancelCurrentRequest = "";
        Debug.Log("[HTTPS] Performing STRING | GET Web Request to: " + RedactUrl(url));

        var webRequest = UnityWebRequest.Get(url);
        if(fileUrl != "")
        {
            // A non-empty fileUrl streams the body to that path, so the error log below reads
            // handler text only when fileUrl is empty.
            webRequest.downloadHandler = new DownloadHandlerFile(fileUrl);
        }

        if (image == true)
        {
            webRequest.Dispose();
            // The request is replaced by a texture request, whose handler is the
            // DownloadHandlerTexture that GetImageWebRequest casts to.
            webRequest = UnityWebRequestTexture.GetTexture(url);
        }

        var www = webRequest.SendWebRequest();
        while (www.isDone == false)
        {
            // The non-empty test matters because every string contains the empty string; without
            // it every file download would abort at once. A request with an empty fileUrl never
            // matches a non-empty value, so only file downloads can be cancelled.
            if (fileUrl.Contains(cancelCurrentRequest) == true && cancelCurrentRequest != "")
            {
                webRequest.Abort();
                webRequest.Dispose();
                return null;
            }

            if(ProgressUpdate != null)
            {
                ProgressUpdate(www.webRequest.downloadProgress);
            }

            // Yields between polls so the main thread keeps running while the request is in
            // flight.
            await Task.Delay(1);
        }

        if (webRequest.isNetworkError == true || webRequest.isHttpError == true || webRequest.downloadHandler == null)
        {
            if(fileUrl == "" && webRequest.downloadHandler != null)
            {
                Debug.LogError("[HTTPS] Network Connection Lost " + webRequest.error + " Data: " + webRequest.downloadHandler.text);
            }
            else
            {
                Debug.LogError("[HTTPS] Network Connection Lost " + webRequest.error);
            }

            // Within 500 seconds of the last prompt, failures return null silently. Example: a
            // failure at Time.time 10 sets 510, so a failure at 200 shows nothing and one at 520
            // prompts again.
            if (Time.time < promptNoInternet)
            {
                webRequest.Dispose();
                return null;
            }

            promptNoInternet = Time.time + 500;
            if(errorPopup == true)
            {
                // Choosing the first button reruns the check through ConfirmInternetConnection.
                PopupModule.instance.Open(false, "Connection Lost!", "We're having trouble connecting to our servers...", "Try Again", "No Thanks", 
                    delegate (bool x)
                    {
                        if (x == true)
                        {
                            ConfirmInternetConnection();
                        }
                    });
            }

            webRequest.Dispose();
            return null;
        }
        else
        {
            try
            {
                
                if (fileUrl != "")
                {
                    Debug.Log("[HTTPS] Performed GET FILE Web Request to: " + RedactUrl(url));
                }
                else
                {
                    Debug.Log("[HTTPS] Performed GET Web Request to: " + RedactUrl(url));
                }
            } catch (System.Exception e) {
                Debug.LogError(e);
            }
        }

        // The request is released here; the handler stays for the caller, who disposes it.
        DownloadHandler downloadHandler = webRequest.downloadHandler;
        // Without this flag, disposing the request would also dispose the handler being returned.
        webRequest.disposeDownloadHandlerOnDispose = false;
        webRequest.Dispose();
        return downloadHandler; //We return the downloaded raw data, this has to be converted into a texture or whatever data type needed
    }

    /// <summary>
    /// Being async void, it cannot be awaited. When the device reports carrier or local network
    /// reachability, the quiet window is cleared first, so a failing probe can prompt again. The
    /// popup is closed a second time only when the probe to a fixed external address succeeds.
    /// </summary>
    public static async void ConfirmInternetConnection()
    {
        PopupModule.instance.Close();
        if(Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork || Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
        {
            promptNoInternet = 0;
        }
        var data = await GetWebRequest("https://google.com/");
        if(data == null)
        {
            return;
        }
        PopupModule.instance.Close();
    }

    /// <summary>
    /// Reads through FileHelper with the same name SaveToCache writes, so both must keep deriving
    /// it from GetURLDirectories.
    /// </summary>
    public static string LoadFromCache(string url)
    {
        string cache = GetURLDirectories(url);

        return FileHelper.LoadDataFile(cache, true);
    }

    public static void SaveToCache(string url, string data)
    {
        string cache = GetURLDirectories(url);

        FileHelper.SaveDataFile(data, cache, true);
    }

    static string GetURLDirectories(string url)
    {
        return url.Replace("https://", "").Replace("http://", "").Replace("/", "") + ".cache";
    }

    static string RedactUrl(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return url;
        }
        int query = url.IndexOf('?');
        return query < 0 ? url : url.Substring(0, query);
    }
}
