/*
 * Drives LPU's wizard end to end through Program.Main, one job per test. Each test writes a
 * manifest into a patch server folder or sets registry values, then starts LPU with the crash
 * arguments and a list of UI steps. It checks the exit code, the order of screens, the server's
 * request log and the arguments SamplePatch.exe wrote to its log. Most tests run Main in this
 * process via Start, which relies on LpuTest having wiped the registry and LPU's static state
 * first. Tests that stop before any window, or that need a real process exit code, launch
 * LpuEngine.exe under mono instead.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Evritra.EvritraPatchUtility;
using Evritra.EvritraPatchUtility.LpuEnvironment;
using Microsoft.Win32;
using Xunit;

namespace LpuEngine.Tests
{
    /// <summary>
    /// The jobs of the wizard, each through LPU's Main as the crash reporter starts it.
    /// </summary>
    public class FlowTests : LpuTest
    {
        /// <summary>
        /// Quoted engine path beside the test assembly, ending in a space so that joined crash
        /// arguments can be appended directly for Mono.
        /// </summary>
        private static readonly string LpuEngine = "\"" + Path.Combine(Base, "LpuEngine.exe") + "\" ";

        [Fact]
        public void PatchIsFoundDownloadedAndInstalled_RestartNowExits10()
        {
            // ModLinkDate is replaced by 0x0 but marked ignore="true". The test still expects the
            // patch to be found, so the ignored field must not take part in matching. The
            // ApplicabilityCmd sits before InstallCmd and runs SamplePatch with /ret=0.
            WriteManifest(Server.Folder, Patch(Event("ModLinkDate", "0x0", ignore: true),
                before: "<ApplicabilityCmd ret=\"0\">SamplePatch.exe /ret=0</ApplicabilityCmd>"));
            // The last step records that this folder existed while the success screen was up, and
            // the end asserts that it is gone once LPU has exited.
            string extractFolder = Path.Combine(ConfigManager.ExecuteFolder, "ExtractFolder");
            bool extracted = false;

            // Each step uses && so that Click happens only once every text check passes. Otherwise
            // the step returns false and is tried again on the next tick. The size label comes
            // from the manifest's Size: 1572864 / 1048576 = 1.5, shown as "1.50 MB".
            Run run = Start(Args(),
                () => Text("PreNotificationForm", "labelQuestion") == "Access Connection has stopped working.\nDo you want to search the patch server for a patch that fixes this problem?"
                    && Click("PreNotificationForm", "btnYes"),
                () => Text("NotificationForm", "labelUpdateDescription") == "Fixes the crash of test.exe"
                    && Text("NotificationForm", "labelUpdateSize") == "1.50 MB"
                    && Text("NotificationForm", "labelUpdateReleaseDate") == new DateTime(2026, 11, 30).ToShortDateString()
                    && Click("NotificationForm", "btnYes"),
                () => (extracted = Directory.Exists(extractFolder)) && Click("ResultSuccessForm", "btnReboot"));

            // Clicking Reboot on the success screen ends the run with exit code 10.
            Assert.Equal(10, run.ExitCode);
            Assert.Equal(new[] { "PreNotificationForm", "SearchingPatchForm", "NotificationForm", "DownloadPatchForm", "InstallPatchForm", "ResultSuccessForm" }, run.Screens);
            // The InstallCmd text reaches SamplePatch with /argsPath and ExecuteFolder appended,
            // which is where SamplePatch writes SamplePatch.log.
            Assert.Contains("/ret=0 /A /Q /argsPath " + ConfigManager.ExecuteFolder, File.ReadAllText(SamplePatchLog));
            Assert.True(extracted);
            Assert.False(Directory.Exists(extractFolder));
        }

        [Fact]
        public void EmptyCrashValue_Exits3WithoutWindow()
        {
            // "/appname=" replaces test.exe through Args, leaving an empty value. LPU runs as its
            // own process, so the asserted value is the real process exit code.
            Assert.Equal(3, Mono(LpuEngine + string.Join(" ", Args("/appname="))));
        }

        [Fact]
        public void MalformedCrashValue_Exits3AndIsLogged()
        {
            // Unlike CrashArgs' /offset=0x00051d61, this value has no 0x prefix. The test expects
            // exit code 3 and an event log entry quoting the value in upper case.
            Assert.Equal(3, Start(Args("/offset=51d61")).ExitCode);

            // Finds the log that the event source writes to, falling back to Application when none
            // is found for the source.
            string log = EventLog.LogNameFromSourceName("Evritra Patch Utility", ".");
            using (EventLog eventLog = new EventLog(string.IsNullOrEmpty(log) ? "Application" : log))
            {
                Assert.Contains(eventLog.Entries.Cast<EventLogEntry>(), e => e.Message.Contains("Offset 51D61 is not in valid HEX string."));
            }
        }

        [Fact]
        public void DisabledByPolicy_Exits4WithoutWindow()
        {
            // Policy value under HKCU; with it set to NO, LPU is expected to exit with 4 before
            // any screen opens.
            SetValue(Registry.CurrentUser, @"Software\Policies\Evritra\LPU", "Enabled", "NO");

            Run run = Start(Args());

            Assert.Equal(4, run.ExitCode);
            Assert.Empty(run.Screens);
        }

        [Fact]
        public void PreNotice_NoExits1()
        {
            WriteManifest(Server.Folder, Patch());

            // Declining the pre-notification ends the run at once with exit code 1.
            Run run = Start(Args(), () => Click("PreNotificationForm", "btnNo"));

            Assert.Equal(1, run.ExitCode);
            Assert.Equal(new[] { "PreNotificationForm" }, run.Screens);
        }

        [Fact]
        public void PreNotice_DoNotAskAgain_NextStartGoesToSearch_NoticeNoExits1()
        {
            WriteManifest(Server.Folder, Patch());

            Start(Args(),
                () =>
                {
                    // Returns false until the pre-notification form is shown, so the checkbox is
                    // ticked only once it exists.
                    System.Windows.Forms.CheckBox notAsk = (System.Windows.Forms.CheckBox)Find("PreNotificationForm", "checkBoxNotAsk");
                    if (notAsk == null) return false;
                    notAsk.Checked = true;
                    return Click("PreNotificationForm", "btnYes");
                },
                () => Click("NotificationForm", "btnNo"));
            // The "do not ask again" choice is stored as AskBeforeSearch=NO under HKCU.
            Assert.Equal("NO", Registry.CurrentUser.OpenSubKey(@"Software\Evritra\LPU").GetValue("AskBeforeSearch"));

            // ResetLpu clears only static state, not the registry, so the second start sees the
            // stored answer and skips the pre-notification.
            ResetLpu();
            // Marks where the second run's requests begin in the server log.
            int start = Server.Output.Length;
            Run run = Start(Args(), () => Click("NotificationForm", "btnNo"));

            Assert.Equal(1, run.ExitCode);
            // The search screen may come and go before the steps first look.
            Assert.Equal(new[] { "NotificationForm" }, run.Screens.Where(screen => screen != "SearchingPatchForm"));
            // Proves that the second run really searched, rather than going straight to the
            // notice.
            Assert.Contains("GET /AC.manifest.xml", Server.Output.Substring(start));
        }

        [Fact]
        public void NoMatchingPatch_NoPatchBoxThenFailScreen_NextExits2()
        {
            // AppName is other.exe, so the crash matches no event and no patch applies.
            WriteManifest(Server.Folder, Patch(Event("AppName", "other.exe")));

            Run run = Start(Args(),
                () => Click("PreNotificationForm", "btnYes"),
                () => Click("NoPatchFoundMessageBox", "btnOK"),
                () => Click("ResultFailForm", "btnNext"));

            Assert.Equal(2, run.ExitCode);
            // NoPatchFoundMessageBox is absent because run.Screens records only MainForm's active
            // MDI child.
            Assert.Equal(new[] { "PreNotificationForm", "SearchingPatchForm", "ResultFailForm" }, run.Screens);
        }

        [Fact]
        public void ManifestSignedWithAnotherKey_FailScreen_CancelExits9()
        {
            // A fresh 2048-bit key pair, different from rsaKeyPrivate.xml, so the manifest's
            // signature does not match the key LPU expects.
            string otherKey = Path.GetTempFileName();
            File.WriteAllText(otherKey, new System.Security.Cryptography.RSACryptoServiceProvider(2048).ToXmlString(true));
            // Disposing at the end of the using block kills this second server process.
            using (PatchServerProcess otherServer = new PatchServerProcess(otherKey))
            {
                WriteManifest(otherServer.Folder, Patch());
                // Overrides the ServerPath that the constructor pointed at the shared server.
                SetValue(Registry.LocalMachine, @"Software\Evritra\LPU", "ServerPath", otherServer.Url);

                Run run = Start(Args(), () => Click("PreNotificationForm", "btnYes"), () => Click("ResultFailForm", "btnCancel"));

                Assert.Equal(9, run.ExitCode);
                Assert.Equal(new[] { "PreNotificationForm", "SearchingPatchForm", "ResultFailForm" }, run.Screens);
            }
        }

        [Fact]
        public void NewerSelfUpdator_IsInstalledThenExitsMinus1()
        {
            WriteManifest(Server.Folder, SelfUpdator("9.0.0.0"), Patch());
            // Skips the pre-notification, so no window step is needed before the self-update.
            SetValue(Registry.CurrentUser, @"Software\Evritra\LPU", "AskBeforeSearch", "NO");

            // Exit codes are 8 bits here: -1 is 255.
            Assert.Equal(255, Mono(LpuEngine + string.Join(" ", Args())));
            // The self-updator's InstallCmd ran SamplePatch with /selfupdate and /argsPath
            // appended.
            Assert.Contains("/selfupdate /argsPath", File.ReadAllText(SamplePatchLog));
        }

        [Fact]
        public void SelfUpdatorNotNewer_IsNotInstalled()
        {
            // The self-updator has the engine's own version. The patch points at Missing.exe, so
            // SamplePatch.exe is referenced only by the self-updator, and any GET of it would mean
            // the self-update was downloaded.
            WriteManifest(Server.Folder, SelfUpdator(typeof(MainForm).Assembly.GetName().Version.ToString()), Patch(path: "Missing.exe"));
            SetValue(Registry.CurrentUser, @"Software\Evritra\LPU", "AskBeforeSearch", "NO");
            int start = Server.Output.Length;

            // The HEAD request for the patch shows that LPU is past the self-update decision, so
            // mono is killed there.
            Mono(LpuEngine + string.Join(" ", Args()), () => Server.Output.IndexOf("HEAD /Missing.exe", start, StringComparison.Ordinal) >= 0);

            Assert.DoesNotContain("GET /SamplePatch.exe", Server.Output.Substring(start));
        }

        [Fact]
        public void Continue_SkipsSelfUpdateAndPreNotice()
        {
            WriteManifest(Server.Folder, SelfUpdator("9.0.0.0"), Patch());

            // /continue is expected to skip both the self-update and the pre-notification.
            Run run = Start(Args("/continue"), () => Click("NotificationForm", "btnNo"));

            Assert.Equal(1, run.ExitCode);
            // The search screen may come and go before the steps first look.
            Assert.Equal(new[] { "NotificationForm" }, run.Screens.Where(screen => screen != "SearchingPatchForm"));
            // No log means that no SamplePatch command ran, the self-updator's included.
            Assert.False(File.Exists(SamplePatchLog));
        }

        [Fact]
        public void DownloadFails_RetriedThreeTimesThenFailScreen()
        {
            // A copy exists while LPU searches, and is deleted just before the download starts so
            // that every download attempt fails.
            string package = Path.Combine(Server.Folder, "Gone.exe");
            File.Copy(Path.Combine(Server.Folder, "SamplePatch.exe"), package, true);
            WriteManifest(Server.Folder, Patch(path: "Gone.exe"));

            Run run = Start(Args(),
                () => Click("PreNotificationForm", "btnYes"),
                () =>
                {
                    // Deletes the file only once the notification is shown, so that the file is
                    // still present during the search.
                    if (Find("NotificationForm", "btnYes") == null) return false;
                    File.Delete(package);
                    return Click("NotificationForm", "btnYes");
                },
                () => Click("DownloadFailMessageBox", "btnRetry"),
                () => Click("DownloadFailMessageBox", "btnRetry"),
                () => Click("DownloadFailMessageBox", "btnRetry"),
                () => Click("ResultFailForm", "btnNext"));

            Assert.Equal(2, run.ExitCode);
            Assert.Equal("ResultFailForm", run.Screens.Last());
        }

        [Fact]
        public void InstallCommandFails_InstallFailBoxThenFailScreen()
        {
            // SamplePatch exits with 3 while the InstallCmd accepts only 0, so the install counts
            // as failed.
            WriteManifest(Server.Folder, Patch(install: "<InstallCmd ret=\"0\">SamplePatch.exe /ret=3</InstallCmd>"));

            Run run = Start(Args(),
                () => Click("PreNotificationForm", "btnYes"),
                () => Click("NotificationForm", "btnYes"),
                () => Click("InstallFailMessageBox", "btnOK"),
                () => Click("ResultFailForm", "btnNext"));

            Assert.Equal(2, run.ExitCode);
            // Skip(4) passes over the PreNotification, Searching, Notification and Download
            // screens.
            Assert.Equal(new[] { "InstallPatchForm", "ResultFailForm" }, run.Screens.Skip(4));
            Assert.Contains("/ret=3 /argsPath", File.ReadAllText(SamplePatchLog));
        }

        [Fact]
        public void NoRebootNeeded_OnlyOkShown_Exits0()
        {
            WriteManifest(Server.Folder, Patch(reboot: false));

            Run run = Start(Args(),
                () => Click("PreNotificationForm", "btnYes"),
                () => Click("NotificationForm", "btnYes"),
                () => Find("ResultSuccessForm", "btnReboot") == null && Click("ResultSuccessForm", "btnOK"));

            Assert.Equal(0, run.ExitCode);
        }

        [Fact]
        public void ClosingTheWindowBeforeSuccess_Exits1()
        {
            Run run = Start(Args(), () =>
            {
                // Waits until the pre-notification is visible, then closes the main window instead
                // of answering.
                if (Find("PreNotificationForm", "btnNo") == null) return false;
                MainForm.Instance.Close();
                return true;
            });

            Assert.Equal(1, run.ExitCode);
        }

        [Fact]
        public void Settings_TitleUserAgentAndLanguageOverride()
        {
            WriteManifest(Server.Folder, Patch());
            SetValue(Registry.LocalMachine, @"Software\Evritra\LPU", "UserAgent", "LpuTest/1.0");
            SetValue(Registry.LocalMachine, @"Software\Evritra\LPU", "LanguageOverride", "fr-FR");
            string culture = null;

            // The culture is read on the UI thread during the run, since that is the thread LPU
            // sets it on. The assignment inside && only captures the value.
            Run run = Start(Args("/title=Patch Title"),
                () => MainForm.Instance.Text == "Patch Title" && (culture = Thread.CurrentThread.CurrentUICulture.Name) != null
                    && Click("PreNotificationForm", "btnYes"),
                () => Click("NotificationForm", "btnNo"));

            Assert.Equal(1, run.ExitCode);
            Assert.Equal("fr-FR", culture);
            // The server prints each request's method, path and user agent, so the configured
            // UserAgent shows up in its output.
            Assert.Contains("GET /AC.manifest.xml LpuTest/1.0", Server.Output);
        }
    }
}
