/*
 * Shared base for the LPU tests. The constructor clears the registry hives, LPU's static fields,
 * the extraction folder and SamplePatch's log, then points ServerPath at one patch server process
 * shared by every test. Helpers build manifest XML from a fixed crash description. Start runs
 * Program.Main on one dedicated STA thread while a WinForms timer records screens and performs the
 * test's steps in order. PatchServerProcess runs PatchServer.exe under mono on a free loopback
 * port and collects its console output, which tests read to see what LPU requested. Tests run
 * serially because they share the registry, static state and this server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Evritra.EvritraPatchUtility;
using Evritra.EvritraPatchUtility.Core;
using Evritra.EvritraPatchUtility.LpuEnvironment;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LpuEngine.Tests
{
    /// <summary>
    /// Each test starts with an empty registry (test.sh points Mono's at temp folders), LPU's static state
    /// as at a new start, and ServerPath at the patch server stand-in.
    /// </summary>
    public abstract class LpuTest : IDisposable
    {
        protected static readonly string Base = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Fields and Values are parallel arrays: index i gives an event field and the crash value
        /// that matches CrashArgs, e.g. index 6 pairs Offset with 0x00051d61.
        /// </summary>
        protected static readonly string[] Fields = { "AppName", "AppVer", "AppLinkDate", "ModName", "ModVer", "ModLinkDate", "Offset", "ErrorCode" };
        protected static readonly string[] Values = { "test.exe", "1.0.0.0", "0x4b5c42e4", "ntdll.dll", "6.0.6001.22332", "0x4b5c42e4", "0x00051d61", "0xc0000005" };
        /// <summary>
        /// /tvt=AC goes with the AC.manifest.xml name that WriteManifest uses and that tests expect
        /// LPU to request.
        /// </summary>
        protected static readonly string[] CrashArgs = {
            "/tvt=AC", "/appname=test.exe", "/appversion=1.0.0.0", "/applinkdate=0x4b5c42e4", "/modulename=ntdll.dll",
            "/moduleversion=6.0.6001.22332", "/modulelinkdate=0x4b5c42e4", "/offset=0x00051d61", "/errorcode=0xc0000005" };

        private static PatchServerProcess server;
        protected static PatchServerProcess Server
        {
            // Created on first use and kept in a static field, so every test shares one server
            // process until the AppDomain unloads or the process exits.
            get { return server ?? (server = new PatchServerProcess(Path.Combine(Base, "rsaKeyPrivate.xml"))); }
        }

        protected LpuTest()
        {
            foreach (RegistryKey hive in new[] { Registry.CurrentUser, Registry.LocalMachine })
            {
                foreach (string key in new[] { "Software", "Hardware", "System" })
                {
                    // The false argument lets the delete pass silently when the key is already
                    // missing.
                    hive.DeleteSubKeyTree(key, false);
                }
            }
            ResetLpu();
            string extractFolder = Path.Combine(ConfigManager.ExecuteFolder, "ExtractFolder");
            // Removed so that the success test's Directory.Exists check reflects only this run.
            if (Directory.Exists(extractFolder)) Directory.Delete(extractFolder, true);
            // Cleared so that log assertions, and the File.Exists check in the Continue test, see
            // only this test's lines.
            File.Delete(SamplePatchLog);
            // Set after the wipe, since the wipe removes Software under HKLM too.
            SetValue(Registry.LocalMachine, @"Software\Evritra\LPU", "ServerPath", Server.Url);
        }

        /// <summary>LPU's static state as at a new start</summary>
        protected static void ResetLpu()
        {
            foreach (Type type in new[] { typeof(ConfigManager), typeof(WorkObject), typeof(MainForm) })
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
                {
                    // Every static field that is neither const nor readonly gets its default: zero
                    // for value types, null for references. Readonly statics keep the values they
                    // got when each type was first initialised.
                    if (!field.IsLiteral && !field.IsInitOnly)
                        field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                }
            }
            // Start reads Environment.ExitCode after Main returns, so a previous run's value must
            // not carry over.
            Environment.ExitCode = 0;
        }

        public void Dispose()
        {
            Environment.ExitCode = 0;
        }

        protected static string SamplePatchLog
        {
            // The same folder that LPU passes to SamplePatch as /argsPath.
            get { return Path.Combine(ConfigManager.ExecuteFolder, "SamplePatch.log"); }
        }

        protected static void SetValue(RegistryKey hive, string key, string name, string value)
        {
            using (RegistryKey subKey = hive.CreateSubKey(key))
            {
                subKey.SetValue(name, value);
            }
        }

        internal static CrashInformation Crash(params string[] values)
        {
            // With no values given, the crash matches the default Event exactly.
            return new CrashInformation(values.Length > 0 ? values : Values);
        }

        #region Manifests

        /// <summary>An Event that matches the crash of CrashArgs, but for the one field given.</summary>
        protected static string Event(string field = null, string value = null, bool ignore = false)
        {
            StringBuilder sb = new StringBuilder("<Event>");
            for (int i = 0; i < Fields.Length; i++)
            {
                bool other = Fields[i] == field;
                // E.g. Event("AppName", "other.exe") yields <AppName>other.exe</AppName> followed
                // by the other seven fields from Values. With ignore set, only that field gets
                // ignore="true".
                sb.AppendFormat("<{0}{1}>{2}</{0}>", Fields[i], other && ignore ? " ignore=\"true\"" : "", other ? value : Values[i]);
            }
            return sb.Append("</Event>").ToString();
        }

        protected static string Patch(string events = null, string path = "SamplePatch.exe", string before = "",
            string install = "<InstallCmd ret=\"0,10\">SamplePatch.exe /ret=0 /A /Q</InstallCmd>", bool reboot = true, string after = "",
            string description = "Fixes the crash of test.exe")
        {
            // When events is null, the patch carries one Event matching the crash. before is
            // placed between Path and InstallCmd, and after between Reboot and Fixes.
            return string.Format("<Patch><Description>{0}</Description><Size>1572864</Size><ReleaseDate>2026-11-30</ReleaseDate>" +
                "<Path>{1}</Path>{2}{3}<Reboot>{4}</Reboot>{5}<Fixes>{6}</Fixes></Patch>",
                description, path, before, install, reboot ? "true" : "false", after, events ?? Event());
        }

        protected static string SelfUpdator(string version)
        {
            return "<SelfUpdator><Version>" + version + "</Version><Path>SamplePatch.exe</Path>" +
                "<InstallCmd ret=\"0\">SamplePatch.exe /selfupdate</InstallCmd></SelfUpdator>";
        }

        protected static string Manifest(params string[] items)
        {
            // One element a line, as manifests are written: ManifestParser reads past an element that a closing tag adjoins.
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + ("<Manifest>" + string.Concat(items) + "</Manifest>").Replace("><", ">\n<");
        }

        /// <summary>Writes a manifest (signed by the server when it is asked for) and returns its local path.</summary>
        protected static string WriteManifest(string folder, params string[] items)
        {
            // A fixed name, so a later call in the same folder overwrites the earlier manifest.
            string path = Path.Combine(folder, "AC.manifest.xml");
            File.WriteAllText(path, Manifest(items));
            return path;
        }

        #endregion

        #region Driving the wizard

        protected class Run
        {
            public int ExitCode;
            /// <summary>
            /// Names of MainForm's active MDI child in order of appearance; a name equal to the
            /// last one is not added again.
            /// </summary>
            public List<string> Screens = new List<string>();
        }

        /// <summary>
        /// Runs LPU's Main as the crash reporter starts it, doing each step, in order, on a timer tick until the step
        /// returns true. The steps see the screens as a user does.
        /// </summary>
        protected static Run Start(string[] args, params Func<bool>[] steps)
        {
            Run run = new Run();
            Exception error = null;
            OnUiThread(() =>
            {
                int next = 0;
                bool hooked = false;
                // One minute for the whole run, measured from when the work starts on the UI
                // thread.
                DateTime deadline = DateTime.Now.AddSeconds(60);
                EventHandler record = delegate
                {
                    Form screen = MainForm.Instance.ActiveMdiChild;
                    if (screen != null && (run.Screens.Count == 0 || run.Screens.Last() != screen.Name))
                        run.Screens.Add(screen.Name);
                };
                // Created on the UI thread before Main runs, so its 50 ms ticks arrive inside
                // Main's message loop.
                using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
                {
                    timer.Tick += delegate
                    {
                        try
                        {
                            // Deferred to the first tick because MainForm.Instance exists only
                            // once Main has started.
                            if (!hooked)
                                MainForm.Instance.MdiChildActivate += record;
                            hooked = true;
                            // Also called on every tick, to catch a screen activated before the
                            // handler was attached.
                            record(null, null);
                            // Only one step is tried per tick; a step that returns false is tried
                            // again on the next tick.
                            if (next < steps.Length && steps[next]())
                                next++;
                            if (DateTime.Now > deadline)
                                throw new TimeoutException(string.Format("Step {0} not done; screens {1}", next, string.Join(", ", run.Screens)));
                        }
                        catch (Exception e)
                        {
                            // Stopping the timer and calling Application.Exit ends Main's message
                            // loop, so Invoke returns and the error is rethrown afterwards.
                            error = e;
                            timer.Stop();
                            Application.Exit();
                        }
                    };
                    timer.Start();
                    // Main is a non-public static method, so it is found by reflection. The
                    // argument array is wrapped as its single parameter.
                    typeof(Program).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { args });
                }
                // Main returned while steps were still waiting.
                if (error == null && next < steps.Length)
                    error = new Exception(string.Format("LPU exited before step {0}; screens {1}", next, string.Join(", ", run.Screens)));
            });
            if (error != null) throw error;
            // ResetLpu zeroed this value, so a run that never sets it reports 0.
            run.ExitCode = Environment.ExitCode;
            return run;
        }

        /// <summary>
        /// Queue of work for the single UI thread; GetConsumingEnumerable blocks until something is
        /// added.
        /// </summary>
        private static readonly System.Collections.Concurrent.BlockingCollection<Action> uiWork = new System.Collections.Concurrent.BlockingCollection<Action>();

        /// <summary>
        /// Runs the action on the one thread where every control of the tests is made: Mono's WinForms stops
        /// delivering timer ticks once controls were made on another thread.
        /// </summary>
        protected static void OnUiThread(Action action)
        {
            lock (uiWork)
            {
                // The lock lets only the first caller create the thread.
                if (uiThread == null)
                {
                    uiThread = new Thread(() => { foreach (Action work in uiWork.GetConsumingEnumerable()) work(); });
                    // Background, so this endless consumer does not keep the test process alive.
                    uiThread.IsBackground = true;
                    // WinForms needs a single-threaded apartment.
                    uiThread.SetApartmentState(ApartmentState.STA);
                    uiThread.Start();
                }
            }
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                // done is set even when action throws, so the caller never waits forever. The
                // error is kept to rethrow on the caller's thread.
                uiWork.Add(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null) throw new Exception("On the UI thread: " + error.Message, error);
        }

        private static Thread uiThread;

        protected static string[] Args(params string[] more)
        {
            // A parameter given again replaces the crash's own.
            return CrashArgs.Where(a => !more.Any(m => m.Split('=')[0] == a.Split('=')[0])).Concat(more).ToArray();
        }

        protected static Control Find(string form, string control)
        {
            // Only visible forms count, and the search covers nested controls. Hidden controls
            // count as absent, so steps keep waiting for them.
            Form open = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == form && f.Visible);
            Control found = open == null ? null : open.Controls.Find(control, true).FirstOrDefault();
            return found != null && found.Visible ? found : null;
        }

        protected static bool Click(string form, string button)
        {
            Control found = Find(form, button);
            if (found == null) return false;
            ((Button)found).PerformClick();
            return true;
        }

        protected static string Text(string form, string control)
        {
            Control found = Find(form, control);
            // Null while the control is absent, so text comparisons in steps stay false until it
            // is shown.
            return found == null ? null : found.Text;
        }

        #endregion

        /// <summary>
        /// Runs mono with the arguments and returns its exit code; fails after a minute, or kills it once until is true.
        /// </summary>
        protected static int? Mono(string arguments, Func<bool> until = null)
        {
            using (Process process = Process.Start(new ProcessStartInfo("mono", arguments) { UseShellExecute = false }))
            {
                // Polls every 100 ms, so the limit of 600 polls is about one minute.
                for (int i = 0; !process.WaitForExit(100); i++)
                {
                    if (until != null && until())
                    {
                        process.Kill();
                        // Null tells the caller that the process was killed because until became
                        // true, not that it exited.
                        return null;
                    }
                    if (i > 600)
                    {
                        process.Kill();
                        throw new TimeoutException("mono " + arguments);
                    }
                }
                return process.ExitCode;
            }
        }
    }

    /// <summary>
    /// The patch server stand-in of stubs/PatchServer, serving a temp folder with SamplePatch.exe on a port of its own.
    /// </summary>
    public sealed class PatchServerProcess : IDisposable
    {
        /// <summary>
        /// A GUID makes each server's folder unique, so a second server in a test does not share
        /// files with the shared one.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "lpu-www-" + Guid.NewGuid().ToString("N"));
        public readonly string Url;
        private readonly StringBuilder output = new StringBuilder();
        private readonly Process process;

        public PatchServerProcess(string keyFile)
        {
            Directory.CreateDirectory(Folder);
            // Puts SamplePatch.exe where the default Patch and SelfUpdator paths point.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SamplePatch.exe"), Path.Combine(Folder, "SamplePatch.exe"));
            // Port 0 lets the operating system choose a free loopback port. The listener is
            // stopped straight away so that PatchServer can bind that port.
            TcpListener free = new TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // The trailing "/" that HttpListener prefixes need is added only in the server's
            // arguments.
            Url = "http://127.0.0.1:" + port;

            ProcessStartInfo psi = new ProcessStartInfo("mono", string.Format("\"{0}\" \"{1}\" {2}/ \"{3}\"",
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PatchServer.exe"), Folder, Url, keyFile));
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            process = Process.Start(psi);
            // Lines are appended under the same lock that Output reads under.
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            // Kills the server when the test run unloads or exits.
            AppDomain.CurrentDomain.DomainUnload += delegate { Dispose(); };
            AppDomain.CurrentDomain.ProcessExit += delegate { Dispose(); };

            // Waits up to 100 × 100 ms for the server's "Serving" line, then goes on regardless.
            for (int i = 0; i < 100 && !Output.Contains("Serving"); i++) Thread.Sleep(100);
        }

        /// <summary>What the server printed: a line a request, with its user agent.</summary>
        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        public void Dispose()
        {
            // Dispose can run from the using block and from both AppDomain handlers. An
            // InvalidOperationException from a process that is already gone is ignored.
            try { if (!process.HasExited) process.Kill(); } catch (InvalidOperationException) { }
        }
    }
}
