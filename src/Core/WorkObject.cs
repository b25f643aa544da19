namespace Evritra.EvritraPatchUtility.Core
{
    /// <summary>
    /// The state that one run of LPU hands from step to step.
    /// </summary>
    internal static class WorkObject
    {
        private static PatchInfo patchInfo = null;
        private static CrashInformation crashInformation = null;

        /// <summary>
        /// The patch that the search found
        /// </summary>
        public static PatchInfo PatchInfo
        {
            get { return patchInfo; }
            set { patchInfo = value; }
        }

        /// <summary>
        /// The crash that LPU was started for
        /// </summary>
        public static CrashInformation CrashInformation
        {
            get { return crashInformation; }
            set { crashInformation = value; }
        }
    }
}
