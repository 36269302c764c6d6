/*
 * Holds every URL the launcher reads in a single Data object. LauncherScene builds a Config at run
 * time and fills its data by deserializing defaultConfig.json. Every field starts as an empty
 * string, so a key missing from that JSON leaves an empty string, not null.
 */
using System;
using UnityEngine;

/// <summary>
/// The launcher's settings asset; <see cref="data"/> holds every URL the launcher reads, as served
/// at configURL.
/// </summary>
[CreateAssetMenu]
public class Config : ScriptableObject
{
    public Data data;

    /// <summary>
    /// [Serializable] lets Unity's serializer store Data inside the Config asset.
    /// </summary>
    [Serializable]
    public class Data
    {
        public string NewsURL = "";
        public string LoKNewsURL = "";
        public string LauncherForegroundsURL = "";
        public string LoKForegroundURL = "";
        public string SocialMediaURL = "";
        public string LoKCreditsURL = "";
        public string LoKPatronsURL = "";
        public string LoKBuildsURL = "";
        public string LoKWikiURL = "";
        public string LauncherVersionsURL = "";
        public string PoliciesURL = "";
        public string RanksURL = "";
        public string patreonURL = "";
        public string subscribestarURL = "";
        public string apiCheckLoggedInPatreonURL = "";
        public string apiRefreshTokenURL = "";
        public string apiSubscribeStarRefreshTokenURL = "";
        public string apiManualRefreshTokenURL = "";
        public string apiDownloadGameURL = "";
    }
}
