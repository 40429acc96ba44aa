/*
 * Gates the application behind a license key bound to this device. The key, device identifier,
 * activation date, next validation date and plan type are kept in PlayerPrefs. On Start it reads
 * those prefs and locks, unlocks, or runs a routine server check once the next validation date has
 * arrived. Activation runs from the input field through ValidateLicenseKey and PostLicenseKey to
 * HandleLicenseKeyResponse, which writes the prefs and unlocks. Routine checks run through
 * CheckLicenseKeyValidity and PostCheckLicenseKey to HandleLicenseCheckResponse, which moves the
 * next date forward. LockSoftware deletes every license pref, so after any lock the key must be
 * entered again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using System;
using System.Text;
using UnityEngine.UI;
using System.Linq.Expressions;

/// <summary>
/// isActive is the public flag for the licensed state, and the UI objects below are toggled to
/// match it.
/// </summary>
public class LicenseManager : MonoBehaviour
{
    // Define a list of date formats to handle both US and UK formats
    private readonly string[] _dateFormats = { "dd/MM/yy", "dd/MM/yyyy", "dd/MM/yyyy HH:mm:ss", "M/d/yyyy h:mm:ss tt", "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss" };
    /// <summary>
    /// Dates are written and strictly parsed with the invariant culture, so a stored "dd/MM/yy"
    /// string reads back the same whatever the machine's locale.
    /// </summary>
    private readonly System.Globalization.CultureInfo invariantCulture = System.Globalization.CultureInfo.InvariantCulture;


    /// <summary>
    /// Set true only by UnlockSoftware and false only by LockSoftware.
    /// </summary>
    public bool isActive;

    /// <summary>
    /// Start requires the first four keys and treats the plan type as optional; LockSoftware and
    /// ClearLicensePrefs delete all five.
    /// </summary>
    private const string LicenseKeyPlayerPrefsKey = "LicenseKey";
    private const string UniqueIdentifierPlayerPrefsKey = "UniqueIdentifier";
    private const string ActivationDatePlayerPrefsKey = "ActivationDate";
    private const string NextValidationDatePlayerPrefsKey = "NextValidationDate";
    private const string LicenseTypePlayerPrefsKey = "LicenseType";

    private string storedLicenseKey;
    private string storedUniqueIdentifier;
    private DateTime activationDate;
    /// <summary>
    /// Loaded from prefs in Start, or recomputed as today plus one month or year after a successful
    /// activation or check.
    /// </summary>
    public DateTime nextValidationDate;

    [Header("UI References")]
    public GameObject LicenseKeyPrompt;
    public GameObject CheckingLicensePrompt;
    public GameObject NoInternetUI;
    public GameObject LoadingIcon;
    public TextMeshProUGUI CheckResponse;
    public GameObject ActivateMenu;
    public GameObject logo;
    public GameObject checkCloseButton;

    [Header("No Internet Fields")]
    public GameObject NIresponse;
    public GameObject Loading;
    public GameObject CheckButton;

    [Header("Text Fields")]
    public TextMeshProUGUI responseText;
    public TMP_InputField licenseKeyInput;
    public TextMeshProUGUI licenseKeyStatus;

    /// <summary>
    /// Both endpoints take the same JSON body; the first handles activation and the second the
    /// routine check.
    /// </summary>
    private string firebaseFunctionUrl = "https://licensing.example/validateLicense";
    private string checkingFunctionUrl = "https://licensing.example/CheckLicenseKeyValidity";

    private MessagePromptScript prompt;

    /// <summary>
    /// While true, HandleLicenseKeyInputFormat returns immediately, so pasted text is not regrouped
    /// in the same frame.
    /// </summary>
    private bool isPasting = false;
    /// <summary>
    /// Four groups of four characters plus three dashes, e.g. ABCD-EFGH-IJKL-MNOP, is 19
    /// characters.
    /// </summary>
    private const int MaxLength = 19;

    private void Start()
    {
        // Logs the prefs before any branch below can wipe them through LockSoftware.
        LogAllPlayerPrefs();

        LicenseKeyPrompt.SetActive(false);
        CheckingLicensePrompt.SetActive(false);
        checkCloseButton.SetActive(false);

        // May be null, which is why later calls use ?.
        prompt = FindFirstObjectByType<MessagePromptScript>();

        // 1) Check that all four PlayerPrefs keys exist
        if (PlayerPrefs.HasKey(LicenseKeyPlayerPrefsKey) &&
            PlayerPrefs.HasKey(UniqueIdentifierPlayerPrefsKey) &&
            PlayerPrefs.HasKey(ActivationDatePlayerPrefsKey) &&
            PlayerPrefs.HasKey(NextValidationDatePlayerPrefsKey))
        {
            // Load raw strings
            storedLicenseKey    = PlayerPrefs.GetString(LicenseKeyPlayerPrefsKey);
            storedUniqueIdentifier = PlayerPrefs.GetString(UniqueIdentifierPlayerPrefsKey);

            // Always start hidden
            ActivateMenu.SetActive(false);
            NoInternetUI.SetActive(false);
            NIresponse.SetActive(false);
            CheckButton.SetActive(false);

            // 2a) No key stored → lock / prompt
            if (string.IsNullOrEmpty(storedLicenseKey))
            {
                Debug.LogWarning("[LicenseManager] No key stored → LockSoftware()");
                LockSoftware();
                return;
            }

            // 2b) Device mismatch → lock
            if (storedUniqueIdentifier != SystemInfo.deviceUniqueIdentifier)
            {
                // Prefs carried over from another device fail this comparison and are wiped by
                // LockSoftware.
                Debug.LogWarning("[LicenseManager] Device ID mismatch → LockSoftware()");
                licenseKeyStatus.text = "License doesn't match this device.";
                LockSoftware();
                return;
            }

            // 3) Read and parse raw dates
            string actDateString = PlayerPrefs.GetString(ActivationDatePlayerPrefsKey);
            string nextDateString = PlayerPrefs.GetString(NextValidationDatePlayerPrefsKey);

            // A bad activation date only logs a warning and startup continues; only the next
            // validation date is required.
            if (!TryParseStoredDate(actDateString, out activationDate))
            {
                Debug.LogWarning($"[LicenseManager] Could not parse ActivationDate '{actDateString}'.");
            }

            if (!TryParseStoredDate(nextDateString, out nextValidationDate))
            {
                // An unreadable next date locks and wipes the prefs, forcing the key to be entered
                // again.
                Debug.LogError($"[LicenseManager] Could not parse NextValidationDate '{nextDateString}' → LockSoftware()");
                LockSoftware();
                return;
            }

            // 4) Show the stored next-validation date:
            licenseKeyStatus.text = $"Licensed Version. Next Validation: {nextValidationDate:dd/MM/yy}";
            Debug.Log($"[LicenseManager] Next validation: {nextValidationDate:D}");

            // 5) Compare by date only
            if (DateTime.Today >= nextValidationDate)
            {
                Debug.Log("[LicenseManager] Today ≥ NextValidationDate → CheckLicenseKeyValidity()");
                CheckLicenseKeyValidity();
            }
            else
            {
                Debug.Log("[LicenseManager] NextValidationDate in future → UnlockSoftware()");
                UnlockSoftware();
            }
        }
        else
        {
            // 1a) Missing any prefs → lock and AUTO-SHOW the entry prompt
            Debug.LogWarning("[LicenseManager] Missing prefs → LockSoftware()");
            // Passing true shows ActivateMenu so the user can enter a key at once.
            LockSoftware(showActiveMenu: true);
        }
    }

    // Helper: Try to parse with both US & UK formats (including AM/PM):
    private bool TryParseStoredDate(string dateString, out DateTime result)
    {
        // First, parse strictly against your saved formats:
        if (DateTime.TryParseExact(
                dateString,
                _dateFormats,
                invariantCulture,
                System.Globalization.DateTimeStyles.AllowWhiteSpaces,
                out result))
        {
            return true;
        }

        // If that fails, fall back to a generic parse that also handles AM/PM, etc.
        if (DateTime.TryParse(
                dateString,
                System.Globalization.CultureInfo.CurrentCulture,
                System.Globalization.DateTimeStyles.AllowWhiteSpaces,
                out result))
        {
            // The exact formats are tried first, in array order, so a day-first pattern wins for
            // ambiguous strings; after that, the current culture and then the invariant culture
            // get a looser parse.
            return true;
        }

        // As a last resort, try invariant culture:
        if (DateTime.TryParse(
                dateString,
                invariantCulture,
                System.Globalization.DateTimeStyles.AllowWhiteSpaces,
                out result))
        {
            return true;
        }

        // On total failure the out value is reset to DateTime's default.
        result = default(DateTime);
        return false;
    }

    void LogAllPlayerPrefs()
    {
        Debug.Log("Logging all LicenseManager PlayerPrefs:");
        foreach (var key in new[] {
            LicenseKeyPlayerPrefsKey,
            UniqueIdentifierPlayerPrefsKey,
            ActivationDatePlayerPrefsKey,
            NextValidationDatePlayerPrefsKey,
            LicenseTypePlayerPrefsKey
        })
        {
            // The key's value is masked in the log, while the other four values are printed as
            // stored.
            string value = key == LicenseKeyPlayerPrefsKey ? "(hidden)" : PlayerPrefs.GetString(key);
            Debug.Log(PlayerPrefs.HasKey(key) ? $"{key} = {value}" : $"{key} not found.");
        }
    }

    void Update()
    {
        // Keyboard shortcuts are handled only while the key prompt is visible.
        if (LicenseKeyPrompt.activeSelf)
        {
            // V pressed this frame with either Control or either Command key held counts as a
            // paste.
            if (licenseKeyInput.isFocused && Input.GetKeyDown(KeyCode.V)) // Detect paste action
            {
                if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) ||
                    Input.GetKey(KeyCode.LeftCommand) || Input.GetKey(KeyCode.RightCommand))
                {
                    HandlePasteInput();
                }
            }

            // Return submits only non-empty text; ValidateLicenseKey still rejects a key of the
            // wrong length.
            if (Input.GetKeyDown(KeyCode.Return) && !string.IsNullOrEmpty(licenseKeyInput.text))
            {
                ValidateLicenseKey();
            }
        }
    }

    public void ValidateLicenseKey()
    {
        // FormatLicenseKey returns empty unless the regrouped key is exactly 19 characters.
        string licenseKey = FormatLicenseKey(licenseKeyInput.text);
        if (string.IsNullOrEmpty(licenseKey))
        {
            responseText.text = "Please enter a valid license key...";
            return;
        }

        if (HasInternetConnection())
        {
            // The current device identifier is sent along with the key.
            StartCoroutine(PostLicenseKey(licenseKey, SystemInfo.deviceUniqueIdentifier));
        }
        else
        {
            responseText.text = "No internet connection.";
            Debug.LogWarning("[LicenseManager] No internet connection.");
        }
    }

    private string FormatLicenseKey(string input)
    {
        // Example: "abcd efgh-ijkl mnop" becomes "ABCDEFGH-IJKLMNOP", then 16 characters without
        // dashes; a dash goes before indexes 4, 8 and 12, giving "ABCD-EFGH-IJKL-MNOP", length 19,
        // which is accepted. With 15 characters the result is 18 long and returns empty; only the
        // length is checked, not the characters.
        input = input.Replace(" ", "").ToUpper();
        string cleanedInput = input.Replace("-", "");

        StringBuilder formattedKey = new StringBuilder();
        for (int i = 0; i < cleanedInput.Length; i++)
        {
            if (i > 0 && i % 4 == 0)
            {
                formattedKey.Append('-');
            }
            formattedKey.Append(cleanedInput[i]);
        }

        if (formattedKey.Length != MaxLength)
        {
            return string.Empty;
        }

        return formattedKey.ToString();
    }

    private static string EscapeJson(string value)
    {
        // Backslashes are escaped before quotes, so the backslashes added for quotes are not
        // doubled again; null becomes empty.
        return value == null ? string.Empty : value.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }

    IEnumerator PostLicenseKey(string licenseKey, string deviceUniqueIdentifier)
    {
        // Body shape: {"licenseKey":"…","uniqueIdentifier":"…"}.
        string jsonData = "{\"licenseKey\":\"" + EscapeJson(licenseKey) + "\",\"uniqueIdentifier\":\"" + EscapeJson(deviceUniqueIdentifier) + "\"}";
        UnityWebRequest www = new UnityWebRequest(firebaseFunctionUrl, "POST")
        {
            uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(jsonData)),
            downloadHandler = new DownloadHandlerBuffer()
        };
        www.SetRequestHeader("Content-Type", "application/json");

        yield return www.SendWebRequest();

        // A 404 gets its own message; every other failure, including connection errors, shows the
        // generic invalid text.
        if (www.result != UnityWebRequest.Result.Success)
        {
            // Handle the specific 404 from the server
            if (www.responseCode == 404)
            {
                responseText.text = "License Key Not Found.";
            }
            else
            {
                responseText.text = "Invalid License Key.";
            }
            Debug.LogError("[LicenseManager] Error sending license key: " + www.error);
        }
        else
        {
            HandleLicenseKeyResponse(www.downloadHandler.text);
        }
    }

    void HandleLicenseKeyResponse(string response)
    {
        LoadingIcon.SetActive(false);
        CheckingLicensePrompt.SetActive(false);

        // The body is classified by case-insensitive substring. Success is tested first, then "not
        // found", then "not available", so a body matching several phrases takes the earliest.
        if (response.IndexOf("Validated Successfully", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            // 1) Sanitize key
            string sanitizedLicenseKey = FormatLicenseKey(licenseKeyInput.text);

            // 2) Save base prefs
            PlayerPrefs.SetString(LicenseKeyPlayerPrefsKey, sanitizedLicenseKey);
            PlayerPrefs.SetString(UniqueIdentifierPlayerPrefsKey, SystemInfo.deviceUniqueIdentifier);
            PlayerPrefs.SetString(
                ActivationDatePlayerPrefsKey,
                DateTime.Now.ToString("dd/MM/yy", invariantCulture)
            );

            // 3) Determine plan type from backend response
            bool isMonthly = response.IndexOf("Monthly", StringComparison.OrdinalIgnoreCase) >= 0;
            PlayerPrefs.SetString(LicenseTypePlayerPrefsKey, isMonthly ? "Monthly" : "Yearly");

            // 4) Compute next validation based on plan, using date-only to avoid DST issues
            nextValidationDate = isMonthly
                ? DateTime.Today.AddMonths(1)
                : DateTime.Today.AddYears(1);

            // 5) Save & display
            string formattedNext = nextValidationDate.ToString("dd/MM/yy", invariantCulture);
            PlayerPrefs.SetString(NextValidationDatePlayerPrefsKey, formattedNext);
            PlayerPrefs.Save();

            licenseKeyStatus.text = "Licensed Version. Next Validation: " + formattedNext;
            prompt?.SendPrompt("License Key Activated!", false, true);
            // UnlockSoftware replaces the status text set just above with its own revalidation
            // line.
            UnlockSoftware();
        }
        else if (response.IndexOf("not found", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            responseText.text = "License key not found.";
        }
        else if (response.IndexOf("not available", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            responseText.text = "License key already in use.";
        }
        else
        {
            responseText.text = "Invalid License Key!";
        }
    }

    /// <summary>
    /// Clears any earlier no-internet UI and shows the checking prompt. HasInternetConnection
    /// reports only the platform's reachability, not contact with the server.
    /// </summary>
    void CheckLicenseKeyValidity()
    {
        Debug.Log("[LicenseManager] CheckLicenseKeyValidity() called");
        NoInternetUI.SetActive(false);
        NIresponse.SetActive(false);
        CheckButton.SetActive(false);

        CheckingLicensePrompt.SetActive(true);
        LoadingIcon.SetActive(true);

        if (HasInternetConnection())
        {
            StartCoroutine(PostCheckLicenseKey(storedLicenseKey, storedUniqueIdentifier));
        }
        else
        {
            StartCoroutine(HandleNoInternetDuringCheck());
        }
    }

    /// <summary>
    /// isActive and the prefs are left as they are, so the stored license survives and
    /// RetryInternet or the next start can check again.
    /// </summary>
    private IEnumerator HandleNoInternetDuringCheck()
    {
        // Wait a few seconds so the loader is visible
        yield return new WaitForSeconds(2f);

        // Hide the checking prompt
        CheckingLicensePrompt.SetActive(false);
        LoadingIcon.SetActive(false);

        // Show the “No Internet” UI/icon
        NoInternetUI.SetActive(true);
        Loading.SetActive(false);
        NIresponse.SetActive(true);
        licenseKeyStatus.text = "License Check!\nNo internet...";
        // Enable the retry button
        CheckButton.SetActive(true);
    }

    IEnumerator PostCheckLicenseKey(string licenseKey, string deviceUniqueIdentifier)
    {
        CheckingLicensePrompt.SetActive(true);
        LoadingIcon.SetActive(true);
        // TextMeshPro rich-text markup; the leading newlines push the message down inside the
        // prompt.
        CheckResponse.text = "\n\n\n\n<size=120%><b><color=#4A90E2>Validating your license…</color></b></size>";

        string jsonData = "{\"licenseKey\":\"" + EscapeJson(licenseKey) + "\",\"uniqueIdentifier\":\"" + EscapeJson(deviceUniqueIdentifier) + "\"}";
        UnityWebRequest www = new UnityWebRequest(checkingFunctionUrl, "POST")
        {
            uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(jsonData)),
            downloadHandler = new DownloadHandlerBuffer()
        };
        www.SetRequestHeader("Content-Type", "application/json");

        yield return www.SendWebRequest();

        // The extra two-second wait keeps the loader visible after a fast reply.
        yield return new WaitForSeconds(2f);

        LoadingIcon.SetActive(false);

        if (www.result == UnityWebRequest.Result.Success)
        {
            HandleLicenseCheckResponse(www.downloadHandler.text);
        }
        else
        {
            // A) No‐connection
            if (www.responseCode == 0)
            {
                Debug.LogWarning("[LicenseManager] Lost connection during check");
                CheckingLicensePrompt.SetActive(false);
                NoInternetUI.SetActive(true);
                Loading.SetActive(false);
                NIresponse.SetActive(true);
                licenseKeyStatus.text = "License Check!\nNo internet...";
                CheckButton.SetActive(true);
            }
            else
            {
                // B) Server returned 404 ⇒ key not found
                if (www.responseCode == 404)
                {
                    CheckResponse.text = "<size=120%><b><color=#FF7F7F>License key not found.</color></b></size>\nPlease check your key and try again.";
                }
                // C) Server returned 403 ⇒ wrong device ID
                else if (www.responseCode == 403)
                {
                    CheckResponse.text = "<size=120%><b><color=#FFB347>This license key is not assigned to this computer.</color></b></size>\nOne license per computer only.\nContact <b>info@licensing.example</b> for assistance.";
                }
                else
                {
                    CheckResponse.text = "<size=120%><b><color=#7F8C8D>Couldn’t verify license.</color></b></size>\nFor help, contact <b>info@licensing.example</b>.";
                }

                Debug.LogError($"[LicenseManager] Routine check FAILURE: HTTP/{www.responseCode}");
                checkCloseButton.SetActive(true);
                LockSoftware(false);
            }
        }
    }

    void HandleLicenseCheckResponse(string response)
    {
        LoadingIcon.SetActive(false);
        CheckingLicensePrompt.SetActive(false);

        if (response.IndexOf("validated successfully", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            // We already know what “Plan Type” is in PlayerPrefs. Load that first:
            string planType = PlayerPrefs.GetString(LicenseTypePlayerPrefsKey, "Monthly");

            if (planType == "Monthly")
                nextValidationDate = DateTime.Today.AddMonths(1);
            else
                nextValidationDate = DateTime.Today.AddYears(1);

            // Now write out only NextValidationDate (dd/MM/yy):
            string formattedNextDate = nextValidationDate.ToString("dd/MM/yy", invariantCulture);
            // Only the next validation date is rewritten; the key, identifier and activation date
            // stay as stored.
            PlayerPrefs.SetString(NextValidationDatePlayerPrefsKey, formattedNextDate);
            PlayerPrefs.Save();

            licenseKeyStatus.text = "Licensed Version. Next Validation: " + formattedNextDate;
            prompt?.SendPrompt("License still valid! Next on: " + formattedNextDate, false, true);
        }
        else
        {
            // A successful HTTP reply without the success phrase also locks.
            CheckResponse.text = "<size=120%><b><color=#FF7F7F>License key invalid.</color></b></size>";
            LockSoftware(false);
        }
    }

    /// <summary>
    /// Hides all retry UI and tests reachability again. If it is still missing, the same
    /// no-internet UI is restored; otherwise the request starts directly, without going through
    /// CheckLicenseKeyValidity.
    /// </summary>
    public void RetryInternet()
    {
        NoInternetUI.SetActive(false);
        NIresponse.SetActive(false);
        CheckButton.SetActive(false);
        Loading.SetActive(false);
        
        if (!HasInternetConnection())
        {
            Debug.LogWarning("[LicenseManager] RetryInternet: still no connection");
            NoInternetUI.SetActive(true);
            Loading.SetActive(false);
            NIresponse.SetActive(true);
            licenseKeyStatus.text = "License Check!\nNo internet...";
            CheckButton.SetActive(true);
            return;
        }
        CheckingLicensePrompt.SetActive(true);
        LoadingIcon.SetActive(true);
        CheckResponse.text = "\n\n\n\n<size=120%><b><color=#4A90E2>Validating your license…</color></b></size>";
        StartCoroutine(PostCheckLicenseKey(storedLicenseKey, storedUniqueIdentifier));
    }

    IEnumerator RecheckInternet()
    {
        // Waits two seconds, then restarts the full check through CheckLicenseKeyValidity.
        yield return new WaitForSeconds(2f);
        CheckLicenseKeyValidity();
    }

    public void HandlePasteInput()
    {
        // The flag is raised before the clipboard text is written and cleared at end of frame, so
        // HandleLicenseKeyInputFormat skips the pasted value.
        isPasting = true; 
        licenseKeyInput.text = GUIUtility.systemCopyBuffer;

        // The raw clipboard text is cut to 19 characters, so a 16-character key without dashes
        // fits whole.
        if (licenseKeyInput.text.Length > MaxLength)
        {
            licenseKeyInput.text = licenseKeyInput.text.Substring(0, MaxLength);
        }

        StartCoroutine(ResetPastingFlag());
    }

    IEnumerator ResetPastingFlag()
    {
        yield return new WaitForEndOfFrame();
        isPasting = false; 
    }

    public void HandleLicenseKeyInputFormat()
    {
        if (isPasting) return;

        string input = licenseKeyInput.text;
        // The text is cut to 19 characters, stripped of dashes and regrouped in fours: typing
        // "ABCDE" becomes "ABCD-E". Case and spaces are left alone here; FormatLicenseKey handles
        // them on submit.
        if (input.Length > MaxLength)
        {
            input = input.Substring(0, MaxLength);
        }

        string cleanedInput = input.Replace("-", "");
        StringBuilder formattedKey = new StringBuilder();

        for (int i = 0; i < cleanedInput.Length; i++)
        {
            if (i > 0 && i % 4 == 0)
            {
                formattedKey.Append('-');
            }
            formattedKey.Append(cleanedInput[i]);
        }

        licenseKeyInput.text = formattedKey.ToString();

        // Example: typing E after "ABCD" leaves the caret at 5 and the formatted length at 6;
        // since 5 ≥ 5, the caret moves to 6, after the dash. The move waits until end of frame.
        if (licenseKeyInput.caretPosition >= formattedKey.Length - 1)
        {
            StartCoroutine(SetCaretPositionAfterDelay(formattedKey.Length));
        }
    }

    IEnumerator SetCaretPositionAfterDelay(int position)
    {
        yield return new WaitForEndOfFrame();
        licenseKeyInput.caretPosition = position;
    }

    void UnlockSoftware()
    {
        Debug.Log("[LicenseManager] UnlockSoftware() called");
        // Sets the licensed flag, shows the logo, and hides both the key prompt and the activate
        // menu.
        isActive = true;
        logo.SetActive(true);
        licenseKeyStatus.text = $"Licensed Version\nRevalidating on: {nextValidationDate:dd/MM/yy}";
        LicenseKeyPrompt.SetActive(false);
        ActivateMenu.SetActive(false);
    }

    /// <summary>
    /// Deletes all five prefs and saves immediately. With showActiveMenu false, ActivateMenu is
    /// left in its current state rather than hidden.
    /// </summary>
    private void LockSoftware(bool showActiveMenu = true)
    {
        // Wipe out any stored license info
        PlayerPrefs.DeleteKey(LicenseKeyPlayerPrefsKey);
        PlayerPrefs.DeleteKey(UniqueIdentifierPlayerPrefsKey);
        PlayerPrefs.DeleteKey(ActivationDatePlayerPrefsKey);
        PlayerPrefs.DeleteKey(NextValidationDatePlayerPrefsKey);
        PlayerPrefs.DeleteKey(LicenseTypePlayerPrefsKey);
        PlayerPrefs.Save();

        isActive = false;
        logo.SetActive(false);

        if (showActiveMenu)
            ActivateMenu.SetActive(true);
    }
    
    private bool HasInternetConnection()
    {
        // True unless the platform reports the network as unreachable.
        return Application.internetReachability != NetworkReachability.NotReachable;
    }

    /// <summary>
    /// An editor context-menu helper. It sets the activation and next validation dates to today, so
    /// the next Start goes straight to a routine check; the key, identifier and plan are written
    /// only when missing.
    /// </summary>
    [ContextMenu("Check Today")]
    void SeedRoutineCheckPrefs()
    {
        if (!PlayerPrefs.HasKey(LicenseKeyPlayerPrefsKey))
            PlayerPrefs.SetString(LicenseKeyPlayerPrefsKey, "XXXX-XXXX-XXXX-XXXX");

        if (!PlayerPrefs.HasKey(UniqueIdentifierPlayerPrefsKey))
            PlayerPrefs.SetString(UniqueIdentifierPlayerPrefsKey, SystemInfo.deviceUniqueIdentifier);

        // Preserve whatever existing plan type we have, or fall back Monthly
        if (!PlayerPrefs.HasKey(LicenseTypePlayerPrefsKey))
            PlayerPrefs.SetString(LicenseTypePlayerPrefsKey, "Monthly");

        // Simulate “activation” as today:
        PlayerPrefs.SetString(
            ActivationDatePlayerPrefsKey,
            DateTime.Now.ToString("dd/MM/yy", invariantCulture)
        );
        // Then NextValidationDate also = today (to force a check now)
        PlayerPrefs.SetString(
            NextValidationDatePlayerPrefsKey,
            DateTime.Now.ToString("dd/MM/yy", invariantCulture)
        );

        PlayerPrefs.Save();
        Debug.Log("[Test] Seeded CHECK-TODAY prefs (preserved existing plan type and key)");
    }

    [ContextMenu("Clear License Prefs Only")]
    void ClearLicensePrefs()
    {
        // Removes the same five prefs as LockSoftware but leaves isActive and the UI untouched.
        PlayerPrefs.DeleteKey(LicenseKeyPlayerPrefsKey);
        PlayerPrefs.DeleteKey(UniqueIdentifierPlayerPrefsKey);
        PlayerPrefs.DeleteKey(ActivationDatePlayerPrefsKey);
        PlayerPrefs.DeleteKey(NextValidationDatePlayerPrefsKey);
        PlayerPrefs.DeleteKey(LicenseTypePlayerPrefsKey);
        PlayerPrefs.Save();
        Debug.Log("[Test] Cleared only license PlayerPrefs");
    }
}
