/*
 * Decides whether the desktop app needs downloading, fetches and installs it if so, then starts it
 * and quits the launcher. Start hides the UI, sizes the window and starts the version check; a
 * parallel coroutine reveals the UI once the intro video ends, unless a launch is already under
 * way. The version check posts to the web service and then either launches the existing copy,
 * blocks the UI for a launcher update, or downloads a new build. The Mac branch unzips a bundle
 * and records its path and version in PlayerPrefs; the PC branch runs an installer. Every failure
 * path re-enters CheckForUpdates, which restarts the whole check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class LauncherManagerBehaviour : MonoBehaviour
{
    /// <summary>
    /// Sent to the service as the "testFlight" field, as 1 when true and 0 when false.
    /// </summary>
    public static Boolean TestVersion = false;
    public static string DesktopWebServiceUrl = "https://launcher-service.example/ims/desktop/index.php";
    public PreloaderBehaviour Preloader;
    public VideoPlayer IntroVideo;
    public Canvas MainCanvas;
    Coroutine UpdateCheckCoroutine;
    /// <summary>
    /// One request handle shared by the version check and both download coroutines; each one
    /// disposes the previous request before creating its own.
    /// </summary>
    WWW www;
    public GameObject FullScreenLauncherBlocker;

    /// <summary>
    /// Sent with each version request; the service can answer with a launcher update URL, which
    /// stops the normal flow.
    /// </summary>
    int LauncherVersion = 7;

    /// <summary>
    /// PlayerPrefs keys; these three are written only by the Mac download after a successful unzip
    /// and are read only on the Mac branch.
    /// </summary>
    string CurrentVersionPP = "CurrentVersionPP";
    string AppAddressPP = "AppAddressPP";
    string AppNamePP = "AppNamePP";

    string MacExeName = "MelvotraMac.app";
    /// <summary>
    /// Chooses every platform branch: the form fields, where the local copy and its version come
    /// from, and zip download versus installer download.
    /// </summary>
    bool Mac = true;

    /// <summary>
    /// Filled from the third response entry; OnLauncherUpdateClick opens it.
    /// </summary>
    string launcherUpdateURL = "";

    /// <summary>
    /// Resolved against the parent of Application.dataPath to find the installed PC executable.
    /// </summary>
    string PCRelativeExeAddressAndName = Path.Combine("MelvotraDownload", "MelvotraPC.exe");
    string PCExeName = "MelvotraPC.exe";
    string PCInstallerName = "MelvotraInstall.exe";
    string PCInstallerAddressAndName = "";
    /// <summary>
    /// On PC this stands in as the local version, as the "name" passed to StartMelvotra, and as the
    /// currentDesktopVersion field.
    /// </summary>
    string MelvotraPCVersion = "3.6.6.0";
    /// <summary>
    /// Set by StartMelvotra so HideVideoCoroutine leaves the canvas hidden when a launch has
    /// already begun.
    /// </summary>
    bool ReadyToLaunch = false;
    void Start()
    {
        UnityEngine.Debug.Log("Device model: " + SystemInfo.deviceModel);
        UnityEngine.Debug.Log("Device name: " + SystemInfo.deviceName);
        UnityEngine.Debug.Log("Operating system: " + SystemInfo.operatingSystemFamily.ToString() + " - " + SystemInfo.operatingSystem);
        UnityEngine.Debug.Log("Screen width: " + Screen.currentResolution.width.ToString());
        UnityEngine.Debug.Log("Application.persistentDataPath: " + Application.persistentDataPath);

        // The UI stays hidden behind the intro video until HideVideoCoroutine enables it.
        MainCanvas.enabled = false;

        FullScreenLauncherBlocker.SetActive(false);

        // Windowed, with a fixed 674:900 aspect taken from the screen height; for example a height
        // of 1080 gives 1080*674/900 = 808 after integer division.
        Screen.SetResolution(Screen.currentResolution.height * 674 / 900, Screen.currentResolution.height, false);

        // The handle is kept so CheckForUpdates can stop this run before starting another.
        UpdateCheckCoroutine = StartCoroutine(CheckForUpdatesCoroutine());

        StartCoroutine(HideVideoCoroutine());

    }

    IEnumerator HideVideoCoroutine()
    {
        // Waits until at least 3 seconds have passed and the video has stopped playing.
        while (Time.time < 3 || IntroVideo.isPlaying)
        {
            yield return null;
        }
        if (!ReadyToLaunch)
        {
            MainCanvas.enabled = true;
            IntroVideo.enabled = false;
        }
    }
    /// <summary>
    /// Restarts the version check from scratch: the running coroutine is stopped and the pending
    /// request disposed, so the new run does not compete with the old one.
    /// </summary>
    void CheckForUpdates()
    {
        if(UpdateCheckCoroutine != null)
        {
            StopCoroutine(UpdateCheckCoroutine);
        }
        if(www != null)
        {
            www.Dispose();
            www = null;
        }
        UpdateCheckCoroutine = StartCoroutine(CheckForUpdatesCoroutine());
    }

    bool CheckExecutablePresence(string fullAddressAndName)
    {
        // A directory counts too, because on Mac the saved path points to an .app bundle, which is
        // a folder.
        if (File.Exists(fullAddressAndName) || Directory.Exists(fullAddressAndName))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Drives the whole decision: request the latest version, then launch, block, or download,
    /// according to the error state and the response.
    /// </summary>
    IEnumerator CheckForUpdatesCoroutine()
    {
        UnityEngine.Debug.Log("CheckForUpdatesCoroutine");
        Preloader.SetProgress(0.02f);

        yield return Resources.UnloadUnusedAssets();

        WWWForm formVersion = new WWWForm();
        formVersion.AddField("action", "GetLatestDesktopVersion");
        formVersion.AddField("testFlight", TestVersion ? 1 : 0);
        formVersion.AddField("launcherVersion", LauncherVersion);
        formVersion.AddField("langCode", VOCABULARY.GetCurrentWebLangCode());
        if (Mac)
        {
            formVersion.AddField("platform", "mac");
        }
        else
        {
            formVersion.AddField("platform", "pc");
            formVersion.AddField("downloadInstaller", 1);
            formVersion.AddField("currentDesktopVersion", MelvotraPCVersion);
        }
        www = new WWW(DesktopWebServiceUrl, formVersion);
        yield return www;

        Preloader.SetProgress(0.05f);

        // On Mac both values come from PlayerPrefs and are empty until a first successful install;
        // on PC both are fixed values and never empty.
        string existingDesktopAddressAndName = Mac ? PlayerPrefs.GetString(AppAddressPP, "") : Path.Combine(Directory.GetParent(Application.dataPath).ToString(), PCRelativeExeAddressAndName);
        string existingDesktopName = Mac ? PlayerPrefs.GetString(AppNamePP, "") : MelvotraPCVersion;
        if(!String.IsNullOrEmpty(www.error))
        {
            UnityEngine.Debug.Log("GetLatestDesktopVersion error: " + www.error);

            // SSL failures get their own message; any other error shows the raw error text.
            if(www.error.Contains("SSL"))
            {
                Preloader.SetExtraText(VOCABULARY.SSLError.Get());
            }
            else
            {
                Preloader.SetExtraText(VOCABULARY.NoInternetTitle.Get() + ": " + www.error + ". " + VOCABULARY.ContactMelvotra.Get());
            }

            // With no saved install to fall back on, the check is simply retried.
            if (existingDesktopAddressAndName == "" || existingDesktopName == "")
            {
                UnityEngine.Debug.Log("No old address saved");
                CheckForUpdates();
                yield break;
            }
            else if (CheckExecutablePresence(existingDesktopAddressAndName))
            {
                // Offline but a previous copy is on disk: it is launched without checking for
                // updates.
                StartCoroutine(StartMelvotra(existingDesktopAddressAndName, existingDesktopName));
                yield break;
            }
            else
            {
                // A path is saved but the file is gone, so the check is retried.
                CheckForUpdates();
                yield break;
            }
        }
        else
        {
            // Entries are read by position: 0 is the version code, 1 the download URL, 2 the
            // launcher update URL.
            JSONObject response = new JSONObject(FixCharacterEncoding(www.text));

            // A non-empty launcher URL means this launcher must be updated first; the blocker is
            // shown and the flow ends here until OnLauncherUpdateClick.
            if (response.list[2].str != "")
            {
                FullScreenLauncherBlocker.SetActive(true);
                launcherUpdateURL = response.list[2].str;

                Preloader.ProgressText.enabled = false;
                Preloader.Cursor.gameObject.SetActive(false);
                yield break;
            }
            if (!NewVersionAvailable(response.list[0].str))
            {
                // Already up to date and present: launch. If the file is missing, control falls
                // through to a fresh download of the same version.
                if (File.Exists(existingDesktopAddressAndName) || Directory.Exists(existingDesktopAddressAndName))
                {
                    StartCoroutine(StartMelvotra(existingDesktopAddressAndName, existingDesktopName));
                    yield break;
                }
                else
                {
                    UnityEngine.Debug.Log("Cannot find local file to start at " + existingDesktopAddressAndName);
                }
            }

            string downloadUrl = response.list[1].str;
            Preloader.SetExtraText("This might take a few minutes. Version: " + response.list[0].str);
            DownloadNewVersion(downloadUrl, response.list[0].str);
        }

    }

    void DownloadNewVersion(string URL, string version)
    {
        if (Mac)
        {
            StartCoroutine(DownloadMacZipCoroutine(URL, version));
        }
        else
        {
            StartCoroutine(DownloadPCInstallerCoroutine(URL));
        }
    }

    IEnumerator DownloadMacZipCoroutine(string URL, string version)
    {
        UnityEngine.Debug.Log("DownloadMacZipCoroutine: " + URL + ", Version: " + version);
        yield return null;
        if (www != null)
        {
            www.Dispose();
        }
        www = new WWW(URL);

        while (!www.isDone)
        {
            // Maps download progress 0..1 onto 0.05..0.95, so a half-finished download shows 0.5.
            Preloader.SetProgress(www.progress * 0.9f + 0.05f);
            yield return null;
        }

        string zipFileName = "MelvotraDownload.zip";
        string zipAddressAndName = Path.Combine(Application.persistentDataPath, zipFileName);

        bool showedWaitingForVideoLog = false;
        // Disk work and the launch wait for the intro video, so the video is not interrupted.
        while (Time.time < 3 || IntroVideo.isPlaying)
        {
            if(!showedWaitingForVideoLog)
            {
                showedWaitingForVideoLog = true;
                UnityEngine.Debug.Log("Waiting for the video");
            }
            yield return null;
        }        

        yield return null;

        yield return null;


        if (File.Exists(zipAddressAndName))
        {
            File.Delete(zipAddressAndName);
        }

        yield return null;

        File.WriteAllBytes(zipAddressAndName, www.bytes);

        yield return null;

        Preloader.SetProgress(0.97f);

        yield return null;

        string executableName = "";
        string executableAddressAndName = "";

        // The extraction folder is the zip path without ".zip", i.e. MelvotraDownload inside
        // persistentDataPath.
        string melvotraDownloadFolder = zipAddressAndName.Replace(".zip", "");

        if (Directory.Exists(melvotraDownloadFolder))
        {
            // Old contents are removed before extracting, so files from an earlier build do not
            // remain.
            ClearInsideDirectory(melvotraDownloadFolder);
            yield return null;
        }

        // A negative result means extraction failed, and the check is restarted.
        var success = lzip.decompress_File(zipAddressAndName, melvotraDownloadFolder, new int[] { 0 }, null, null, "ZIP_PASSWORD_PLACEHOLDER");
        if (success < 0)
        {
            CheckForUpdates();
            yield break;
        }

        yield return null;

        yield return null;

        executableName = MacExeName;
        executableAddressAndName = Path.Combine(melvotraDownloadFolder, executableName);

        var allSettingsResult = new List<int>();

        // Read, write and execute are set for all three classes on the bundle and on every file
        // directly in Contents/MacOS; results are collected and checked together below.
        allSettingsResult.Add(lzip.setFilePermissions(executableAddressAndName, "rwx", "rwx", "rwx"));

        var contentFilesDir = Path.Combine(Path.Combine(executableAddressAndName, "Contents"), "MacOS");
        string[] allContentFiles = Directory.GetFiles(contentFilesDir);
        for (var i = 0; i < allContentFiles.Length; i++)
        {
            allSettingsResult.Add(lzip.setFilePermissions(allContentFiles[i], "rwx", "rwx", "rwx"));
        }

        foreach(var execSetting in allSettingsResult)
        {
            // Any nonzero result counts as failure and restarts the check.
            if (execSetting != 0)
            {
                CheckForUpdates();
                yield break;
            }
        }

        if (File.Exists(zipAddressAndName))
        {
            File.Delete(zipAddressAndName);
        }

        yield return null;

        // Version and path are saved only after extraction and permissions succeed, so a later
        // offline start launches a complete copy.
        PlayerPrefs.SetString(CurrentVersionPP, version);
        PlayerPrefs.SetString(AppAddressPP, executableAddressAndName);
        PlayerPrefs.SetString(AppNamePP, executableName);
        PlayerPrefs.Save();

        StartCoroutine(StartMelvotra(PlayerPrefs.GetString(AppAddressPP), PlayerPrefs.GetString(AppNamePP)));
    }

    IEnumerator DownloadPCInstallerCoroutine(string URL)
    {
        UnityEngine.Debug.Log("DownloadPCInstallerCoroutine: " + URL);
        yield return null;
        if (www != null)
        {
            www.Dispose();
        }
        www = new WWW(URL);

        while (!www.isDone)
        {
            Preloader.SetProgress(www.progress * 0.9f + 0.05f);
            yield return null;
        }

        bool showedWaitingForVideoLog = false;
        while (Time.time < 3 || IntroVideo.isPlaying)
        {
            if(!showedWaitingForVideoLog)
            {
                showedWaitingForVideoLog = true;
                UnityEngine.Debug.Log("Waiting for the video");
            }
            yield return null;
        }

        yield return null;
        yield return null;

        // The system temp folder is tried first; Documents is the fallback if the installer cannot
        // be started from there.
        string tempInstallFolder = Path.GetTempPath();
        string installerAddressAndName = Path.Combine(tempInstallFolder, PCInstallerName);

        bool workedWithTemp = true;

        if (File.Exists(installerAddressAndName))
        {
            File.Delete(installerAddressAndName);
            yield return null;
        }

        File.WriteAllBytes(installerAddressAndName, www.bytes);

        yield return null;

        Preloader.SetProgress(0.97f);

        yield return null;

        try
        {
            PCInstallerAddressAndName = installerAddressAndName;
            // The "runas" verb asks Windows for elevation, and it only takes effect with
            // UseShellExecute set to true.
            var fileProc = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = PCInstallerAddressAndName,
                    UseShellExecute = true,
                    Verb = "runas"
                }
            };
            fileProc.Start();
        }
        catch (System.Exception ex)
        {
            UnityEngine.Debug.Log("Cannot run installer from Local/Temp folder: " + ex.Message);
            workedWithTemp = false;
        }

        if(!workedWithTemp)
        {
            UnityEngine.Debug.Log("Trying with Documents");

            Preloader.SetProgress(0.98f);
            yield return null;

            // SpecialFolder.Personal resolves to the user's Documents folder on Windows.
            string documentsfolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

            tempInstallFolder = Path.Combine(documentsfolder, "MelvotraInstall");
            installerAddressAndName = Path.Combine(tempInstallFolder, PCInstallerName);

            if(!Directory.Exists(tempInstallFolder))
            {
                Directory.CreateDirectory(tempInstallFolder);
                yield return null;
            }
            if (File.Exists(installerAddressAndName))
            {
                File.Delete(installerAddressAndName);
                yield return null;
            }

            File.WriteAllBytes(installerAddressAndName, www.bytes);

            yield return null;

            Preloader.SetProgress(0.99f);

            yield return null;

            try
            {
                PCInstallerAddressAndName = installerAddressAndName;
                var fileProc = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = PCInstallerAddressAndName,
                        UseShellExecute = true,
                        Verb = "runas"
                    }
                };
                fileProc.Start();
            }
            catch (System.Exception ex)
            {
                UnityEngine.Debug.Log("Cannot run installer from Documents folder: " + ex.Message);
            }
        }


        // The launcher quits whether or not the installer started.
        UnityEngine.Debug.Break();
        Application.Quit();
    }

    /// <summary>
    /// Recursively empties a folder but keeps files whose name starts with "output_log" and
    /// subfolders whose path ends in "Unity". Other subfolders are emptied first because
    /// Directory.Delete without the recursive flag needs an empty folder.
    /// </summary>
    void ClearInsideDirectory(string address)
    {
        string[] allFiles = Directory.GetFiles(address);
        for(int i = 0; i < allFiles.Length; i++)
        {
            if(!allFiles[i].StartsWith("output_log") && !Path.GetFileName(allFiles[i]).StartsWith("output_log"))
            {
                File.Delete(allFiles[i]);
            }
        }
        string[] allSubfolders = Directory.GetDirectories(address);
        for (int i = 0; i < allSubfolders.Length; i++)
        {
            if (!allSubfolders[i].EndsWith("Unity"))
            {
                ClearInsideDirectory(allSubfolders[i]);
                Directory.Delete(allSubfolders[i]);
            }
        }
    }
    /// <summary>
    /// Answers true when no local version is known, when the server code is not four dot-separated
    /// parts, or when the server number is higher.
    /// </summary>
    bool NewVersionAvailable(string versionCode)
    {
        String localVersion = Mac ? PlayerPrefs.GetString(CurrentVersionPP, "") : MelvotraPCVersion;

        if (localVersion == "")
        {
            return true;
        }

        string[] serverVersion = versionCode.Split('.');

        if(serverVersion.Length == 4)
        {
            int localVersionInt = 0;

            if(localVersion.Split('.').Length == 4)
            {
                localVersionInt =
                    int.Parse(localVersion.Split('.')[0]) * 100 * 100 * 100 +
                    int.Parse(localVersion.Split('.')[1]) * 100 * 100 +
                    int.Parse(localVersion.Split('.')[2]) * 100 +
                    int.Parse(localVersion.Split('.')[3]);
            }

            int serverVersionInt =
                int.Parse(serverVersion[0]) * 100 * 100 * 100 +
                int.Parse(serverVersion[1]) * 100 * 100 +
                int.Parse(serverVersion[2]) * 100 +
                int.Parse(serverVersion[3]);

            UnityEngine.Debug.Log("localVersionInt = " + localVersionInt + ", serverVersionInt = " + serverVersionInt);
            if(serverVersionInt > localVersionInt)
            {
                return true;
            }
            return false;

        }
        else
        {
            // A malformed server code is only logged; control then reaches the final return true,
            // which triggers a download.
            UnityEngine.Debug.Log(new Exception("GetLatestDesktopVersion wrong version code: " + versionCode));
        }

        return true;
    }

    IEnumerator StartMelvotra(string address, string filename)
    {
        UnityEngine.Debug.Log("StartMelvotra: " + address + ", " + filename);

        Preloader.SetProgress(0.99f);

        // Set before waiting so the canvas never appears once a launch has begun.
        ReadyToLaunch = true;
        yield return null;
        var melvotraProcess = new Process();
        melvotraProcess.StartInfo.FileName = address;
        melvotraProcess.StartInfo.UseShellExecute = true;

        bool showedWaitingForVideoLog = false;
        // Waits for the intro video before starting the app.
        while (Time.time < 3 || IntroVideo.isPlaying)
        {
            if(!showedWaitingForVideoLog)
            {
                showedWaitingForVideoLog = true;
                UnityEngine.Debug.Log("Waiting for the video");
            }
            yield return null;
        }

        int numberOfRestarts = 0;
        bool successfulRun = false;
        // successfulRun is set before Start so that an exception resets it; a failed start is
        // retried every half second until one succeeds.
        while (!successfulRun)
        {
            try
            {
                successfulRun = true;
                melvotraProcess.Start();
            }
            catch (System.Exception ex)
            {
                UnityEngine.Debug.Log("Run failed. Trying to run again: " + numberOfRestarts + "\n" + ex);
                successfulRun = false;
                numberOfRestarts++;

                Preloader.SetProgress(0.98f);
            }
            if(!successfulRun)
            {
                yield return new WaitForSeconds(0.5f);
            }
        }

        yield return null;

        // Quits once the app has been started.
        UnityEngine.Debug.Break();
        Application.Quit();
    }

    public void OnLauncherUpdateClick()
    {
        // Opens the launcher update link taken from the response, then exits.
        Application.OpenURL(launcherUpdateURL);
        Application.Quit();

        UnityEngine.Debug.Break();
    }

    string FixCharacterEncoding(string input)
    {
        if (input == null)
        {
            return "";
        }
        return System.Text.RegularExpressions.Regex.Replace(input, @"\\[uU]([0-9A-Fa-f]{4})", m => ((char)Int32.Parse(m.Value.Substring(2),
                                        System.Globalization.NumberStyles.HexNumber)).ToString()).Replace("&#8211;", "-").Replace("&rsquo;", "'").Replace("&lsquo;", "'").Replace("&laquo;", "\"").Replace("&raquo;", "\"").Replace("&nbsp;", " ").Replace("<p>", "").Replace(@"\/", "/").Replace("<br />", "\n").Replace("<br/>", "\n").Replace("<br>", "\n").Replace("</p>", "\n").Replace(@"\n", "");
    }
}
