/*
 * Static helpers for process setup and teardown. One sets the current thread's UI culture from the
 * LanguageOverride registry value. The other deletes the temporary extraction folder that the
 * installers create under the execute folder. Both log failures instead of throwing.
 */
using System;
using Evritra.EvritraPatchUtility.Util.Logging;
using Microsoft.Win32;
using System.Globalization;
using System.IO;
using Evritra.EvritraPatchUtility.Util;
using System.Windows.Forms;

namespace Evritra.EvritraPatchUtility.LpuEnvironment
{
    internal class LpuEnvironmentManager
    {
        public static void SetOverridingCurrentUICulture()
        {
            string strOverrideCulture = "en-US";

            // The out argument overwrites the initial text, so the culture changes only when the
            // registry value is found and is not empty. Only the calling thread is affected.
            if (RegistryUtil.GetRegistryValue<string>(RegistryHive.LocalMachine, Constants.LPUSubkey, "LanguageOverride", RegistryValueKind.String, out strOverrideCulture))
            {
                if (!strOverrideCulture.Equals(string.Empty))
                {
                    try
                    {
                        System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(strOverrideCulture);
                    }
                    catch (ArgumentException exa)
                    {
                        // An unknown culture name is logged, and the previous UI culture stays in
                        // effect.
                        EventLogger.WriteException(string.Format("The LanguageOverride setting \"{0}\" is not valid. Error message: {1}", strOverrideCulture, exa.Message));
                    }
                }
            }
        }
        public static void CleanupExtractFolder()
        {
            try
            {
                string extractFolder = Path.Combine(ConfigManager.ExecuteFolder, Constants.TEMPFOLDERNAME);
                if (Directory.Exists(extractFolder))
                {
                    // The recursive delete removes every installer's subfolder at once. A failure,
                    // such as a file still in use, is logged and otherwise ignored.
                    Directory.Delete(extractFolder, true);
                }
            }
            catch (Exception exe)
            {
                EventLogger.WriteException(string.Format("Exception occurred when cleaning the temp folder after installation. Error message: {0}", exe.Message));
            }
        }
    }
}
