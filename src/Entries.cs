/*
 * Plain classes that Newtonsoft.Json fills from the server's JSON, matching keys to public field
 * names. Each outer class only groups its entry type, so callers write names such as News.Entry or
 * Ranks.Entry. No field here has an initializer, so a key absent from the JSON leaves null, zero
 * or false.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

// The lists the launcher reads from the server's JSON. Sprites are filled at run time.

public class Ranks
{
    [Serializable]
    public class Entry
    {
        public string Title;
        public int RankIndex;
        public float Cost;
        public string Description;
        public string URLPatreon;
        public string URLSubscribeStar;
        public string IconURL;
        /// <summary>
        /// [JsonIgnore] keeps this Sprite out of deserialization and out of any JSON written from
        /// an entry. The same holds for the Sprite fields of SocialMedia and Foregrounds.
        /// </summary>
        [JsonIgnore]
        public Sprite sprite;
    }
}

public class Policies
{
    [Serializable]
    public class Entry
    {
        public string Version;
        public string URL;
    }
}

public class News
{
    [Serializable]
    public class Entry
    {
        public string Title;
        public string Description;
        public string Date;
        public string URL;
    }
}

public class SocialMedia
{
    [Serializable]
    public class Entry
    {
        public string Name;
        public string URL;
        public string IconURL;
        [JsonIgnore]
        public Sprite sprite;
    }
}

public class Foregrounds
{
    [Serializable]
    public class Entry
    {
        public string header;
        public string description;
        public string spriteURL;
        [JsonIgnore]
        public Sprite sprite;
    }
}

public class Credits
{
    [Serializable]
    public class Entry
    {
        public string Name;
        public string Role;
    }
}

public class BuildVersions
{
    [Serializable]
    public class BuildVersion
    {
        public string Title;
        public string Version;
        public string URL;
        public int MinimumRankRequired;
        public bool IsValid;
        public bool IsDevBuild;
    }
}

public class LauncherVersions
{
    [Serializable]
    public class LauncherVersion
    {
        public string Version;
    }
}

/// <summary>
/// The signed-in account as the login status and token endpoints answer it.
/// </summary>
[Serializable]
public class AuthCredentialsModel
{
    public string AccessToken;
    public string RefreshToken;
    public int Expiration;
    public string Fullname;
    public string ProfilePic;
    public string Title;
    public int TitleIndex;
    public float TotalDonated;
}
