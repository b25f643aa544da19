using System;
using System.Security.Principal;

namespace Evritra.EvritraPatchUtility.Util
{
    internal class SecurityUtil
    {
        /// <summary>
        /// Whether the system is Windows Vista or higher
        /// </summary>
        public static bool IsVistaOrHigher()
        {
            OperatingSystem os = Environment.OSVersion;
            return os.Platform == PlatformID.Win32NT && os.Version.Major >= 6;
        }

        /// <summary>
        /// Whether the current user is in the Administrators role
        /// </summary>
        public static bool IsAdmin()
        {
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
