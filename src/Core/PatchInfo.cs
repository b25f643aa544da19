/*
 * Holds one patch entry from the manifest as a plain mutable record with defaults.
 * PatchSearcher.Search gets it from ManifestParser, runs its checks against these properties in
 * turn, and on success stores it in WorkObject.PatchInfo. Platform and ApplicabilityCommand start
 * as null, which makes Search skip their checks.
 */
using System;
using System.Management;
using Evritra.EvritraPatchUtility.Util.LocalMachine;
using Evritra.EvritraPatchUtility.LpuEnvironment;
using Evritra.EvritraPatchUtility.Util.Logging;


namespace Evritra.EvritraPatchUtility.Core {
    class PatchInfo {
        private string description = "";
        /// <summary>
        /// Either a full URL starting with "http" in any case, or a relative path that ValidatePath
        /// joins onto ConfigManager.ServerPath with a "/".
        /// </summary>
        private string cabFilePath = "";
        private Int64 size = 0;
        private string releaseDate = "2010-1-1";
        private bool needReboot = false;
        /// <summary>
        /// When true, Search rejects the patch unless ConfigManager.TestMode is set.
        /// </summary>
        private bool test = false;
        /// <summary>
        /// Null skips the platform check in Search. An empty array still passes, because
        /// ApplicabilityChecker.IsTargetedPlatform treats an empty list as matching.
        /// </summary>
        private string[] platform = null;

        /// <summary>
        /// Null skips both downloading and running an applicability command during Search.
        /// </summary>
        private Command applicabilityCommand = null;
        private Command installCommand = null;


        public string Description {
            get { return description; }
            set { description = value; }
        }


        public string CabFilePath {
            get { return cabFilePath; }
            set { cabFilePath = value; }
        }

        public Int64 Size {
            get { return size; }
            set { size = value; }
        }

        public string ReleaseDate {
            get { return releaseDate; }
            set { releaseDate = value; }
        }

        public bool NeedReboot {
            get { return needReboot; }
            set { needReboot = value; }
        }

        public bool Test {
            get { return test; }
            set { test = value; }
        }

        public string[] Platform {
            get { return platform; }
            set { platform = value; }
        }

        public Command ApplicabilityCommand {
            get { return applicabilityCommand; }
            set { applicabilityCommand = value; }
        }

        public Command InstallCommand {
            get { return installCommand; }
            set { installCommand = value; }
        }
    }
}
