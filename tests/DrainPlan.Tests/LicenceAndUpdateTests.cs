/*
 * Runs the player against LicenseServer and UpdateServer started in-process. UnityWebRequest's
 * HostMap points the licence and update host names at them, or at a closed loopback address when
 * no releases file is given. Licence tests seed PlayerPrefs under a fresh data root, or type a
 * key, then assert on what the scene shows and what stays stored. The update tests also start the
 * player as a separate process, handing it the data root and host map through DRAINPLAN_DATA and
 * DRAINPLAN_HOSTS. Call invokes private methods directly for the key, date and version rules.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using DrainPlanPlayer;
using DrainPlanStandIns;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using UnityEngine.Networking;
using UnityStandIn;
using Xunit;

// The licence and the updates through the player's scene, against the stand-in servers on loopback, and the
// rules they rest on. The licence server refuses every key: nothing here gets past the licence check.
[Collection("Player")]
public class LicenceAndUpdateTests
{
    /// <summary>
    /// A newer program release with one new feature and one bug fix, and an updater version. The
    /// update test expects notes built from the two values.
    /// </summary>
    private const string Releases = "{\"windows\":{\"latestVersion\":\"1.1.0\",\"directDownloadLink\":\"https://updates.example/downloads/DrainPlan-1.1.0.zip\"},"
        + "\"releaseNotes\":{\"new_features\":[{\"feature\":\"f\",\"value\":\"Road kerbs.\"}],\"bug_fixes\":[{\"feature\":\"b\",\"value\":\"Autosave fix.\"}]},"
        + "\"updater\":{\"version\":\"1.0.0\",\"windows_link\":\"https://updates.example/downloads/DrainPlanUpdater-1.0.0.zip\"}}";

    // Both servers on free loopback ports (a null releases file: both hosts point at a closed port), the hosts mapped.
    private sealed class Servers : IDisposable
    {
        private readonly WebApplication licence;
        private readonly WebApplication updates;
        /// <summary>
        /// Pairs of "name=address" joined by commas, handed to a player process through
        /// DRAINPLAN_HOSTS.
        /// </summary>
        public readonly string Hosts;

        public Servers(string releasesFile)
        {
            // With no releases file neither server starts, so both fields stay null and Address
            // returns the closed address.
            if (releasesFile != null)
            {
                // Port 0 lets the system pick a free port. Address reads the chosen one back from
                // the app's URLs.
                licence = LicenseServer.Start(0);
                updates = UpdateServer.Start(0, releasesFile);
            }
            Hosts = "licensing.example=" + Address(licence) + ",updates.example=" + Address(updates);
            // HostMap is static and shared by every request in this process, so writes and
            // removals take its lock.
            lock (UnityWebRequest.HostMap)
            {
                UnityWebRequest.HostMap["licensing.example"] = Address(licence);
                UnityWebRequest.HostMap["updates.example"] = Address(updates);
            }
        }

        private static string Address(WebApplication app)
        {
            // Authority is the host and port of the first listening URL.
            return app == null ? "127.0.0.1:1" : new Uri(System.Linq.Enumerable.First(app.Urls)).Authority;
        }

        public void Dispose()
        {
            lock (UnityWebRequest.HostMap)
            {
                UnityWebRequest.HostMap.Remove("licensing.example");
                UnityWebRequest.HostMap.Remove("updates.example");
            }
            // The null-conditional calls skip the servers that were never started.
            licence?.StopAsync().GetAwaiter().GetResult();
            updates?.StopAsync().GetAwaiter().GetResult();
        }
    }

    private static string ReleasesFile()
    {
        string folder = PlayerRun.NewFolder();
        // Beside releases.json, a folder named after the release download, holding one readme.
        Directory.CreateDirectory(Path.Combine(folder, "downloads", "DrainPlan-1.1.0"));
        File.WriteAllText(Path.Combine(folder, "downloads", "DrainPlan-1.1.0", "readme.txt"), "1.1.0");
        File.WriteAllText(Path.Combine(folder, "releases.json"), Releases);
        return Path.Combine(folder, "releases.json");
    }

    // A data folder holding a licence whose next validation date has come.
    private static string StoredLicenceDueToday()
    {
        string root = PlayerRun.NewFolder();
        Application.DataRoot = root;
        // The data root is switched before Reload, so the preferences read and written below
        // belong to the new folder.
        PlayerPrefs.Reload();
        PlayerPrefs.SetString("LicenseKey", "ABCD-EFGH-IJKL-MNOP");
        // Stored with this machine's identifier, as a licence saved on this device would be.
        PlayerPrefs.SetString("UniqueIdentifier", SystemInfo.deviceUniqueIdentifier);
        PlayerPrefs.SetString("ActivationDate", "01/01/25");
        // Today's date in dd/MM/yy under the invariant culture makes validation due at start-up.
        PlayerPrefs.SetString("NextValidationDate", DateTime.Today.ToString("dd/MM/yy", CultureInfo.InvariantCulture));
        return root;
    }

    private static object Call<T>(string method, params object[] args) where T : MonoBehaviour
    {
        Engine.Reset();
        T script = new GameObject("s").AddComponent<T>();
        // The args array goes to Invoke as given, and reflection writes out parameters back into
        // it. That is how AStoredDateIsRead reads the parsed date from args[1].
        return typeof(T).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(script, args);
    }

    [Fact]
    public void TypedKeyIsFormattedPostedAndRefusedAndADueLicenceIsRefusedOnItsCheck()
    {
        using (new Servers(ReleasesFile()))
        {
            LicenseManager lm = null;
            string response = null, checkResponse = null, shown = null;
            // The key is typed in lower case without dashes, and Return submits it.
            PlayerRun typed = PlayerRun.Start("press TMP_InputField.ActivateInputField @licenseKeyInput\ntype abcdefghijklmnop\nkey Return\nwait 1\n", () =>
            {
                lm = UnityEngine.Object.FindFirstObjectByType<LicenseManager>();
                (response, shown) = (lm.responseText.text, lm.licenseKeyInput.text);
            }, realTime: true);

            // The field groups the key in fours as it is typed.
            Assert.Equal("abcd-efgh-ijkl-mnop", shown);
            // The request carries the key upper-cased, while the field keeps the lower-case text
            // with dashes.
            Assert.Contains("licence: /validateLicense key ABCD-EFGH-IJKL-MNOP -> 404 not found", typed.Output);
            Assert.Equal("License Key Not Found.", response);
            Assert.False(lm.isActive);
            Assert.True(lm.ActivateMenu.activeSelf);
            Assert.Empty(typed.Exceptions);

            // A second start on a data root whose licence is due. Three seconds of real time let
            // the start-up check run.
            PlayerRun due = PlayerRun.Start("wait 3\n", () => { lm = UnityEngine.Object.FindFirstObjectByType<LicenseManager>(); checkResponse = lm.CheckResponse.text; },
                StoredLicenceDueToday(), realTime: true);

            Assert.Contains("licence: /CheckLicenseKeyValidity key ABCD-EFGH-IJKL-MNOP -> 404 not found", due.Output);
            Assert.Contains("License key not found.", checkResponse);
            Assert.False(lm.isActive);
            // A refused check deletes the stored key and its next validation date.
            Assert.False(PlayerPrefs.HasKey("LicenseKey") || PlayerPrefs.HasKey("NextValidationDate"));
        }
    }

    [Fact]
    public void WithTheServersStoppedTheLicenceCheckShowsNoInternetAndTheUpdateCheckAnError()
    {
        // With no releases file, both host names lead to a closed port, so every request fails to
        // connect.
        using (new Servers(null))
        {
            LicenseManager lm = null;
            string status = null;
            // In real time: the refused requests take real time, which frames run as fast as they go would outpace.
            PlayerRun run = PlayerRun.Start("wait 3\npress LicenseManager.RetryInternet\nwait 12\n", () =>
            {
                lm = UnityEngine.Object.FindFirstObjectByType<LicenseManager>();
                status = lm.licenseKeyStatus.text;
            }, StoredLicenceDueToday(), realTime: true);

            // A failed connection is shown as no internet with the check button. Unlike a refusal,
            // it keeps the stored key.
            Assert.Equal("License Check!\nNo internet...", status);
            Assert.True(lm.NoInternetUI.activeSelf && lm.CheckButton.activeSelf);
            Assert.False(lm.isActive);
            Assert.True(PlayerPrefs.HasKey("LicenseKey"));
            // The update check fails as well and logs it.
            Assert.Contains("All attempts to fetch latest version failed.", run.Output);
        }
    }

    [Fact]
    public async System.Threading.Tasks.Task NewerVersionShowsItsNotesIsRememberedAndStartsTheUpdater()
    {
        using (Servers servers = new Servers(ReleasesFile()))
        {
            UpdateManager um = null;
            string latest = null, notes = null;
            // DontShowAgain is pressed after a second has let the update menu show the newer
            // version.
            PlayerRun first = PlayerRun.Start("wait 1\npress UpdateManager.DontShowAgain\n", () =>
            {
                um = UnityEngine.Object.FindFirstObjectByType<UpdateManager>();
                latest = um.LatestVersionText.text;
                notes = um.featurePreviewText.text;
            }, realTime: true);

            Assert.Equal("New update 1.1.0 available!", latest);
            Assert.Contains("- Road kerbs.", notes);
            Assert.Contains("- Autosave fix.", notes);
            Assert.False(um.UpdateMenu.activeSelf);
            // The dismissed version is kept in preferences, which the second run's data root
            // carries over.
            Assert.Equal("1.1.0", PlayerPrefs.GetString("DontShowAgainVersion"));

            // Started again as the program (UpdateManager starts the updater from the program's folder): the updater
            // there is a launcher of the stand-in updater. The licence panel is up, so the unsaved bush brings no save prompt.
            string folder = Path.GetDirectoryName(typeof(Player).Assembly.Location);
            string launcher = Path.Combine(folder, "Updater", "DrainPlanUpdater.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(launcher));
            // The launcher is a shell script that runs the updater's DLL with dotnet and passes on
            // every argument.
            File.WriteAllText(launcher, "#!/bin/sh\nexec dotnet \"" + Path.Combine(folder, "DrainPlanUpdater.dll") + "\" \"$@\"\n");
            if (!OperatingSystem.IsWindows())
            {
                // On Unix the script needs execute bits to be started as a program.
                File.SetUnixFileMode(launcher, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            }
            ProcessStartInfo start = new ProcessStartInfo(Path.Combine(folder, "DrainPlan.Player"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            // The child reads the first run's data root, with its dismissed version, and the
            // servers' host map from the environment.
            start.Environment["DRAINPLAN_DATA"] = first.DataRoot;
            start.Environment["DRAINPLAN_HOSTS"] = servers.Hosts;
            using (Process player = Process.Start(start))
            {
                // The bush makes the drawing unsaved. After the update starts, closing and the
                // DontSave press finish the run. Closing stdin ends the script.
                player.StandardInput.Write("wait 1\npress Toolbar.AddBush\nmove 400 300\nclick 0 400 300\nwait 0.5\npress UpdateManager.StartUpdateProcess\nwait 5\n"
                    + "close\npress SaveCheckScript.DontSave\n");
                player.StandardInput.Close();
                // Output is read to its end before waiting, so the child never blocks on a full
                // pipe.
                string output = await player.StandardOutput.ReadToEndAsync();
                Assert.True(player.WaitForExit(60000));

                // With this version dismissed, the notes are not filled in this time.
                Assert.DoesNotContain("Feature Preview Text Updated", output);
                Assert.Contains("License overlay active; skipping save prompt.", output);
                Assert.Contains("DrainPlanUpdater: update to 1.1.0: downloaded https://updates.example/downloads/DrainPlan-1.1.0.zip", output);
                // The download lands under Updates, in a folder named for the version, inside the
                // data root.
                Assert.True(File.Exists(Path.Combine(first.DataRoot, "Updates", "1.1.0", "DrainPlan-1.1.0.zip")));
                Assert.Equal(0, player.ExitCode);
            }
        }
    }

    [Fact]
    public void AnUpdaterReplacementThatFailsIsNotShownAsDoneAndIsCheckedForAgain()
    {
        using (Servers servers = new Servers(null))
        {
            // As the updater's self-update leaves it for the restarted program: the new version recorded, the restart
            // flagged, and a download that is no zip.
            string root = PlayerRun.NewFolder();
            Application.DataRoot = root;
            PlayerPrefs.Reload();
            PlayerPrefs.SetString("updaterVersion", "2.0.0");
            PlayerPrefs.SetInt("UpdaterJustUpdated", 1);
            // The cached download is plain text, so it cannot be unpacked as a zip.
            File.WriteAllText(Path.Combine(Application.temporaryCachePath, "UpdaterUpdate.zip"), "not a zip");
            // --update-updater starts the player in the replacement mode its output announces.
            ProcessStartInfo start = new ProcessStartInfo(Path.Combine(Path.GetDirectoryName(typeof(Player).Assembly.Location), "DrainPlan.Player"), "--update-updater")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            start.Environment["DRAINPLAN_DATA"] = root;
            start.Environment["DRAINPLAN_HOSTS"] = servers.Hosts;
            using (Process player = Process.Start(start))
            {
                player.StandardInput.Write("wait 3\n");
                player.StandardInput.Close();
                // ReadToEnd comes before WaitForExit so a full pipe cannot stall the child.
                Assert.Contains("[Updater] Entering updater replacement mode...", player.StandardOutput.ReadToEnd());
                Assert.True(player.WaitForExit(60000));
            }

            // The next session runs in-process on the same root, with no callback.
            PlayerRun next = PlayerRun.Start("wait 0.5\n", null, root);
            Assert.DoesNotContain("DrainPlan Updater was updated successfully!", next.Output);
            // The 1.0.0 default makes this pass whether the recorded version was reset or removed,
            // as long as 2.0.0 does not stay.
            Assert.Equal("1.0.0", PlayerPrefs.GetString("updaterVersion", "1.0.0"));
        }
    }

    [Theory]
    [InlineData("abcd efgh ijkl mnop", "ABCD-EFGH-IJKL-MNOP")]
    [InlineData("abcd-efgh-ijkl-mno", "")]
    public void KeyIsUpperCasedAndDashedEveryFourAndMustBeSixteenCharacters(string typed, string posted)
    {
        // The first case comes out upper-cased with a dash after every four letters. The second
        // has fifteen letters, one short, and formats to an empty string.
        Assert.Equal(posted, Call<LicenseManager>("FormatLicenseKey", typed));
    }

    [Fact]
    public void AStoredDateIsRead()
    {
        object[] args = { "05/04/2026 13:30:00", null };
        // The stored text is read day first, so 05 is the day and 04 the month; only the date part
        // is compared.
        Assert.True((bool)Call<LicenseManager>("TryParseStoredDate", args));
        Assert.Equal(new DateTime(2026, 4, 5), ((DateTime)args[1]).Date);
        // Text that is no date gives false; the null fills the out slot.
        Assert.False((bool)Call<LicenseManager>("TryParseStoredDate", "next week", null));
    }

    [Theory]
    [InlineData("1.1.0", "1.0", 1)]
    [InlineData("1.0", "1.0", 0)]
    [InlineData("1.9", "1.10", -1)]
    public void VersionsCompareByNumberPartByPart(string a, string b, int expected)
    {
        // Parts compare as numbers. In the third case 9 is below 10, giving -1, though "1.9" sorts
        // after "1.10" as text. In the first case the second parts, 1 against 0, decide.
        Assert.Equal(expected, Call<UpdateManager>("CompareVersions", a, b));
    }
}
