/*
 * Keeps the app and its separate updater program current. Start picks the platform's version
 * endpoint and updater path, then runs StartupSequence: the updater's version is checked first,
 * and CheckForUpdates compares the app version only if no updater update is under way. An updater
 * update downloads a zip, relaunches this executable elevated with --update-updater so Start takes
 * the PerformUpdaterReplacement path, then starts the app again; the UpdaterJustUpdated preference
 * carries the outcome across those restarts. An app update runs StartUpdateProcess, an optional
 * save prompt, then DelayBeforeUpdate, which starts the updater with the version and download link
 * and quits.
 */
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;
using System.IO;
using System.IO.Compression;
using Debug = UnityEngine.Debug;

public class UpdateManager : MonoBehaviour
{
    [Header("Version Manager")]
    public string Windows_Version = "1.0";
    public string Mac_Version = "1.0";
    /// <summary>
    /// Replaced in Start with the platform's endpoint. Only Windows and macOS get one, and on any
    /// other platform no check is started.
    /// </summary>
    private string firebaseVersionUrl = "https://updates.example/getLatestAppVersion";
    private string releaseNotesUrl = "https://updates.example/getUpdatePreviewNotes";
    public TextMeshProUGUI statusText; 
    public TextMeshProUGUI LatestVersionText;
    public TextMeshProUGUI featurePreviewText;
    public GameObject gearIcon;
    public GameObject tickIcon;
    public GameObject ErrorIcon;
    public GameObject UpdateMenu;
    public GameObject UpdateButton;
    public GameObject ReleaseNotes;
    public TextMeshProUGUI ReleaseNotesHeader;
    private SaveCheckScript saveCheckScript;
    private MenuManager menuManager;
    /// <summary>
    /// Set in Start from Windows_Version or Mac_Version; stays null on other platforms.
    /// </summary>
    private string LocalVersion;
    /// <summary>
    /// Latest version and link from the last successful CheckForUpdates. Both stay null until then,
    /// and DontShowAgain and DelayBeforeUpdate read them as they are.
    /// </summary>
    private string latestversionstore;
    private string downloadLink;
    /// <summary>
    /// Preference key holding the version the user dismissed with DontShowAgain; CheckForUpdates
    /// matches it by exact string against the server's latest version.
    /// </summary>
    private const string DontShowAgainVersionKey = "DontShowAgainVersion";
    /// <summary>
    /// Set only on the Windows path of Start; the replacement and relaunch methods compute their
    /// own directory locally.
    /// </summary>
    private string drainPlanDirectory;
    private string updaterExePath;
    /// <summary>
    /// Preference key for the installed updater version. It is written when an elevated relaunch
    /// starts and deleted again if the replacement throws.
    /// </summary>
    private const string UpdaterVersionKey = "updaterVersion";
    private SaveManager savemanager;
    private MessagePromptScript promptmessage;
    [Header("")]
    public GameObject[] LicenseOverlays;
    /// <summary>
    /// When non-empty, this inspector value takes precedence over the stored updater version in
    /// CheckForUpdaterUpdate.
    /// </summary>
    public string LocalUpdaterVersion = "";
    private string updaterVersionUrl = "https://updates.example/getLatestUpdater";

    // === JSON STRUCTURES ===

    [System.Serializable]
    public class UpdaterVersionResponse
    {
        /// <summary>
        /// JsonUtility fills these fields by exact name, so they must match the response's keys;
        /// only the link for the running platform is used.
        /// </summary>
        public string version;

        [SerializeField] public string windows_link;
        [SerializeField] public string mac_link;
    }
    [System.Serializable]
    public class LatestVersionResponse
    {
        /// <summary>
        /// Read by JsonUtility by field name; latestVersion must be dot-separated integers for
        /// CompareVersions.
        /// </summary>
        public string latestVersion;
        public string directDownloadLink;
    }

    [System.Serializable]
    public class ReleaseNotesResponse
    {
        /// <summary>
        /// These map from JSON arrays of objects; DisplayReleaseNotes shows only each entry's value
        /// text.
        /// </summary>
        public BugFix[] bug_fixes;
        public NewFeature[] new_features;
    }

    [System.Serializable]
    public class BugFix
    {
        public string feature;
        public string value;
    }

    [System.Serializable]
    public class NewFeature
    {
        public string feature;
        public string value;
    }

    // === Start Function ===
    void Start()
    {
        // Looked up before the platform branch, so it is set even on the --update-updater path,
        // where RelaunchDrainPlanAfterUpdate uses it.
        menuManager = FindFirstObjectByType<MenuManager>();

        string osName = "";

        if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.Windows)
        {
            firebaseVersionUrl = "https://updates.example/getLatestAppVersion";

            LocalVersion = Windows_Version;
            osName = "Windows";

            // Directory of the running executable; the updater is expected in an Updater subfolder
            // beside it.
            drainPlanDirectory = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
            updaterExePath = Path.Combine(drainPlanDirectory, "Updater", "DrainPlanUpdater.exe");
        }
        else if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.MacOSX)
        {
            // Firebase endpoint for Mac
            firebaseVersionUrl = "https://updates.example/getLatestMacVersion";

            LocalVersion = Mac_Version;
            osName = "Mac";

            // On macOS the updater is a bundle under the data folder, and the path points at the
            // executable inside its Contents/MacOS folder.
            string dataPath = Application.dataPath;
            updaterExePath = Path.Combine(dataPath, "Updater.app", "Contents", "MacOS", "DrainPlanUpdater");
        }
        else
        {
            Debug.LogError("Unsupported platform for update check.");
            // Returns before the icons are hidden and before the command-line handling or any
            // check runs.
            return;
        }

        // The gear starts hidden and unclickable. CheckForUpdates shows it while checking and
        // makes it clickable only when an update is found.
        gearIcon.GetComponent<UnityEngine.UI.Button>().interactable = false;
        gearIcon.SetActive(false);
        tickIcon.SetActive(false);

        Debug.Log("Current OS: " + osName);
        Debug.Log("Local Version: " + LocalVersion);
        Debug.Log("Updater Path: " + updaterExePath);

        // Detect if launched by the updater with override flag
        string[] args = System.Environment.GetCommandLineArgs();

        // A first argument naming an existing file is stored under PendingFilePath and saved at
        // once; nothing in this class reads it back.
        if (args.Length > 1 && File.Exists(args[1]))
        {
            PlayerPrefs.SetString("PendingFilePath", args[1]);
            PlayerPrefs.Save();
            Debug.Log("[Updater] Stored pending file path: " + args[1]);
        }

        // DownloadAndReplaceUpdater relaunches with this flag. In that mode the instance swaps the
        // updater and relaunches, and it never runs the startup checks.
        if (Array.Exists(args, arg => arg == "--update-updater"))
        {
            Debug.Log("[Updater] Entering updater replacement mode...");
            PerformUpdaterReplacement();
            return; // skip normal app logic
        }

        // Started before the flag below is read; the coroutine runs up to its first yield right
        // away.
        StartCoroutine(StartupSequence());

        // Set just before the elevated relaunch and deleted if the replacement throws. Deleting it
        // here means the confirmation shows on one start only.
        if (PlayerPrefs.GetInt("UpdaterJustUpdated", 0) == 1)
        {
            PlayerPrefs.DeleteKey("UpdaterJustUpdated");
            PlayerPrefs.Save();

            promptmessage = FindFirstObjectByType<MessagePromptScript>();
            promptmessage?.SendPrompt("DrainPlan Updater was updated successfully!", true, true);
            Debug.Log("[Updater] Post-restart confirmation message shown.");
        }

    }
    private IEnumerator StartupSequence()
    {
        // Written by the callback, which CheckForUpdaterUpdate invokes once on each of its return
        // paths, so it holds the result when the yield below returns.
        bool updaterUpdateInProgress = false;

        // Step 1: check updater first
        yield return StartCoroutine(CheckForUpdaterUpdate(result =>
        {
            updaterUpdateInProgress = result;
        }));

        // Step 2: if updater update is NOT happening, check main app updates
        if (!updaterUpdateInProgress)
        {
            // Skipped while an updater update is running, since that path quits the app.
            yield return StartCoroutine(CheckForUpdates());
        }
    }

    // === Update function ===
    void Update()
    {
        // Lets the user rerun the check at any time with the U key.
        if (Input.GetKeyDown(KeyCode.U))
        {
            StartCoroutine(CheckForUpdates());
        }
    }
    public void DontShowAgain()
    {
        // Records the version the menu was shown for. The next check suppresses the menu only
        // while the server still reports exactly this string, so a newer release shows the menu
        // again.
        PlayerPrefs.SetString(DontShowAgainVersionKey, latestversionstore);
        PlayerPrefs.Save();
        UpdateMenu.SetActive(false);
    }
    public void RetreiveReleaseNotes()
    {
        StartCoroutine(GetReleaseNotes());
    }

    // === Check for updates from Firebase ===
    IEnumerator CheckForUpdates()
    {
        statusText.text = "Checking for updates...\n<b><color=#334466>V" + LocalVersion + "</color></b>";
    
        gearIcon.SetActive(true);
        Animator gearAnim = gearIcon.GetComponent<Animator>();
    
        if (gearAnim != null)
            gearAnim.Play("GearAnimation");

        tickIcon.SetActive(false);
        ErrorIcon.SetActive(false);

        // Up to three requests are made, two seconds apart. Only connection and protocol errors
        // cause a retry; any other result leaves the loop at once, and the Success check below
        // decides.
        int maxRetries = 3;
        int attempt = 0;
        UnityWebRequest www = null;

        // --- Retry logic for transient network errors ---
        while (attempt < maxRetries)
        {
            // Disposes the previous attempt's request before replacing it; the last request is
            // disposed after the loop.
            www?.Dispose();
            www = UnityWebRequest.Get(firebaseVersionUrl);
            yield return www.SendWebRequest();

            if (www.result != UnityWebRequest.Result.ConnectionError && www.result != UnityWebRequest.Result.ProtocolError)
                break; // success, exit retry loop

            attempt++;
            Debug.LogWarning($"[UpdateManager] Attempt {attempt} failed: {www.error}");
            yield return new WaitForSeconds(2f);
        }

        // After three failures the status falls back to the plain current version with the tick,
        // not the error icon.
        if (www == null || www.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("[UpdateManager] All attempts to fetch latest version failed.");
            www?.Dispose();

            statusText.text = "Current version:\n<b><color=#334466>V" + LocalVersion + "</color></b>";
            tickIcon.SetActive(true);
            gearIcon.SetActive(false);
            ErrorIcon.SetActive(false);
            yield break;
        }

        // The text is copied before Dispose, because the download handler is released together
        // with the request.
        string jsonResponse = www.downloadHandler.text.Trim();
        www.Dispose();
        LatestVersionResponse response = JsonUtility.FromJson<LatestVersionResponse>(jsonResponse);

        // Only a null parse result is handled here, and this is the one path in CheckForUpdates
        // that shows the error icon.
        if (response == null)
        {
            Debug.LogError("[UpdateManager] Failed to parse latest version response JSON: " + jsonResponse);
            statusText.text = "Couldn't check for updates\n<b><color=#334466>V" + LocalVersion + "</color></b>";
            ErrorIcon.SetActive(true);
            tickIcon.SetActive(false);
            gearIcon.SetActive(false);
            yield break;
        }

        latestversionstore = response.latestVersion;
        downloadLink = response.directDownloadLink;

        Debug.Log("Latest Version: " + latestversionstore);

        // Safe parse cached version
        string savedVersionString = PlayerPrefs.GetString(DontShowAgainVersionKey, "");
        // System.Version needs at least major.minor, so an empty string or a lone number such as 2
        // fails to parse. A stored value that fails is deleted so that it can't match, while a
        // stored 2.1 parses and is kept.
        if (!Version.TryParse(savedVersionString, out Version savedVersion))
        {
            if (PlayerPrefs.HasKey(DontShowAgainVersionKey))
            {
                PlayerPrefs.DeleteKey(DontShowAgainVersionKey);
                savedVersionString = "";
            }
        }

        // This is an exact string match: a stored 2.1 skips a server 2.1 but not a server 2.1.0.
        bool skipUpdate = savedVersionString == latestversionstore;
        // Positive when the server is newer, zero when equal, and negative when the local build is
        // ahead.
        int versionComparison = CompareVersions(latestversionstore, LocalVersion);

        if (versionComparison > 0)
        {
            Debug.Log("Update available: " + latestversionstore);
            statusText.text = "Update available!\n<b><color=#334466>V" + latestversionstore + "</color></b>";
            LatestVersionText.text = "New update " + latestversionstore + " available!";

            // For a dismissed version there is no menu, but the update button stays available and
            // a prompt announces the release.
            if (skipUpdate)
            {
                UpdateMenu.SetActive(false);
                UpdateButton?.SetActive(true);
                FindFirstObjectByType<MessagePromptScript>()?.SendPrompt("Update " + latestversionstore + " is available!", true, true);
            }
            else
            {
                // Release notes are fetched only when the menu opens here; GetReleaseNotes fills
                // featurePreviewText when its request returns.
                UpdateMenu.SetActive(true);
                UpdateButton?.SetActive(false);
                StartCoroutine(GetReleaseNotes());
            }

            gearIcon.SetActive(true);
            tickIcon.SetActive(false);
            ErrorIcon.SetActive(false);
            // The gear stays visible and becomes clickable only in this branch.
            gearIcon.GetComponent<Button>().interactable = true;
        }
        else if (versionComparison == 0)
        {
            Debug.Log("You're up to date.");
            statusText.text = "You're up to date\n<b><color=#334466>V" + LocalVersion + "</color></b>";
            gearIcon.SetActive(false);
            tickIcon.SetActive(true);
            ErrorIcon.SetActive(false);
            UpdateButton?.SetActive(false);

            // When up to date, the local release notes panel is shown with the current version in
            // its header.
            ReleaseNotes.SetActive(true);
            ReleaseNotesHeader.text = LocalVersion + " Release Notes";
        }
        else
        {
            // Reached when the local version is newer than the server's, for example a local 2.0
            // against a server 1.9.
            Debug.Log("This version isn't supported (ahead of server).");
            statusText.text = "This version isn't supported\n<b><color=#334466>V" + LocalVersion + "</color></b>";
            gearIcon.SetActive(false);
            tickIcon.SetActive(true);
            ErrorIcon.SetActive(false);
            UpdateButton?.SetActive(false);
        }
    }


    // === Version Comparison ===
    int CompareVersions(string version1, string version2)
    {
        // Segments are compared as integers, so 1.10 is newer than 1.9. int.Parse throws
        // FormatException on any non-numeric segment, such as 1.0-beta.
        string[] v1 = version1.Split('.');
        string[] v2 = version2.Split('.');

        for (int i = 0; i < Mathf.Min(v1.Length, v2.Length); i++)
        {
            int versionNumber1 = int.Parse(v1[i]);
            int versionNumber2 = int.Parse(v2[i]);

            if (versionNumber1 > versionNumber2)
                return 1;
            if (versionNumber1 < versionNumber2)
                return -1;
        }

        // When the shared segments are equal, the longer string counts as newer: 1.2.0 against 1.2
        // gives 1, and 1.2 against 1.2.0 gives -1.
        return v1.Length.CompareTo(v2.Length);
    }
    // === Start update process ===
    public void StartUpdateProcess()
    {
        savemanager = FindFirstObjectByType<SaveManager>();
        promptmessage = FindFirstObjectByType<MessagePromptScript>();

        // The menu is hidden first, so a cancelled save prompt leaves it closed.
        UpdateMenu.SetActive(false);

        // --- Skip save check if LicensingOverlay is active ---
        bool overlayActive = false;
        // Any active overlay sends the update straight on without offering to save.
        foreach (GameObject overlay in LicenseOverlays)
        {
            if (overlay.activeSelf) { overlayActive = true; break; }
        }

        if (overlayActive)
        {
            Debug.Log("License overlay active; skipping save prompt.");
            BeginUpdate();
            return;
        }

        saveCheckScript = FindFirstObjectByType<SaveCheckScript>();
        if (saveCheckScript == null)
        {
            Debug.LogWarning("SaveCheckScript not assigned! Proceeding without save prompt.");
            BeginUpdate();
            return;
        }

        // Registers the callback with the save checker. This method returns at once, and the
        // update begins only when the callback runs with true or false.
        saveCheckScript.SetSaveChecker((bool? userChoice) =>
        {
            // Null means cancel: nothing starts, and the update menu stays hidden.
            if (userChoice == null)
            {
                Debug.Log("User cancelled the save prompt. Aborting update.");
                return;
            }
            else if (userChoice == true)
            {
                Debug.Log("User chose to save before updating.");
                // savemanager was looked up at the start of this method; when it is missing, the
                // update still proceeds without saving.
                if (savemanager != null)
                    savemanager.SaveDrawing(false, false);
                else
                    Debug.LogWarning("SaveManager not found; skipping save.");
            }
            else
            {
                Debug.Log("User chose not to save; proceeding.");
            }

            BeginUpdate();
        });
    }
    private void BeginUpdate()
    {
        StartCoroutine(DelayBeforeUpdate());
    }
    /// <summary>
    /// Saves only when asked and a SaveManager was found earlier by StartUpdateProcess, then starts
    /// the same delayed update as BeginUpdate.
    /// </summary>
    public void SaveDrawing(bool save)
    {
        if (save && savemanager != null){
            savemanager.SaveDrawing(false, false);
        }
        StartCoroutine(DelayBeforeUpdate());
    }
    /// <summary>
    /// Waits 1.5 seconds, shows the updating prompt, waits 2 more seconds, then starts the updater.
    /// promptmessage must already be set by StartUpdateProcess or Start.
    /// </summary>
    IEnumerator DelayBeforeUpdate()
    {
        yield return new WaitForSeconds(1.5f);
        promptmessage.SendPrompt("Updating DrainPlan...", false, true);
        Debug.Log("Updating Now");
        yield return new WaitForSeconds(2f);

        if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.Windows)
        {
            if (File.Exists(updaterExePath))
            {
                // The version and the download link go in one space-separated argument string, so
                // the updater receives them as two arguments; runas requests elevation.
                ProcessStartInfo processInfo = new ProcessStartInfo(updaterExePath, latestversionstore + " " + downloadLink);
                processInfo.Verb = "runas";
                System.Diagnostics.Process.Start(processInfo);
            }
            else
            {
                Debug.LogError("Updater not found.");
            }
        }
        else if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.MacOSX)
        {
            if (File.Exists(updaterExePath))
            {
                Debug.Log("Updater executable found at: " + updaterExePath);

                string arguments = latestversionstore + " " + downloadLink;

                // Output is redirected so the updater's messages reach the player log, and
                // UseShellExecute must be false for redirection to work.
                ProcessStartInfo processInfo = new ProcessStartInfo
                {
                    FileName = updaterExePath,
                    Arguments = arguments,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };

                System.Diagnostics.Process myProcess = new System.Diagnostics.Process { StartInfo = processInfo };
                myProcess.Start();

                // Both streams are read at once and waited for over frames, so neither the updater nor the app blocks
                System.Threading.Tasks.Task<string> standardOutput = myProcess.StandardOutput.ReadToEndAsync();
                System.Threading.Tasks.Task<string> standardError = myProcess.StandardError.ReadToEndAsync();
                yield return new WaitUntil(() => myProcess.HasExited && standardOutput.IsCompleted && standardError.IsCompleted);

                Debug.Log("Standard Output: " + standardOutput.Result);
                Debug.LogError("Standard Error: " + standardError.Result);

                Debug.Log("Updater process exited with code: " + myProcess.ExitCode);

                // Quits here only in a macOS player; otherwise the Quit after the platform
                // branches runs.
                if (Application.platform == RuntimePlatform.OSXPlayer)
                {
                    Debug.Log("Quitting application on macOS.");
                    Application.Quit();
                }
            }
            else
            {
                Debug.LogError("Updater not found at: " + updaterExePath);
            }
        }
        else
        {
            Debug.LogError("Unsupported platform for update execution.");
        }

        // Reached after each platform branch, including when the updater file is missing.
        Application.Quit();
    }
    IEnumerator GetReleaseNotes()
    {
        // This request is not retried; on a connection or protocol error the notes text keeps
        // whatever it had.
        UnityWebRequest request = UnityWebRequest.Get(releaseNotesUrl);
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
        {
            Debug.LogError("Error fetching release notes: " + request.error);
            request.Dispose();
            yield break;
        }

        // Parsed without a null check; DisplayReleaseNotes reads both arrays and skips any that
        // are null or empty.
        ReleaseNotesResponse response = JsonUtility.FromJson<ReleaseNotesResponse>(request.downloadHandler.text);
        request.Dispose();
        DisplayReleaseNotes(response);
    }
    void DisplayReleaseNotes(ReleaseNotesResponse releaseNotes)
    {
        // Generate the Notes Header
        string NotesHeader = "The latest update for DrainPlan brings new features and essential bug fixes to improve your experience.";

        // Built as TextMeshPro rich text: a bold header, two fixed notices, then one dash line per
        // feature and per fix. With one feature and no fixes, only the New Features heading and
        // its single line follow the notices.
        string releaseNotesText = $"<b>{NotesHeader}</b>\n\n";

        // Add standard Update Now message
        releaseNotesText += "<b>Update Now:</b> This update will apply automatically, and DrainPlan will restart to complete the process.\n\n";

        // Make it clear that its just a sample release note
        releaseNotesText += "<b>Note:</b> This is a sample of what's in the update, you can view the full release notes after the update is complete.\n\n";

        // Add New Features
        if (releaseNotes.new_features != null && releaseNotes.new_features.Length > 0)
        {
            releaseNotesText += "<b>New Features:</b>\n";
            foreach (var feature in releaseNotes.new_features)
            {
                releaseNotesText += "- " + feature.value + "\n";
            }
        }

        // Add Bug Fixes
        if (releaseNotes.bug_fixes != null && releaseNotes.bug_fixes.Length > 0)
        {
            // The leading newline leaves a blank line after the features list.
            releaseNotesText += "\n<b>Bug Fixes:</b>\n";
            foreach (var fix in releaseNotes.bug_fixes)
            {
                releaseNotesText += "- " + fix.value + "\n";
            }
        }

        featurePreviewText.text = releaseNotesText;

        Debug.Log("Feature Preview Text Updated:");
        Debug.Log(releaseNotesText);  // Logs it in the console
    }
    /// <summary>
    /// Reports true only when a new updater was downloaded and the elevated relaunch started; every
    /// other outcome reports false, so the app check goes ahead.
    /// </summary>
    private IEnumerator CheckForUpdaterUpdate(System.Action<bool> onUpdaterUpdated)
    {
        if (Application.isEditor)
        {
            Debug.Log("[Updater] Skipping updater check in Editor.");
            onUpdaterUpdated?.Invoke(false);
            yield break;
        }

        // Gives up at once when there is no network, instead of spending three retries.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Debug.LogWarning("[Updater] No internet connection.");
            onUpdaterUpdated?.Invoke(false);
            yield break;
        }

        int maxRetries = 3;
        int attempt = 0;
        UnityWebRequest req = null;

        // Uses the same retry rule as CheckForUpdates: three attempts, two seconds apart, retried
        // only on connection or protocol errors.
        while (attempt < maxRetries)
        {
            req?.Dispose();
            req = UnityWebRequest.Get(updaterVersionUrl);
            yield return req.SendWebRequest();

            if (req.result != UnityWebRequest.Result.ConnectionError && req.result != UnityWebRequest.Result.ProtocolError)
                break;

            attempt++;
            Debug.LogWarning($"[Updater] Attempt {attempt} failed: {req.error}");
            yield return new WaitForSeconds(2f);
        }

        if (req == null || req.result != UnityWebRequest.Result.Success)
        {
            Debug.LogWarning("[Updater] Could not connect after retries.");
            req?.Dispose();
            onUpdaterUpdated?.Invoke(false);
            yield break;
        }

        string responseText = req.downloadHandler.text;
        req.Dispose();
        UpdaterVersionResponse response = null;

        // JsonUtility throws on malformed JSON, and the catch turns that into a false result.
        try
        {
            response = JsonUtility.FromJson<UpdaterVersionResponse>(responseText);
        }
        catch (Exception e)
        {
            Debug.LogError("[Updater] Failed to parse response: " + e.Message);
            onUpdaterUpdated?.Invoke(false);
            yield break;
        }

        if (response == null || string.IsNullOrEmpty(response.version))
        {
            Debug.LogError("[Updater] Invalid version response.");
            onUpdaterUpdated?.Invoke(false);
            yield break;
        }

        string latestVersion = response.version;
        string downloadUrl = "";

        // --- OS-specific download link ---
        if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.Windows)
        {
            downloadUrl = response.windows_link;
        }
        else if (SystemInfo.operatingSystemFamily == OperatingSystemFamily.MacOSX)
        {
            downloadUrl = response.mac_link;
        }
        else
        {
            Debug.LogError("[Updater] Unsupported platform for updater.");
            onUpdaterUpdated?.Invoke(false);
            yield break;
        }


        // --- Determine if it's an actual update ---
        string currentVersion = string.IsNullOrEmpty(LocalUpdaterVersion)
            ? PlayerPrefs.GetString(UpdaterVersionKey, "1.0.0")
            : LocalUpdaterVersion;

        if (CompareVersions(latestVersion, currentVersion) > 0)
        {
            Debug.Log($"[Updater] Found new updater: {currentVersion} → {latestVersion}");

            FindFirstObjectByType<MessagePromptScript>()?.SendPrompt("Updating DrainPlan Updater...", true, true);

            bool launchSucceeded = false;
            // Waits for the download and relaunch; the callback sets launchSucceeded before this
            // yield returns.
            yield return StartCoroutine(DownloadAndReplaceUpdater(downloadUrl, latestVersion, success => launchSucceeded = success));

            if (launchSucceeded)
            {
                // Only mark successful if updater actually relaunched
                PlayerPrefs.SetInt("UpdaterJustUpdated", 1);
                PlayerPrefs.Save();

                onUpdaterUpdated?.Invoke(true);
            }
            else
            {
                // Launch failed or was canceled
                Debug.LogWarning("[Updater] Launch failed or was canceled by user. Continuing with normal update flow.");
                ProgressPrompt.SafeHide();
                onUpdaterUpdated?.Invoke(false);
            }

            yield break; // always end here
        }
        else
        {
            Debug.Log("[Updater] Already up to date.");
        }

        // Reached only when the updater is already current.
        onUpdaterUpdated?.Invoke(false);
    }
    private IEnumerator DownloadAndReplaceUpdater(string url, string newVersion, System.Action<bool> onComplete)
    {
        if (Application.isEditor)
        {
            Debug.Log("[Updater] Skipping updater download in Editor.");
            onComplete?.Invoke(false);
            yield break;
        }

        // Written to the temporary cache folder. PerformUpdaterReplacement in the relaunched
        // instance reads the same path, so both paths must agree.
        string updaterZipPath = Path.Combine(Application.temporaryCachePath, "UpdaterUpdate.zip");

        using (UnityWebRequest req = UnityWebRequest.Get(url))
        {
            req.downloadHandler = new DownloadHandlerBuffer();
            // Not yielded on, so the loop below can report progress each frame while the request
            // runs.
            req.SendWebRequest();

            ProgressPrompt.SafeShow("Updating Updater...", 0f, "Downloading...");

            // Progress from 0 to 1 is shown as a rounded percentage, for example 0.456 as 46%.
            while (!req.isDone)
            {
                ProgressPrompt.SafeUpdate(req.downloadProgress,
                    $"Downloading... ({Mathf.RoundToInt(req.downloadProgress * 100f)}%)");
                yield return null;
            }

            if (req.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("[Updater] Download failed: " + req.error);
                ProgressPrompt.SafeUpdate(0f, "Download failed.");
                onComplete?.Invoke(false);
                yield break;
            }

            // The buffer handler holds the whole download in memory before this write.
            File.WriteAllBytes(updaterZipPath, req.downloadHandler.data);
            Debug.Log("[Updater] Zip file saved to: " + updaterZipPath);
            ProgressPrompt.SafeUpdate(1f, "Download complete!");
        }

        yield return new WaitForSeconds(0.5f);

        // --- Relaunch with admin privileges ---
        ProcessStartInfo info = new ProcessStartInfo
        {
            FileName = Process.GetCurrentProcess().MainModule.FileName,
            Arguments = "--update-updater",
            UseShellExecute = true,
            Verb = "runas"
        };

        // A flag is used so the wait and cleanup can run outside the catch, because C# does not
        // allow yield inside a catch block.
        bool launchFailed = false;
        try
        {
            // Relaunches this same executable with --update-updater, which sends Start into
            // PerformUpdaterReplacement. UseShellExecute is true because the runas verb takes
            // effect only through the shell.
            System.Diagnostics.Process.Start(info);
        }
        catch (System.Exception e)
        {
            Debug.LogError("[Updater] Failed to relaunch with admin: " + e.Message);
            ProgressPrompt.SafeUpdate(0f, "Permission denied. Update could not continue.");
            launchFailed = true;
        }

        if (launchFailed)
        {
            yield return new WaitForSeconds(2f);
            ProgressPrompt.SafeHide();
            onComplete?.Invoke(false);
            yield break;
        }

        // ✅ Save version and flag *only when successfully relaunching*
        PlayerPrefs.SetString(UpdaterVersionKey, newVersion);
        // The version is stored before the replacement actually runs. If extraction throws,
        // PerformUpdaterReplacement deletes both keys, so the next start checks again.
        PlayerPrefs.SetInt("UpdaterJustUpdated", 1);
        PlayerPrefs.Save();

        ProgressPrompt.SafeUpdate(1f, "Restarting to apply update...");
        yield return new WaitForSeconds(1f);

        onComplete?.Invoke(true);
        // Quits after reporting success; the relaunched instance carries on with the replacement.
        Application.Quit();
    }

    private void PerformUpdaterReplacement()
    {
        try
        {
            // --- Handle the updater zip (Windows: Updater beside the executable; Mac: Updater.app in the data folder) ---
            string updaterZipPath = Path.Combine(Application.temporaryCachePath, "UpdaterUpdate.zip");

            // Without the zip, this returns before the relaunch at the end, and the instance stays
            // open with the normal startup skipped.
            if (!File.Exists(updaterZipPath))
            {
                Debug.LogError("[Updater] Missing zip file: " + updaterZipPath);
                return;
            }

            string drainPlanDirectory = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            // macOS replaces Updater.app under the data folder, and other platforms replace the
            // Updater folder beside the executable, matching the paths Start uses to find the
            // updater.
            string updaterFolder = SystemInfo.operatingSystemFamily == OperatingSystemFamily.MacOSX
                ? Path.Combine(Application.dataPath, "Updater.app")
                : Path.Combine(drainPlanDirectory, "Updater");

            // Only remove the Updater folder now
            if (Directory.Exists(updaterFolder))
                Directory.Delete(updaterFolder, true);

            ZipFile.ExtractToDirectory(updaterZipPath, updaterFolder);
            // The zip is deleted only after a successful extraction; on failure it stays in the
            // cache.
            File.Delete(updaterZipPath);

            Debug.Log("[Updater] Updater successfully replaced (Windows).");
        }
        catch (System.Exception e)
        {
            Debug.LogError("[Updater] Replacement failed: " + e);

            // Not replaced: the next start checks for the updater again and claims no success
            PlayerPrefs.DeleteKey(UpdaterVersionKey);
            PlayerPrefs.DeleteKey("UpdaterJustUpdated");
            PlayerPrefs.Save();
        }

        // Runs after a success or a caught failure; only the missing-zip return skips it.
        RelaunchDrainPlanAfterUpdate();
    }

    private void RelaunchDrainPlanAfterUpdate()
    {
        // Starts a new elevated instance of the same executable with no arguments, so it takes the
        // normal startup path and can show the UpdaterJustUpdated confirmation.
        string drainPlanPath = Process.GetCurrentProcess().MainModule.FileName;
        string drainPlanDirectory = Path.GetDirectoryName(drainPlanPath);

        ProcessStartInfo info = new ProcessStartInfo
        {
            FileName = drainPlanPath,
            WorkingDirectory = drainPlanDirectory,
            UseShellExecute = true,
            Verb = "runas",
            Arguments = ""
        };

        try
        {
            // A failed start is only logged, and the call to KillAfterDelay below runs either way.
            System.Diagnostics.Process.Start(info);
        }
        catch (System.Exception e)
        {
            Debug.LogError("[Updater] Relaunch failed: " + e);
        }

        // menuManager was found at the top of Start, before the branch that leads here, so it is
        // set on this path.
        menuManager.StartCoroutine(menuManager.KillAfterDelay(1.5f));
    }
}
