/*
 * Fetches the self updating patch named in a manifest entry and installs it in one blocking call.
 * Install builds the download URL and picks a local path in the temp folder beside the executable.
 * PatchInstaller runs only after PatchDownloader reports success, and the outcome is logged either
 * way.
 */
using System;
using System.IO;
using Evritra.EvritraPatchUtility.Core;
using Evritra.EvritraPatchUtility.LpuEnvironment;
using Evritra.EvritraPatchUtility.Util.Logging;

namespace Evritra.EvritraPatchUtility.Engine
{
    /// <summary>
    /// Download and install the self updating patch of LPU
    /// </summary>
    internal class LpuSelfUpdator
    {
        /// <summary>
        /// Download the self updating patch described in the manifest and install it.
        /// </summary>
        /// <param name="selfUpdator">The self updating patch</param>
        /// <returns>True if the patch is installed</returns>
        public static bool Install(PatchInfo selfUpdator)
        {
            string serverPath;
            // A CabFilePath that starts with http, in any case, is used as a full URL. Any other
            // value is joined to ConfigManager.ServerPath, so "patches/a.cab" becomes ServerPath +
            // "/patches/a.cab".
            if (selfUpdator.CabFilePath.Trim().StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                serverPath = selfUpdator.CabFilePath;
            }
            else
            {
                serverPath = ConfigManager.ServerPath + "/" + selfUpdator.CabFilePath;
            }
            // Only the file name part is kept, so "patches/a.cab" is saved as a.cab in the temp
            // folder.
            string localPath = Path.Combine(Path.Combine(ConfigManager.ExecuteFolder, Constants.TEMPFOLDERNAME), Path.GetFileName(selfUpdator.CabFilePath));

            // These are progress counters that the downloader fills in by reference; nothing here
            // reads them afterwards.
            long totalSize = 0;
            long downloadedBytes = 0;
            int counter = 0;
            bool bDownloading = false;
            PatchDownloader downloader = new PatchDownloader(serverPath, localPath, null);
            // The && stops the installer from running when the download fails.
            bool isInstallSuc = downloader.Download(ref totalSize, ref downloadedBytes, ref counter, ref bDownloading, null)
                && new PatchInstaller(selfUpdator, localPath).Install();

            if (isInstallSuc)
            {
                EventLogger.WriteInfo(string.Format("The self updating patch {0} is installed.", serverPath));
            }
            else
            {
                EventLogger.WriteError(string.Format("Failed to download or install the self updating patch {0}.", serverPath));
            }
            return isInstallSuc;
        }
    }
}
