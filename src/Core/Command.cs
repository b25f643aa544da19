using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Evritra.EvritraPatchUtility.Util.Logging;

namespace Evritra.EvritraPatchUtility.Core
{
    /// <summary>
    /// A command line of the manifest with the return codes that mean success
    /// </summary>
    internal class Command
    {
        private string fileName;
        private string arguments;
        private int[] expectedReturnCodes;
        private string workingDirectory = string.Empty;

        public Command(string fileName, string arguments, int[] expectedReturnCodes)
        {
            this.fileName = fileName;
            this.arguments = arguments;
            this.expectedReturnCodes = expectedReturnCodes;
        }

        public string FileName
        {
            get { return fileName; }
        }

        public string Arguments
        {
            get { return arguments; }
        }

        public int[] ExpectedReturnCodes
        {
            get { return expectedReturnCodes; }
        }

        public void SetWorkingDirectory(string workingDirectory)
        {
            this.workingDirectory = workingDirectory;
        }

        /// <summary>
        /// Run the command in the working directory and wait for it.
        /// </summary>
        /// <param name="useOutput">Write the standard output of the command to the log</param>
        /// <returns>True if the return code is one of the expected return codes</returns>
        public bool Run(bool useOutput)
        {
            bool isRunSuc = false;

            // A program that lies in the working directory, as a downloaded command does, is started from there.
            string program = Path.Combine(workingDirectory, Path.GetFileName(fileName));
            if (!File.Exists(program))
            {
                program = fileName;
            }

            ProcessStartInfo psi = new ProcessStartInfo(program, arguments);
            psi.WorkingDirectory = workingDirectory;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = useOutput;

            try
            {
                using (Process proc = Process.Start(psi))
                {
                    if (useOutput)
                    {
                        EventLogger.WriteInfo(string.Format("Output of command \"{0}\", arguments \"{1}\": \n{2}",
                            program, arguments, proc.StandardOutput.ReadToEnd()));
                    }
                    proc.WaitForExit();
                    isRunSuc = ((IList<int>)expectedReturnCodes).Contains(proc.ExitCode);
                    if (!isRunSuc)
                    {
                        EventLogger.WriteError(string.Format("The return code of command \"{0}\", arguments \"{1}\" in working directory \"{2}\" is {3}, which does not match any of the expected return codes.",
                            program, arguments, workingDirectory, proc.ExitCode));
                    }
                }
            }
            catch (Exception ex)
            {
                EventLogger.WriteException(string.Format("Exception occurred while running command \"{0}\". Error message: {1}", program, ex.Message));
            }

            return isRunSuc;
        }
    }
}
