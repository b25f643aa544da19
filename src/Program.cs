/*
 * Sets the UI culture, stops early when LPU is disabled, then reads the crash and display settings
 * from the command line into WorkObject and ConfigManager. After that it runs the main form. Each
 * early exit and the outer catch set Environment.ExitCode to a RetCode value, which the process
 * returns because Main is void.
 */
using System;
using System.Windows.Forms;
using Evritra.EvritraPatchUtility.Core;
using Evritra.EvritraPatchUtility.LpuEnvironment;
using Evritra.EvritraPatchUtility.Util.Logging;

namespace Evritra.EvritraPatchUtility
{
    static class Program
    {
        /// <summary>
        /// The main entry point of LPU. The exit code is one of <see cref="RetCode"/>.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                LpuEnvironmentManager.SetOverridingCurrentUICulture();

                if (!ConfigManager.LpuIsEnabled)
                {
                    EventLogger.WriteWarning("LPU is disabled by policy.");
                    Environment.ExitCode = (int)RetCode.LpuDisabledByAD;
                    return;
                }

                ParameterParser parser = new ParameterParser(args);
                try
                {
                    // Only an ArgumentException from parsing maps to ParamsInvalid; any other
                    // exception falls to the outer catch as UnexpectedError.
                    WorkObject.CrashInformation = CrashInformation.GetCrashInfoFromParameterParser(parser);
                }
                catch (ArgumentException ex)
                {
                    EventLogger.WriteError(string.Format("The crash information in the parameters is not valid. Error message: {0}", ex.Message));
                    Environment.ExitCode = (int)RetCode.ParamsInvalid;
                    return;
                }

                ConfigManager.TVT = parser["tvt"];
                ConfigManager.Title = parser["title"];
                ConfigManager.IconPath = parser["icon"];
                // Any non-null value for continue sets the flag; its content is not looked at.
                ConfigManager.ContinueAfterSelfUpdate = parser["continue"] != null;

                Application.EnableVisualStyles();
                Application.Run(MainForm.Instance);
                // Runs only after the message loop ends normally; if Application.Run throws, this
                // cleanup is skipped.
                LpuEnvironmentManager.CleanupExtractFolder();
            }
            catch (Exception ex)
            {
                EventLogger.WriteException(string.Format("Unexpected exception occurred. Error message: {0}\n{1}", ex.Message, ex.StackTrace));
                Environment.ExitCode = (int)RetCode.UnexpectedError;
            }
        }
    }
}
