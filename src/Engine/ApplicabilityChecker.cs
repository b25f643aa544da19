using System;
using System.IO;
using Evritra.EvritraPatchUtility.Core;
using Evritra.EvritraPatchUtility.Util.LocalMachine;
using Evritra.EvritraPatchUtility.Util.Logging;
using Evritra.EvritraPatchUtility.LpuEnvironment;

namespace Evritra.EvritraPatchUtility.Engine
{
    /// <summary>
    /// Verify if the patch is applicable
    /// </summary>
    internal class ApplicabilityChecker
    {
        /// <summary>
        /// Check platforms in array
        /// </summary>
        /// <param name="platforms"></param>
        /// <returns></returns>
        internal static bool IsTargetedPlatform(string[] platforms)
        {
            // An empty array matches any system. Empty entries are skipped, so an array holding
            // only empty strings matches nothing. The first matching entry ends the loop.
            bool matched = false;

            if (platforms.Length > 0)
            {
                foreach (string platform in platforms)
                {
                    if (platform == string.Empty)
                        continue;

                    if (IsTargetedPlatform(platform))
                    {
                        matched = true;
                        break;
                    }
                }
            }
            else
            {
                matched = true;
            }

            return matched;
        }

        /// <summary>
        /// Validate if this system is targeted platform.
        /// </summary>
        /// <param name="platform">Modle type,bios version and os type of the platform to be checked</param>
        /// <returns>True for success</returns>
        private static bool IsTargetedPlatform(string platform)
        {
            // A string that Platform rejects with ArgumentException is logged and counts as not
            // matching. Other exceptions reach the caller.
            bool bIsTargetedPlatform = false;
            if (!string.IsNullOrEmpty(platform))
            {
                try
                {
                    Platform p = new Platform(platform);
                    bIsTargetedPlatform = p.IfTargeting();
                }
                catch (ArgumentException ex)
                {
                    EventLogger.WriteError(string.Format("{0} is not a valid platform. Error message: {1}", platform, ex.Message));
                }
            }
            return bIsTargetedPlatform;
        }

        /// <summary>
        /// Execute applicability check command line.
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        internal static bool Verify(Command cmd)
        {
            // Runs in the same temp folder that PatchSearcher downloads the command file into.
            cmd.SetWorkingDirectory(Path.Combine(ConfigManager.ExecuteFolder, Constants.TEMPFOLDERNAME));
            bool useOutput = true;
            return cmd.Run(useOutput);
        }
    }
}
