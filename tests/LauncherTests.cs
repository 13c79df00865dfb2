using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

public class LauncherTests
{
    const string Service = "http://127.0.0.1:5301/";
    const string NewerService = "http://127.0.0.1:5302/";
    const string OldLauncherService = "http://127.0.0.1:5303/";
    /// <summary>
    /// Nothing is expected to listen on port 1, so the request fails with a refused connection,
    /// which the error text check relies on.
    /// </summary>
    const string Unreachable = "http://127.0.0.1:1/";
    static readonly UnixFileMode Rwxrwxrwx = (UnixFileMode)511;

    readonly string data = Directory.CreateTempSubdirectory().FullName;
    readonly StringWriter output = new StringWriter();
    LauncherManagerBehaviour launcher;

    static LauncherTests()
    {
        LauncherService.Start(new[] { "5301", "3.9.0.0" });
        LauncherService.Start(new[] { "5302", "3.10.0.0" });
        // This service answers any launcherVersion below 8 with the update URL, which puts the
        // launcher into the blocker case.
        LauncherService.Start(new[] { "5303", "3.9.0.0", "8", "http://127.0.0.1:5303/update" });
    }

    public LauncherTests()
    {
        // Engine.Run loads PlayerPrefs from this folder, so each test starts with no saved prefs
        // and keeps its downloads apart from the others.
        Application.persistentDataPath = data;
        Console.SetOut(output);
        CultureInfo.CurrentUICulture = new CultureInfo("en-US");
    }

    string Installed(string name)
    {
        // The Mac zip's script touches started three folders above its own folder,
        // MelvotraMac.app/Contents/MacOS, which lands in this MelvotraDownload folder.
        return Path.Combine(data, "MelvotraDownload", name);
    }

    bool Launch(string service, float timeLimit = 20)
    {
        LauncherManagerBehaviour.DesktopWebServiceUrl = service;
        launcher = LauncherScene.Build();
        return Engine.Run(timeLimit);
    }

    void AssertAppOpened()
    {
        // The file appears only once the opened script has run, which can be after Run returns, so
        // this waits up to 50 times 100 ms; deleting it lets a later launch in the same test be
        // checked.
        for (int i = 0; i < 50 && !File.Exists(Installed("started")); i++)
        {
            Thread.Sleep(100);
        }
        Assert.True(File.Exists(Installed("started")));
        File.Delete(Installed("started"));
    }

    [Fact]
    public void FreshInstallUnpacksMakesExecutableSavesAndOpensTheApp()
    {
        Assert.True(Launch(Service));

        string app = Installed("MelvotraMac.app");
        Assert.Equal(Rwxrwxrwx, File.GetUnixFileMode(app));
        Assert.Equal(Rwxrwxrwx, File.GetUnixFileMode(Path.Combine(app, "Contents", "MacOS", "MelvotraMac")));
        Assert.False(File.Exists(Path.Combine(data, "MelvotraDownload.zip")));
        Assert.Equal("3.9.0.0", PlayerPrefs.GetString("CurrentVersionPP"));
        Assert.Equal(app, PlayerPrefs.GetString("AppAddressPP"));
        Assert.Equal("MelvotraMac.app", PlayerPrefs.GetString("AppNamePP"));
        AssertAppOpened();
    }

    [Fact]
    public void UpToDateAppOpensWithoutDownloadAndANewerVersionDownloadsAgain()
    {
        Launch(Service);
        AssertAppOpened();
        // A marker in the unpacked folder: it survives a launch at the same version and is gone
        // once the newer version's download replaces the folder.
        File.WriteAllText(Installed("kept"), "");

        Assert.True(Launch(Service));
        AssertAppOpened();
        Assert.True(File.Exists(Installed("kept")));
        Assert.False(launcher.MainCanvas.enabled);

        Assert.True(Launch(NewerService));
        Assert.False(File.Exists(Installed("kept")));
        Assert.Equal("3.10.0.0", PlayerPrefs.GetString("CurrentVersionPP"));
    }

    [Fact]
    public void UnreachableServiceOpensTheInstalledAppAndShowsTheError()
    {
        Launch(Service);
        AssertAppOpened();

        Assert.True(Launch(Unreachable));
        AssertAppOpened();
        // Expects the no-internet title, then the request's own error containing Connection
        // refused, then the support sentence, all in one line.
        Assert.Matches(@"^No internet connection: .*Connection refused.*\. If this goes on, please contact support\.$", launcher.Preloader.ExtraText.text);
    }

    [Fact]
    public void TooOldLauncherShowsTheBlockerUntilTheUpdateClick()
    {
        LauncherManagerBehaviour.DesktopWebServiceUrl = OldLauncherService;
        launcher = LauncherScene.Build();
        // Added before Run, which clears coroutines only when it ends, so this one is still there
        // when the frames start.
        launcher.StartCoroutine(ClickUpdateAfterTheIntro());

        Assert.True(Engine.Run(20));
        Assert.True(launcher.FullScreenLauncherBlocker.activeSelf);
        Assert.False(launcher.Preloader.ProgressText.enabled);
        Assert.False(launcher.Preloader.Cursor.gameObject.activeSelf);
        Assert.Contains("OpenURL: http://127.0.0.1:5303/update", output.ToString());
    }

    IEnumerator ClickUpdateAfterTheIntro()
    {
        do
        {
            yield return null;
        }
        while (!launcher.MainCanvas.enabled);
        launcher.OnLauncherUpdateClick();
    }

    [Fact]
    public void PreloaderMovesTheCursorAndShowsProgressInTheUsersLanguage()
    {
        CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
        Launch(Service);
        Assert.Equal("Chargement 99%", launcher.Preloader.ProgressText.text);

        CultureInfo.CurrentUICulture = new CultureInfo("en-US");
        launcher.Preloader.SetProgress(0.42f);
        Assert.Equal(423 * 0.42f, launcher.Preloader.Cursor.anchoredPosition.x);
        Assert.Equal("Loading 42%", launcher.Preloader.ProgressText.text);
    }

    [Fact]
    public void BlockerMessageIsInTheUsersLanguageWithLineBreaksAndEnglishForAnEmptyTranslation()
    {
        CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
        Launch(OldLauncherService, 2);
        TranslateBehaviour message = launcher.FullScreenLauncherBlocker.GetComponent<TranslateBehaviour>();
        Assert.Equal("Ein neuerer Launcher wird benötigt.\nZum Aktualisieren drücken.", launcher.FullScreenLauncherBlocker.GetComponent<UnityEngine.UI.Text>().text);

        // An empty translation falls back to English in TranslateBehaviour, unlike VocabularyTerm,
        // which the theory below shows returning the empty text as it is.
        message.De = "";
        Assert.Equal("A newer launcher is needed.\nPress to update.", message.GetLocalizedText());
    }

    [Theory]
    [InlineData("en-GB", "Yes", "en")]
    [InlineData("fr-CA", "Oui", "fr")]
    [InlineData("de-AT", "", "de")]
    [InlineData("ja-JP", "はい", "ja")]
    [InlineData("es-ES", "Yes", "en")]
    public void VocabularyTermGetsTheUsersLanguageAndKeepsAnEmptyTranslation(string culture, string expected, string webLangCode)
    {
        CultureInfo.CurrentUICulture = new CultureInfo(culture);
        Assert.Equal(expected, new VocabularyTerm("Yes", "Oui", "", "はい").Get());
        Assert.Equal(webLangCode, VOCABULARY.GetCurrentWebLangCode());
    }

    [Fact]
    public void UnpackFailureAsksTheServiceAgainInsteadOfOpeningAnything()
    {
        // A plain file where the unpacked folder belongs makes unpacking fail; the launcher then
        // keeps asking the service and does not quit within 5 seconds.
        File.WriteAllText(Path.Combine(data, "MelvotraDownload"), "a file where the unpacked folder must go");

        Assert.False(Launch(Service, 5));
        Assert.True(Regex.Matches(output.ToString(), "CheckForUpdatesCoroutine").Count > 1);
        Assert.Equal("", PlayerPrefs.GetString("AppAddressPP"));
    }
}
