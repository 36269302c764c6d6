using System;
using UnityEngine;

public class CheckForUpdatesModule : MonoBehaviour
{
    public LauncherVersions.LauncherVersion[] versions;
    public void CheckForUpdate()
    {
        Check();
    }

    public async void Check()
    {
        versions = await Https.GetLauncherVersions(LauncherManager.instance.configData.LauncherVersionsURL);

        // The list could not be fetched: there is nothing to compare with.
        if (versions == null)
            return;

        int updateIndex = -1;

        // Compares numeric versions, so "1.10" is newer than "1.9"; the last newer entry in the
        // list wins.
        for (int i = 0; i < versions.Length; i++)
        {
            if (new Version(Application.version).CompareTo(new Version(versions[i].Version)) < 0)
            {
                updateIndex = i;
            }
        }

        if (updateIndex >= 0)
        {
            string outdatedMessageTitle = "Outdated! Up to date version - " + versions[updateIndex].Version;
            string outdatedMessageDescription = "It seems like you're behind. Update the launcher by restarting it!";
            PopupModule.instance.Open(true, outdatedMessageTitle, outdatedMessageDescription, "Continue", "", (x) => { });
        }
        else
        {
            PopupModule.instance.Open(true, "You're up to date!", "No worries, you're up to date! Keep rocking on.", "Continue", "", (x) => { });
        }
    }
}
