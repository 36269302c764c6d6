using UnityEngine;

public class StartTests
{
    [Fact]
    public void StartUpFetchesConfigPoliciesRanksAndShowsTheMainView()
    {
        using var launcher = new Launcher();
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Cache", "Config.cache")));
        Assert.Equal(launcher.Server.BaseUrl + "/builds", LauncherManager.instance.configData.LoKBuildsURL);
        Assert.Equal(5, LauncherManager.instance.ranksData.Length);
        Assert.NotNull(LauncherManager.instance.ranksData[2].sprite);
        Assert.True(Launcher.Wait(() => LauncherModule.instance.mainCanvasGroup.alpha == 1));
        Assert.Equal(0, LauncherModule.instance.splashCanvasGroup.alpha);
        Assert.Contains("TermsAccept", launcher.Screen);
    }
}
