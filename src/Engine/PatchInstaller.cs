/*
 * Unpacks a downloaded patch package into a fresh temporary folder and runs its install command
 * there. The constructor picks a random subfolder under the execute folder's temp area and takes
 * the command, arguments and accepted exit codes from the PatchInfo. Install first runs the
 * package itself with /T: set to that folder. Only if that step exits with 0 does it start the
 * install program and check its exit code against the accepted list. Failures are logged and
 * reported as false rather than thrown.
 */
using System;
using Evritra.EvritraPatchUtility.Core;
using Evritra.EvritraPatchUtility.Util.Logging;
using System.IO;
using System.Diagnostics;
using Evritra.EvritraPatchUtility.Util;
using Evritra.EvritraPatchUtility.LpuEnvironment;
using System.Collections.Generic;

namespace Evritra.EvritraPatchUtility.Engine
{
    internal class PatchInstaller
    {
        private PatchInfo p;
        private string cabFilePath;
        private string extractWorkingDir;
        private string extractCommand;
        private string extractArgs;
        private string installWorkingDir;
        private string installCommand;
        private string installArgs;
        private int[] expectedInstallRetCodes;

        public PatchInstaller(PatchInfo p, string cabFilePath)
        {
            this.p = p;
            this.cabFilePath = cabFilePath;

            // Dropping the dot from the random file name gives a plain folder name, so each
            // installer gets its own folder. CleanupExtractFolder later removes the whole temp
            // area.
            string unique = Path.Combine(Constants.TEMPFOLDERNAME, Path.GetRandomFileName().Replace(".", ""));
            installWorkingDir = Path.Combine(ConfigManager.ExecuteFolder, unique);
            if (!Directory.Exists(installWorkingDir))
            {
                Directory.CreateDirectory(installWorkingDir);
            }

            //Extract
            extractCommand = cabFilePath;
            extractArgs = "/T:\"" + installWorkingDir + "\"";
            // Extraction runs from the folder that holds the package.
            extractWorkingDir = Path.GetDirectoryName(cabFilePath);

            //Install
            installCommand = p.InstallCommand.FileName;
            installArgs = p.InstallCommand.Arguments;
            expectedInstallRetCodes = p.InstallCommand.ExpectedReturnCodes;
        }

        public bool Install()
        {
            if (!Extract())
            {
                return false;
            }

            bool isInstallSuc = false;
            int retCode = int.MinValue;


            // Passes the execute folder to the installer, quoted so that paths containing spaces
            // stay one argument.
            installArgs = installArgs + " /argsPath \"" + ConfigManager.ExecuteFolder + "\"";


            string installProgram = Path.Combine(installWorkingDir, installCommand);
            // Prefers the program extracted into the working folder. If no such file exists there,
            // the command is started by the name given in the manifest.
            ProcessStartInfo psi = new ProcessStartInfo(File.Exists(installProgram) ? installProgram : installCommand, installArgs);
            psi.WorkingDirectory = installWorkingDir;
            Process proc = new Process();
            proc.StartInfo = psi;

            //Running as normal user.
            if (SecurityUtil.IsVistaOrHigher() && !SecurityUtil.IsAdmin())
            {
                // Without admin rights on Vista or later, the runas verb asks the user for
                // elevation before starting the installer.
                proc.StartInfo.Verb = "runas";
            }
            try
            {
                proc.Start();
                proc.WaitForExit();
                retCode = proc.ExitCode;
                // Example: with accepted codes {0, 3010}, an exit code of 3010 counts as success.
                // Any other code is logged and leads to false.
                isInstallSuc = ((IList<int>)expectedInstallRetCodes).Contains(retCode);
                if (!isInstallSuc)
                {
                    EventLogger.WriteError(
                        string.Format(
                        "The return code of install command \"{0}\", installArgs \"{1}\" in working directory \"{2}\" is {3}, which does not match any of the expected return codes.",
                            installCommand, installArgs, installWorkingDir, retCode));
                }

            }
            catch (Exception ex)
            {
                // An exception from starting the process, such as the user declining elevation, is
                // logged, and Install returns false.
                EventLogger.WriteException("Exception occurred while installing patch. Error Message: \n" + ex.Message);
            }
            finally
            {
                if (proc != null)
                {
                    proc.Close();
                }
            }

            return isInstallSuc;
        }

        private bool Extract()
        {
            bool isExtractSuc = false;
            int retCode = int.MinValue;

            ProcessStartInfo psi = new ProcessStartInfo(extractCommand, extractArgs);
            psi.WorkingDirectory = extractWorkingDir;
            Process proc = new Process();
            proc.StartInfo = psi;
            try
            {
                proc.Start();
                proc.WaitForExit();
                retCode = proc.ExitCode;

                // Only exit code 0 counts as a successful extraction.
                if (retCode == 0)
                {
                    isExtractSuc = true;
                }
                else
                {
                    EventLogger.WriteError(
                        string.Format("The return code of extract command \"{0}\", extractArgs \"{1}\" in working directory \"{2}\" is {3}. which does not match any of the expected return codes.",
                        extractCommand, extractArgs, extractWorkingDir, retCode));
                }

            }
            catch (Exception ex)
            {
                EventLogger.WriteException("Exception occurred while extracting patch. Error Message: \n" + ex.Message);
            }
            finally
            {
                if (proc != null)
                {
                    proc.Close();
                }
            }

            return isExtractSuc;
        }

    }
}
