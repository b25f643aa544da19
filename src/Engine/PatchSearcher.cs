/*
 * Finds the patch for one crash and checks it in stages. First it gets the manifest, either
 * freshly downloaded or reused from the install folder when the server reports it unchanged. The
 * manifest's signature is checked, then its schema, and only then is it parsed. It may hand
 * control to a self-updater, then looks up the patch for the crash and checks its test flag,
 * platform, optional applicability command and the reachability of its cab file. Only a patch that
 * passes every check is stored in WorkObject.PatchInfo. Some failures are returned as false;
 * others propagate as exceptions.
 */
using System;
using System.IO;
using System.Net;
using Evritra.EvritraPatchUtility.Exceptions;
using Evritra.EvritraPatchUtility.LpuEnvironment;
using Evritra.EvritraPatchUtility.Util.Logging;
using Evritra.EvritraPatchUtility.Core;
using Evritra.EvritraPatchUtility.BackgroundWorkers;


namespace Evritra.EvritraPatchUtility.Engine {
    /// <summary>
    /// This class provides methods to search a matched patch on server.
    /// </summary>
    internal class PatchSearcher {

        /// <summary>
        /// Set once by the constructor. It is used only to look up the patch in the manifest and to
        /// build the message when none is found.
        /// </summary>
        private CrashInformation crashInformation;

        /// <summary>
        /// Initializer
        /// </summary>
        /// <param name="crashInformation"></param>
        public PatchSearcher(CrashInformation crashInformation) {
            this.crashInformation = crashInformation;
        }

        /// <summary>
        /// Read the manifest on server, search a matched patch according to the crash information. Exceptions would be thrown when failures are found in this process.
        /// </summary>
        /// <exception cref="ConnectionFailureException">Failed to connect to server.</exception>
        /// <returns>If the search succeed or not.</returns>
        /// <remarks>If succeed, the matched is saved in WorkObject for following use.</remarks>
        public bool Search() {
			String manifestLocalFilePath = string.Empty;

            #region download manifest

            HttpFileDownloadInfo downloadResult;

            // Can throw UriFormatException or ConnectionFailureException, which leave Search
            // unhandled.
            downloadResult = DownloadManifest();
            if (downloadResult.HttpStatus == HttpStatusCode.OK) {
                // The last-modified value is kept in ConfigManager only when the server sent one.
                if (downloadResult.DateLastModified != null) {
                    string dateLastModified = downloadResult.DateLastModified.Value.ToString();
                    ConfigManager.LastModifiedOfManifest = dateLastModified;
                }
                manifestLocalFilePath = downloadResult.AbsoulteFileName;
            }
            else if (downloadResult.HttpStatus == HttpStatusCode.NotModified) {
                EventLogger.WriteInfo("The manifest file has not been modified since last download, so it will not be downloaded again.");
                // On 304 Not Modified, nothing was fetched, so the path points to the copy named
                // TVT + ".manifest.xml" in InstallDir rather than to ExecuteFolder, where fresh
                // downloads go.
                manifestLocalFilePath = Path.Combine(ConfigManager.InstallDir, ConfigManager.TVT + ".manifest.xml");
            }
            else {
                EventLogger.WriteError("Failed to download the manifest file.");
                return false;
            }

            #endregion


            #region XSD and Signature verification

            // The signature is checked first, then the schema. The file reaches ManifestParser
            // only after both checks pass.
            bool sigIsVerify = XmlValidator.VerifySignature(ConfigManager.RSAPublicKeyPath, manifestLocalFilePath);
            if (!sigIsVerify) {
                EventLogger.WriteError("The signature of manifest file did not pass validation.");
                return false;
            }

            bool xsdIsVerify = XmlValidator.VerifySchema(ConfigManager.ManifestSchemaPaths, manifestLocalFilePath);
            if (!xsdIsVerify) {
                EventLogger.WriteError("The manifest file did not pass XSD schema validation.");
                return false;
            }

            #endregion


            #region Parse Manifest And Search Patch Information.

            ManifestParser man = new ManifestParser(manifestLocalFilePath);
			
			// Unless this run already follows a self-update, a successful self-updater install
			// ends the process with exit code -1, so no patch search happens in that run.
			if(!ConfigManager.ContinueAfterSelfUpdate) {
                PatchInfo selfUpdator = man.GetSelfUpdator();
                if(selfUpdator != null) {
                    if(LpuSelfUpdator.Install(selfUpdator)) {
                        System.Environment.Exit(-1);
                    }
                }
			}
			
			
            PatchInfo downloadpackage = man.GetPatchInfo(crashInformation);
            if (downloadpackage == null) {
                // A missing match is raised as an exception rather than returned as false. The
                // message carries all eight upper-cased crash fields from
                // CrashInformation.ToString.
                throw new WEREventIDNotFoundException(
                    string.Format("No patch is found in manifest file that matches the WER event\n {0}.", crashInformation.ToString())
                );

            }

            // Check if the patch is test patch. Or reject test patch in "Active" mode.

            if (downloadpackage.Test) {
                if (!ConfigManager.TestMode) {
                    EventLogger.WriteError("Test patch can not be downloaded in Active Mode.");
                    return false;
                }
            }

            // Check if the patch is for the targeted platform.

            if (downloadpackage.Platform != null) {
                // Returns true if any non-empty platform entry matches this machine. Entries that
                // fail to parse count as non-matching.
                if (!ApplicabilityChecker.IsTargetedPlatform(downloadpackage.Platform)) {
                    EventLogger.WriteError("The system is not one of the targeted system.");
                    return false;
                }
            }


            // Check if ApplicabilityCMD exists, Download and check ApplicabilityCMD.

            if (downloadpackage.ApplicabilityCommand != null) {
                // Only the ArgumentException for an empty file name is turned into false.
                // UriFormatException and ConnectionFailureException still propagate out of Search.
                try {
                    downloadResult = DownloadApplicabilityCMD(downloadpackage.ApplicabilityCommand);
                }
                catch (ArgumentException) {
                    return false;
                }

                if (downloadResult.HttpStatus != HttpStatusCode.OK) {
                    EventLogger.WriteError("Failed to download the ApplicabilityCMD file.");
                    return false;
                }

                // The command runs with its working directory set to the same temp folder that
                // DownloadApplicabilityCMD saved it into.
                if (!ApplicabilityChecker.Verify(downloadpackage.ApplicabilityCommand)) {
                    EventLogger.WriteError("ApplicabilityCMD failed.");
                    return false;
                }
            }


            // Check if Path exist?
            if (!ValidatePath(downloadpackage.CabFilePath)) {
                // This covers both an invalid link and a server that does not confirm the file.
                // ValidatePath returns false for either, and for any exception.
                EventLogger.WriteError(string.Format("The link in <Path> element \"{0}\" is not valid, or the file does not exist on server.", downloadpackage.CabFilePath));
                return false;
            }


            #endregion

            // Reached only after every check above has passed. Each failure returns or throws
            // before this line, so the shared WorkObject is never given a rejected patch.
            WorkObject.PatchInfo = downloadpackage;

            return true;
        }

        /// <summary>
        /// Download manifest file from Server !
        /// </summary>
        /// <returns>Download result of the manifest file</returns>
        /// <exception cref="ConnectionFailureException">Connection Exception</exception>
        private HttpFileDownloadInfo DownloadManifest() {
            // Get the ServerPath for manifest
            Uri uri = null;
            string url = ConfigManager.ManifestServerPath;
            try {
                uri = new Uri(url);
            }
            catch (UriFormatException ex) {
                EventLogger.WriteException(string.Format("Manifest file path \"{0}\" is not valid Uri format. Error message: {1}", url, ex.Message));
                // The exception is logged and rethrown unchanged, so the caller of Search sees the
                // original error.
                throw;
            }

            HttpFileDownloadInfo result = null;
            HttpFileDownloader downloader = new HttpFileDownloader(ConfigManager.UserAgent);

            try {
                // Fresh manifests are written to ExecuteFolder, and the returned info's
                // AbsoulteFileName is used as the path to verify.
                result = downloader.DownloadFile(uri, ConfigManager.ExecuteFolder, true);
            }
            catch (ConnectionFailureException) {
                EventLogger.WriteException(string.Format("Connection failure while downloading manifest file {0}.", url));
                throw;
            }

            return result;
        }

        /// <summary>
        /// Download ApplicabilityChecker command file specifed in manifest to ExtractFolder directory under executing folder.
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns>Download result of the command file</returns>
        private HttpFileDownloadInfo DownloadApplicabilityCMD(Command cmd) {
            HttpFileDownloadInfo result = null;

            // The file name doubles as a location. A name such as "check.cmd" becomes ServerPath +
            // "/check.cmd", while a name starting with "http" in any case is used as an absolute
            // URL.
            string fileName = cmd.FileName;

            if (string.IsNullOrEmpty(fileName)) {
                throw new ArgumentException("The ApplicabilityCMD file name is null or empty.", "cmd");
            }

            Uri uri = null;
            try {
                if (fileName.Trim().StartsWith("http", StringComparison.OrdinalIgnoreCase)) {
                    uri = new Uri(fileName.Trim());
                }
                else {
                    uri = new Uri(ConfigManager.ServerPath + "/" + fileName.Trim());
                }
            }
            catch (UriFormatException ex) {
                EventLogger.WriteException(string.Format("ApplicabilityCMD file path \"{0}\" is not valid Uri format. Error Message: {1}", fileName, ex.Message));
                throw;
            }


            HttpFileDownloader downloader = new HttpFileDownloader(ConfigManager.UserAgent);

            try {

                // This must match the working directory that ApplicabilityChecker.Verify sets, or
                // the command would not find its own file.
                string directory = Path.Combine(ConfigManager.ExecuteFolder, Constants.TEMPFOLDERNAME);

                result = downloader.DownloadFile(uri, directory, true);
            }
            catch (ConnectionFailureException) {
                EventLogger.WriteException(string.Format("Connection failure while downloading ApplicabilityCMD file {0}.", uri.AbsolutePath));
                throw;
            }

            return result;
        }

        /// <summary>
        /// Validate if the path refers to a existing path
        /// </summary>
        /// <param name="path">Path specified to validate</param>
        /// <returns>Return true if path is legal and accessible,Or false</returns>
        private bool ValidatePath(string path) {
            bool bIsValid = false;

            if (!string.IsNullOrEmpty(path)) {
                try {
                    string uri = string.Empty;

                    // Uses the same rule as DownloadApplicabilityCMD: a path starting with "http"
                    // is used as is, and any other path is appended to ServerPath after a "/".
                    if (path.Trim().StartsWith("http", StringComparison.OrdinalIgnoreCase)) {
                        uri = path;
                    }
                    else {
        
				        uri = ConfigManager.ServerPath + "/" + path;
                    }

                    Uri pathUri = new Uri(uri);
                    HttpFileDownloader downloader = new HttpFileDownloader(ConfigManager.UserAgent);

					// Any exception, whether from building the Uri or from CheckFile, is swallowed
					// and reported as an invalid path.
					bIsValid = downloader.CheckFile(pathUri);
                }
                catch (Exception) {
                    bIsValid = false;
                }
            }

            return bIsValid;
        }

    }
}
