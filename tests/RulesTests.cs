/*
 * Tests library pieces directly rather than through the UI: Https.GetData parsing and its cache
 * fallback, FileHelper's data and cache files, and AccountManager.LoadAuthentication. Run starts
 * an async call while EngineLoop.Context is current and then restores the previous context. It
 * then waits through Launcher.Wait until the task completes and returns its result.
 */
using System.Threading;
using UnityEngine;

public class RulesTests
{
    static T Run<T>(Func<Task<T>> start)
    {
        var previous = SynchronizationContext.Current;
        // Only the start call runs under the engine's context, so the awaited work continues on
        // the engine loop the way launcher code does.
        SynchronizationContext.SetSynchronizationContext(EngineLoop.Context);
        var task = start();
        SynchronizationContext.SetSynchronizationContext(previous);
        Assert.True(Launcher.Wait(() => task.IsCompleted));
        // Result rethrows a faulted task's error wrapped in an AggregateException.
        return task.Result;
    }

    /// <summary>
    /// Wraps a task that has no result so it can reuse the generic Run, which returns a dummy 0.
    /// </summary>
    static void Run(Func<Task> start) => Run(async () => { await start(); return 0; });

    [Fact]
    public void GetDataParsesPlainAndDoubleEncodedListsElseFallsBackToTheCache()
    {
        using var l = new Launcher(s =>
        {
            s.Override("/plain", "[\"a\",\"b\"]");
            // This is a JSON string whose content is itself a JSON array, and GetData unwraps it
            // to ["c"].
            s.Override("/double", "\"[\\\"c\\\"]\"");
            s.Override("/bad", "garbage");
        });
        string[] Get(string path, bool cache = true) => Run(() => Https.GetData<string>.Get(l.Server.BaseUrl + path, cache));
        Assert.Equal(new[] { "a", "b" }, Get("/plain"));
        Assert.Equal(new[] { "c" }, Get("/double"));
        // A body that does not parse gives null when no cache exists for that URL.
        Assert.Null(Get("/bad"));
        l.Server.Override("/plain", "garbage");
        // With caching off a bad answer gives null. With caching on, it falls back to the list
        // cached from the first good fetch, and repeated calls give the same list.
        Assert.Null(Get("/plain", false));
        Assert.Equal(new[] { "a", "b" }, Get("/plain"));
        Assert.Equal(new[] { "a", "b" }, Get("/plain"));
    }

    [Fact]
    public void FileHelperRoundTripsAndKeepsCacheFilesApart()
    {
        string dir = Directory.CreateTempSubdirectory("files").FullName;
        // LAUNCHER_DATA points FileHelper at a fresh temporary folder, so the first load finds
        // nothing.
        Environment.SetEnvironmentVariable("LAUNCHER_DATA", dir);
        Assert.Null(FileHelper.LoadDataFile("f"));
        FileHelper.SaveDataFile("data", "f");
        // The cache flag picks a separate file, so "f" saved as data is not found as a cache file,
        // and each keeps its own text.
        Assert.Null(FileHelper.LoadDataFile("f", true));
        FileHelper.SaveDataFile("cached", "f", true);
        Assert.Equal("data", FileHelper.LoadDataFile("f"));
        Assert.Equal("cached", FileHelper.LoadDataFile("f", true));
        // Failures to remove the temporary folder are ignored.
        try { Directory.Delete(dir, true); } catch (IOException) { }
    }

    [Fact]
    public void LoadAuthenticationRefreshesARememberedSignInAndDropsARefusedOne()
    {
        using var l = new Launcher();
        var account = AccountManager.instance;
        // RememberMe makes the sign-in saved, so a later call with no arguments can bring it back.
        account.rememberMe = true;
        Run(() => account.LoadAuthentication(new AuthCredentialsModel { AccessToken = "standin-access-1", RefreshToken = "standin-refresh-1" }, AccountManager.LoginType.SubscribeStar));
        Assert.Equal("Stand-in Player With A Long Name", account.authCredentials?.Fullname);
        account.authCredentials = null;
        account.loggedInUsing = AccountManager.LoginType.None;
        // With no arguments, the saved SubscribeStar sign-in is loaded again with its access
        // token.
        Run(() => account.LoadAuthentication());
        Assert.Equal(AccountManager.LoginType.SubscribeStar, account.loggedInUsing);
        Assert.Equal("standin-access-1", account.authCredentials?.AccessToken);
        // Tokens the server refuses clear both the credentials and the login type.
        Run(() => account.LoadAuthentication(new AuthCredentialsModel { AccessToken = "old", RefreshToken = "old" }, AccountManager.LoginType.Patreon));
        Assert.Null(account.authCredentials);
        Assert.Equal(AccountManager.LoginType.None, account.loggedInUsing);
    }
}
