/*
 * Parses a four-part platform string and checks it against values read from the registry under
 * HKLM. The constructor keeps "*" as a wildcard for the two text parts and as null for the two
 * enum parts. IfTargeting tests each part that is not a wildcard in order and returns false at the
 * first mismatch or unreadable value. The enum parts are compared by bitwise AND, so a target
 * value that shares any bit with the machine's value matches.
 */
using System;
using Microsoft.Win32;

namespace Evritra.EvritraPatchUtility.Util.LocalMachine
{
    /// <summary>
    /// A targeted platform of a patch: MachineType.BIOSVersion.OSEdition.CPUArchitecture, where * matches anything.
    /// </summary>
    internal class Platform
    {
        private const string ANY = "*";
        private const string BIOSKey = @"HARDWARE\DESCRIPTION\System\BIOS";
        private const string OSKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        private const string EnvironmentKey = @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment";

        private string machineType;
        private string biosVersion;
        private OS_Edition? osEdition = null;
        private CPUArchitecture? cpuArchitecture = null;

        /// <summary>
        /// Initializer
        /// </summary>
        /// <param name="platform">Platform string such as 2241.*.Win7Professional.X64</param>
        /// <exception cref="ArgumentException">The platform string is not valid.</exception>
        public Platform(string platform)
        {
            // Splitting on dots means no part can contain a dot: "2241.*.Win7Professional.X64"
            // gives four parts, but a BIOS version such as "1.2" gives five and throws.
            string[] parts = platform.Trim().Split('.');
            if (parts.Length != 4)
            {
                throw new ArgumentException(string.Format("The platform \"{0}\" does not have the four parts MachineType.BIOSVersion.OSEdition.CPUArchitecture.", platform));
            }

            machineType = parts[0].Trim();
            biosVersion = parts[1].Trim();
            if (parts[2].Trim() != ANY)
            {
                // Enum.Parse ignores case here and throws ArgumentException for an unknown name.
                osEdition = (OS_Edition)Enum.Parse(typeof(OS_Edition), parts[2].Trim(), true);
            }
            if (parts[3].Trim() != ANY)
            {
                cpuArchitecture = (CPUArchitecture)Enum.Parse(typeof(CPUArchitecture), parts[3].Trim(), true);
            }
        }

        /// <summary>
        /// Whether this machine is the platform
        /// </summary>
        public bool IfTargeting()
        {
            if (machineType != ANY)
            {
                string model = GetMachineValue(BIOSKey, "SystemProductName");
                // The machine type is a prefix match, so 2241 accepts a SystemProductName such as
                // "2241ABC".
                if (model == null || !model.StartsWith(machineType, StringComparison.OrdinalIgnoreCase)) return false;
            }

            if (biosVersion != ANY)
            {
                string version = GetMachineValue(BIOSKey, "BIOSVersion");
                // Unlike the machine type, the BIOS version must match in full, ignoring only
                // case.
                if (version == null || string.Compare(version, biosVersion, StringComparison.OrdinalIgnoreCase) != 0) return false;
            }

            if (osEdition != null)
            {
                OS_Edition? edition = GetOSEdition();
                if (edition == null || (edition.Value & osEdition.Value) == 0) return false;
            }

            if (cpuArchitecture != null)
            {
                CPUArchitecture? architecture = GetCPUArchitecture();
                if (architecture == null || (architecture.Value & cpuArchitecture.Value) == 0) return false;
            }

            return true;
        }

        private static string GetMachineValue(string key, string name)
        {
            string value;
            // A missing key or value gives null, which IfTargeting treats as a mismatch; a found
            // value is trimmed.
            if (!RegistryUtil.GetRegistryValue<string>(RegistryHive.LocalMachine, key, name, RegistryValueKind.String, out value))
            {
                return null;
            }
            return value.Trim();
        }

        private static OS_Edition? GetOSEdition()
        {
            string prefix;
            // Only CurrentVersion 5.1, 6.0 and 6.1 map to a prefix; any other or missing value
            // makes the edition unknown.
            switch (GetMachineValue(OSKey, "CurrentVersion"))
            {
                case "5.1":
                    prefix = "WinXP";
                    break;
                case "6.0":
                    prefix = "WinVista";
                    break;
                case "6.1":
                    prefix = "Win7";
                    break;
                default:
                    return null;
            }

            OS_Edition edition;
            // The name is the prefix plus EditionID, so "Win7" + "Professional" gives
            // Win7Professional. A null EditionID leaves the prefix to be parsed alone, and a name
            // not in OS_Edition gives null.
            if (!Enum.TryParse<OS_Edition>(prefix + GetMachineValue(OSKey, "EditionID"), true, out edition))
            {
                return null;
            }
            return edition;
        }

        private static CPUArchitecture? GetCPUArchitecture()
        {
            // A missing value becomes empty and falls to the default case; AMD64 is reported as
            // X64.
            switch ((GetMachineValue(EnvironmentKey, "PROCESSOR_ARCHITECTURE") ?? string.Empty).ToUpperInvariant())
            {
                case "X86":
                    return CPUArchitecture.X86;
                case "AMD64":
                    return CPUArchitecture.X64;
                case "IA64":
                    return CPUArchitecture.IA64;
                default:
                    return null;
            }
        }
    }
}
