namespace Evritra.EvritraPatchUtility
{
    /// <summary>
    /// Return code of LPU
    /// </summary>
    enum RetCode
    {
        /// <summary>
        /// The function executed without any errors.
        /// </summary>
        Success = 0,
        /// <summary>
        /// The update or remediation package returned 3010, indicating the need to restart the system.
        /// </summary>
        SuccessAndRestartRequired = 10,
        /// <summary>
        /// The user clicks Cancel in the Determining Applicability interface or Downloading Components interface. The user does not click Yes 
        /// when prompted to download the package or to begin installation.
        /// </summary>
        UserCancel = 1,
        /// <summary>
        /// The function terminated due to error.
        /// </summary>
        FailAndReportWER = 2,
        /// <summary>
        /// Input parameter are not valid.
        /// </summary>
        ParamsInvalid = 3,
        /// <summary>
        /// By AD policy, target LPU is disabled 
        /// </summary>
        LpuDisabledByAD = 4,
        /// <summary>
        /// By UAC deny, target LPU can't be run
        /// </summary>
        UACDenied = 5,
        /// <summary>
        /// The function terminated due to error and WER will suppressed.
        /// </summary>
        FailAndSuppressWER = 9,
        /// <summary>
        /// The function terminated due to unexpected error.
        /// </summary>
        UnexpectedError = -1,
    }
}
