/*
 * Exercises the patch utility's rules one at a time: argument parsing, crash-data checks, manifest
 * matching and parsing, signature and schema checks, the applicability search, platform matching,
 * registry-driven settings, HTTP download, installation and the details panel. Most tests build
 * manifest XML with the Patch and Event helpers. They write it with WriteManifest either to this
 * class's temp folder or to the local server's folder, then read it back through ManifestParser
 * against the crash from Crash(). Tests that change registry values call ResetLpu before reading
 * ConfigManager again.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Evritra.EvritraPatchUtility.BackgroundWorkers;
using Evritra.EvritraPatchUtility.Core;
using Evritra.EvritraPatchUtility.Engine;
using Evritra.EvritraPatchUtility.Exceptions;
using Evritra.EvritraPatchUtility.Gui.FlowScreens;
using Evritra.EvritraPatchUtility.LpuEnvironment;
using Evritra.EvritraPatchUtility.Util.LocalMachine;
using Microsoft.Win32;
using Xunit;

namespace LpuEngine.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests : LpuTest
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own empty temp
        /// folder.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        [Fact]
        public void ParameterParser_ReadsEveryForm()
        {
            // Covers each accepted form: a single dash with '=', a double dash with the value in
            // the next argument, and a slash with ':'. It also covers a double-quoted value whose
            // ':' must not split it, a single-quoted value with a space, and bare switches.
            ParameterParser parser = new ParameterParser(new[] {
                "-a=1", "--b", "two", "/c:3", "/param3:\"Test-:-work\"", "/d='x y'", "/flag", "/last" });

            // Quotes are stripped from values, and switches without a value read as "true".
            Assert.Equal(new[] { "1", "two", "3", "Test-:-work", "x y", "true", "true" },
                new[] { "a", "b", "c", "param3", "d", "flag", "last" }.Select(k => parser[k]));
            // An absent key gives null rather than throwing.
            Assert.Null(parser["missing"]);
        }

        [Fact]
        public void CrashInformation_RefusesWhatIsNotACrash()
        {
            // Dropping the eighth field onward, blanking field 4, giving field 2 a value of the
            // wrong form, or giving field 7 a value that is not hex must each be rejected.
            Assert.Throws<ArgumentException>(() => Crash(Values.Take(7).ToArray()));
            Assert.Throws<ArgumentException>(() => Crash(Values.Select((v, i) => i == 4 ? "" : v).ToArray()));
            Assert.Throws<ArgumentException>(() => Crash(Values.Select((v, i) => i == 2 ? "4b5c42e4" : v).ToArray()));
            Assert.Throws<ArgumentException>(() => Crash(Values.Select((v, i) => i == 7 ? "0xZZ" : v).ToArray()));
            // A parameter without value, as in "/appname /appversion 1.0".
            Assert.Throws<ArgumentException>(() => CrashInformation.GetCrashInfoFromParameterParser(
                new ParameterParser(Args("/appname"))));

            // The full valid set still builds, and its first field reads as TEST.EXE.
            Assert.Equal("TEST.EXE", Crash().CrashInfo[0]);
        }

        [Fact]
        public void ManifestParser_MatchesAllEightFieldsUnlessIgnored()
        {
            // Each field, one at a time, gets a value the crash does not have.
            for (int i = 0; i < Fields.Length; i++)
            {
                // A single mismatched field is enough for no patch to be returned.
                Assert.Null(new ManifestParser(WriteManifest(folder, Patch(Event(Fields[i], "0x1")))).GetPatchInfo(Crash()));
                // With ignore set, the same mismatch no longer blocks the match.
                Assert.NotNull(new ManifestParser(WriteManifest(folder, Patch(Event(Fields[i], "0x1", ignore: true)))).GetPatchInfo(Crash()));
            }

            // The first patch mismatches on AppName. The second has two events, and only its
            // second, default event matches.
            PatchInfo second = new ManifestParser(WriteManifest(folder,
                Patch(Event("AppName", "other.exe"), description: "first"),
                Patch(Event("AppVer", "2.0") + Event(), description: "second"))).GetPatchInfo(Crash());
            // The search moves past a non-matching patch, and a patch matches when any one of its
            // events matches.
            Assert.Equal("second", second.Description);
        }

        [Fact]
        public void ManifestParser_ReadsRequiredAndOptionalElements()
        {
            PatchInfo plain = new ManifestParser(WriteManifest(folder, Patch())).GetPatchInfo(Crash());
            // Size is read as a long (1572864 is 1.5 MB), the release date stays a string, and by
            // default NeedReboot is true and Test is false.
            Assert.Equal(new object[] { "Fixes the crash of test.exe", 1572864L, "2026-11-30", "SamplePatch.exe", true, false },
                new object[] { plain.Description, plain.Size, plain.ReleaseDate, plain.CabFilePath, plain.NeedReboot, plain.Test });
            // Expected return codes come from the ret attribute, and the arguments are the text
            // after the file name.
            Assert.Equal(new object[] { "SamplePatch.exe", "/ret=0 /A /Q", new[] { 0, 10 } },
                new object[] { plain.InstallCommand.FileName, plain.InstallCommand.Arguments, plain.InstallCommand.ExpectedReturnCodes });
            // Optional elements that are absent give null, not empty values.
            Assert.Null(plain.ApplicabilityCommand);
            Assert.Null(plain.Platform);

            // The quoted file name contains a space, so the split must honour the quotes.
            PatchInfo full = new ManifestParser(WriteManifest(folder, Patch(
                before: "<ApplicabilityCmd ret=\"3\">\"Check Tool.exe\" /q</ApplicabilityCmd>",
                after: "<Platform>2241.*.*.*,*.*.Win7Professional.X64</Platform><TestMode>true</TestMode>"))).GetPatchInfo(Crash());
            // Arguments keep their leading space: they are the raw remainder after the closing
            // quote.
            Assert.Equal(new object[] { "Check Tool.exe", " /q", new[] { 3 } },
                new object[] { full.ApplicabilityCommand.FileName, full.ApplicabilityCommand.Arguments, full.ApplicabilityCommand.ExpectedReturnCodes });
            // Platform is split on commas into one entry per target.
            Assert.Equal(new[] { "2241.*.*.*", "*.*.Win7Professional.X64" }, full.Platform);
            Assert.True(full.Test);
        }

        [Fact]
        public void XmlValidator_ChecksSignatureAndSchema()
        {
            // The manifest is fetched through the test server, and the cut below relies on the
            // response carrying a Signature element.
            WriteManifest(Server.Folder, Patch());
            string signed = new WebClient().DownloadString(Server.Url + "/AC.manifest.xml");
            string file = Path.Combine(folder, "signed.xml");
            Func<string, bool> signatureOf = xml => { File.WriteAllText(file, xml); return XmlValidator.VerifySignature(ConfigManager.RSAPublicKeyPath, file); };
            Func<string, bool> schemaOf = xml => { File.WriteAllText(file, xml); return XmlValidator.VerifySchema(ConfigManager.ManifestSchemaPaths, file); };
            // Takes the text from the Signature element's start up to the closing Manifest tag.
            string signature = signed.Substring(signed.IndexOf("<Signature", StringComparison.Ordinal));
            signature = signature.Substring(0, signature.IndexOf("</Manifest>", StringComparison.Ordinal));

            Assert.True(signatureOf(signed));
            // Changing one signed value, here the size, must break the signature.
            Assert.False(signatureOf(signed.Replace("1572864", "1572865")));
            Assert.False(signatureOf(signed.Replace(signature, "")));
            // A duplicated signature is refused as well as a missing one.
            Assert.False(signatureOf(signed.Replace(signature, signature + signature)));

            Assert.True(schemaOf(signed));
            // The schema also requires the signature and a numeric Size.
            Assert.False(schemaOf(signed.Replace(signature, "")));
            Assert.False(schemaOf(signed.Replace("<Size>1572864</Size>", "<Size>big</Size>")));
        }

        [Fact]
        public void Search_RefusesPatchThatDoesNotApply()
        {
            ConfigManager.TVT = "AC";
            Func<string, bool> search = patch => { WriteManifest(Server.Folder, patch); return new PatchSearcher(Crash()).Search(); };

            // Each of these patches is refused for its own reason: test mode off, the platform not
            // targeted, the applicability command returning 1 where 0 is expected, or the package
            // missing on the server.
            Assert.False(search(Patch(after: "<TestMode>true</TestMode>")));
            Assert.False(search(Patch(after: "<Platform>*.*.*.X86</Platform>")));
            Assert.False(search(Patch(before: "<ApplicabilityCmd ret=\"0\">SamplePatch.exe /ret=1</ApplicabilityCmd>")));
            Assert.False(search(Patch(path: "Missing.exe")));
            // A refused patch is not recorded on WorkObject.
            Assert.Null(WorkObject.PatchInfo);
            // When no event matches, the search throws instead of returning false.
            Assert.Throws<WEREventIDNotFoundException>(() => search(Patch(Event("ErrorCode", "0x1"))));

            // Mode "test" under the machine key turns test mode on, and TVT is set again after the
            // reset.
            SetValue(Registry.LocalMachine, @"Software\Evritra\LPU", "Mode", "test");
            ResetLpu();
            ConfigManager.TVT = "AC";
            Assert.True(search(Patch(after: "<TestMode>true</TestMode>", description: "test patch")));
            Assert.Equal("test patch", WorkObject.PatchInfo.Description);
        }

        [Fact]
        public void Platform_MatchesThisMachine()
        {
            // Fakes this machine's identity in the registry, which Platform reads.
            SetValue(Registry.LocalMachine, @"HARDWARE\DESCRIPTION\System\BIOS", "SystemProductName", "2241W1B");
            SetValue(Registry.LocalMachine, @"HARDWARE\DESCRIPTION\System\BIOS", "BIOSVersion", "6FET92WW");
            SetValue(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentVersion", "6.1");
            SetValue(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "EditionID", "Professional");
            Func<string, bool> targets = p => new Platform(p).IfTargeting();

            Assert.True(targets("*.*.*.*"));
            // Parts compare case-insensitively, and model, BIOS and OS edition all match here.
            Assert.True(targets("2241.6fet92ww.win7professional.*"));
            Assert.False(targets("2242.*.*.*"));
            // The model part matches 2241 against 2241W1B, but the BIOS part does not match 6FET
            // against 6FET92WW.
            Assert.False(targets("*.6FET.*.*"));
            Assert.False(targets("*.*.Win7Ultimate.*"));
            // An edition may be given as the integer of a flag set, and it matches when the set
            // includes this machine's edition.
            Assert.True(targets("*.*." + (int)(OS_Edition.Win7Ultimate | OS_Edition.Win7Professional) + ".*"));
            // No PROCESSOR_ARCHITECTURE: only * matches.
            Assert.False(targets("*.*.*.X64"));
            SetValue(Registry.LocalMachine, @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment", "PROCESSOR_ARCHITECTURE", "AMD64");
            // With the architecture present, it may also be given as a number.
            Assert.True(targets("*.*.*.6"));
            Assert.False(targets("*.*.*.X86"));

            // Fewer than four parts, or an unknown edition name, throws.
            Assert.Throws<ArgumentException>(() => new Platform("*.*.*"));
            Assert.Throws<ArgumentException>(() => new Platform("*.*.Win95.*"));
            // A list is targeted when any entry matches, and malformed or empty entries there do
            // not throw.
            Assert.True(ApplicabilityChecker.IsTargetedPlatform(new[] { "*.*", "", "*.*.*.X64" }));
            // A list with only malformed entries is not targeted.
            Assert.False(ApplicabilityChecker.IsTargetedPlatform(new[] { "*.*" }));
        }

        [Fact]
        public void ConfigManager_PolicyComesBeforeSetting()
        {
            // Resets before each read so the newest registry values are used.
            Func<string, bool> ask = name => { ResetLpu(); return name == "Enabled" ? ConfigManager.LpuIsEnabled : ConfigManager.AskBeforeSearch; };
            foreach (string name in new[] { "AskBeforeSearch", "Enabled" })
            {
                // Enabled is set under the machine key, and AskBeforeSearch under the user key.
                RegistryKey setting = name == "Enabled" ? Registry.LocalMachine : Registry.CurrentUser;
                Assert.True(ask(name));
                SetValue(setting, @"Software\Evritra\LPU", name, "no");
                Assert.False(ask(name));
                // A user policy overrides the setting, and values compare regardless of case.
                SetValue(Registry.CurrentUser, @"Software\Policies\Evritra\LPU", name, "YES");
                Assert.True(ask(name));
                SetValue(Registry.CurrentUser, @"Software\Policies\Evritra\LPU", name, "NO");
                Assert.False(ask(name));
                // A machine policy overrides a user policy.
                SetValue(Registry.LocalMachine, @"Software\Policies\Evritra\LPU", name, "YES");
                Assert.True(ask(name));
            }

            Assert.False(ConfigManager.TestMode);
            // Only a Mode of "test" (see the search test) enables test mode, so "Active" leaves it
            // off.
            SetValue(Registry.LocalMachine, @"Software\Evritra\LPU", "Mode", "Active");
            ResetLpu();
            Assert.False(ConfigManager.TestMode);
        }

        [Fact]
        public void HttpFileDownloader_SavesReportsMissingAndRefused()
        {
            HttpFileDownloader downloader = new HttpFileDownloader("LPUv1");

            // A doubled slash in the path still reaches the file.
            HttpFileDownloadInfo found = downloader.DownloadFile(new Uri(Server.Url + "//SamplePatch.exe"), folder, true);
            Assert.Equal(HttpStatusCode.OK, found.HttpStatus);
            Assert.NotNull(found.DateLastModified);
            Assert.Equal(File.ReadAllBytes(Path.Combine(Server.Folder, "SamplePatch.exe")), File.ReadAllBytes(found.AbsoulteFileName));
            Assert.True(downloader.CheckFile(new Uri(Server.Url + "/SamplePatch.exe")));

            // A missing file comes back as a NotFound status, not an exception.
            Assert.Equal(HttpStatusCode.NotFound, downloader.DownloadFile(new Uri(Server.Url + "/Missing.exe"), folder, true).HttpStatus);
            Assert.False(downloader.CheckFile(new Uri(Server.Url + "/Missing.exe")));

            // Takes a free port and closes it again, so connecting to it is refused.
            System.Net.Sockets.TcpListener closed = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            // A refused connection throws ConnectionFailureException rather than returning a
            // status.
            Assert.Throws<ConnectionFailureException>(() => downloader.DownloadFile(new Uri("http://127.0.0.1:" + port + "/AC.manifest.xml"), folder, true));
        }

        [Fact]
        public void PatchDownloader_TrueOnlyForTheWholeFile()
        {
            long total = 0, downloaded = 0;
            int counter = 0;
            bool downloading = false;
            // The sub folder does not exist yet, so the download must create it.
            string local = Path.Combine(folder, "sub", "SamplePatch.exe");

            Assert.True(new PatchDownloader(Server.Url + "/SamplePatch.exe", local, null).Download(ref total, ref downloaded, ref counter, ref downloading, null));
            Assert.Equal(new FileInfo(Path.Combine(Server.Folder, "SamplePatch.exe")).Length, new FileInfo(local).Length);
            // After a full download the progress counters agree.
            Assert.Equal(total, downloaded);

            // Cancellation is requested before the download starts, so it must stop and report
            // false.
            BackgroundWorker cancelled = new BackgroundWorker { WorkerSupportsCancellation = true };
            cancelled.CancelAsync();
            total = downloaded = 0;
            Assert.False(new PatchDownloader(Server.Url + "/SamplePatch.exe", local, cancelled).Download(ref total, ref downloaded, ref counter, ref downloading, null));
            total = downloaded = 0;
            Assert.False(new PatchDownloader(Server.Url + "/Missing.exe", local, null).Download(ref total, ref downloaded, ref counter, ref downloading, null));
            // A malformed URI gives false rather than an exception.
            Assert.False(new PatchDownloader("not a uri", local, null).Download(ref total, ref downloaded, ref counter, ref downloading, null));
        }

        [Fact]
        public void PatchInstaller_ExtractsThenChecksTheReturnCode()
        {
            string package = Path.Combine(folder, "SamplePatch.exe");
            File.Copy(Path.Combine(Base, "SamplePatch.exe"), package);
            // Builds patch info with the given install command and return codes, then installs the
            // copied package.
            Func<string, string, bool> install = (cmd, rets) =>
                new PatchInstaller(new ManifestParser(WriteManifest(folder, Patch(install: "<InstallCmd ret=\"" + rets + "\">" + cmd + "</InstallCmd>"))).GetPatchInfo(Crash()), package).Install();

            Assert.True(install("SamplePatch.exe /ret=10", "0,10"));
            // SamplePatch logs its arguments, showing the installer appends /argsPath and the
            // execute folder.
            Assert.Contains("/ret=10 /argsPath " + ConfigManager.ExecuteFolder, File.ReadAllText(SamplePatchLog));
            // A return code of 1 is outside the accepted list.
            Assert.False(install("SamplePatch.exe /ret=1", "0,10"));

            // A corrupt package cannot be extracted, and the missing log shows the command never
            // ran.
            File.WriteAllText(package, "not a program");
            File.Delete(SamplePatchLog);
            Assert.False(install("SamplePatch.exe", "0"));
            Assert.False(File.Exists(SamplePatchLog));
        }

        [Fact]
        public void Command_RunsFromTheWorkingDirectory()
        {
            File.Copy(Path.Combine(Base, "SamplePatch.exe"), Path.Combine(folder, "SamplePatch.exe"));
            // The working directory must be set before Run.
            Func<Command, bool> run = cmd => { cmd.SetWorkingDirectory(folder); return cmd.Run(true); };

            // The relative "." in /argsPath puts the log in the working folder, proving the
            // process ran there.
            Assert.True(run(new Command("SamplePatch.exe", "/ret=3 /argsPath .", new[] { 0, 3 })));
            Assert.True(File.Exists(Path.Combine(folder, "SamplePatch.log")));
            // The program returns 3, which this command does not expect.
            Assert.False(run(new Command("SamplePatch.exe", "/ret=3", new[] { 0 })));
            // A missing program gives false rather than throwing.
            Assert.False(run(new Command("Missing.exe", "", new[] { 0 })));
        }

        [Fact]
        public void DescriptionPanel_FormatsSizeAndDate()
        {
            // The panel's controls are created and read on the UI thread.
            OnUiThread(() =>
            {
                DescriptionPanel panel = new DescriptionPanel();
                Func<string, string> label = name => panel.Controls.Find(name, true)[0].Text;

                // 1048576 + 524288 bytes shows as 1.50 MB, and a date with mixed separators still
                // parses.
                panel.SetText("patch", 1048576 + 524288, "2026/11-30");
                Assert.Equal(new[] { "patch", "1.50 MB", new DateTime(2026, 11, 30).ToShortDateString() },
                    new[] { label("labelUpdateDescription"), label("labelUpdateSize"), label("labelUpdateReleaseDate") });

                // 512 bytes shows in KB, and an invalid month leaves the date empty.
                panel.SetText("patch", 512, "2026-13-01");
                Assert.Equal(new[] { "0.50 KB", "" }, new[] { label("labelUpdateSize"), label("labelUpdateReleaseDate") });
                // One byte under 1 MB still shows in KB, rounded to 1024.00, and a trailing extra
                // part leaves the date empty.
                panel.SetText("patch", 1048575, "2026-11-30-1");
                Assert.Equal(new[] { "1024.00 KB", "" }, new[] { label("labelUpdateSize"), label("labelUpdateReleaseDate") });
            });
        }
    }
}
