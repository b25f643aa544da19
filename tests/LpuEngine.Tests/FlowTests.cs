using System.IO;
using Evritra.EvritraPatchUtility.LpuEnvironment;
using Microsoft.Win32;
using Xunit;

namespace LpuEngine.Tests
{
    public class FlowTests : LpuTest
    {
        [Fact]
        public void PatchIsFoundDownloadedAndInstalled_RestartNowExits10()
        {
            WriteManifest(Server.Folder, Patch(before: "<ApplicabilityCmd ret=\"0\">SamplePatch.exe /ret=0</ApplicabilityCmd>"));
            string extractFolder = Path.Combine(ConfigManager.ExecuteFolder, "ExtractFolder");
            bool extracted = false;

            Run run = Start(Args(),
                () => Text("PreNotificationForm", "labelQuestion") == "Access Connection has stopped working.\nDo you want to search the patch server for a patch that fixes this problem?"
                    && Click("PreNotificationForm", "btnYes"),
                () => Text("NotificationForm", "labelUpdateDescription") == "Fixes the crash of test.exe"
                    && Text("NotificationForm", "labelUpdateSize") == "1.50 MB" && Click("NotificationForm", "btnYes"),
                () => (extracted = Directory.Exists(extractFolder)) && Click("ResultSuccessForm", "btnReboot"));

            Assert.Equal(10, run.ExitCode);
            Assert.Equal(new[] { "PreNotificationForm", "SearchingPatchForm", "NotificationForm", "DownloadPatchForm", "InstallPatchForm", "ResultSuccessForm" }, run.Screens);
            Assert.Contains("/ret=0 /argsPath " + ConfigManager.ExecuteFolder, File.ReadAllText(SamplePatchLog));
            Assert.True(extracted);
            Assert.False(Directory.Exists(extractFolder));
        }
    }
}
