/*
 * Defines flag enums for Windows editions and CPU architectures, each member a separate bit so
 * several can be combined in one value.
 */
using System;
using System.Management;

namespace Evritra.EvritraPatchUtility.Util.LocalMachine
{
    /// <summary>
    /// Version type
    /// </summary>
    [Flags]
    enum OS_Edition
    {
        WinXPStarter = 1,
        WinXPHome = 2,
        WinXPProfessional = 4,
        WinXPTabletPC = 8,
        WinXPMediaCenter = 16,

        WinVistaStarter = 32,
        WinVistaHomeBasic = 64,
        WinVistaHomePremium = 128,
        WinVistaBusiness = 256,
        WinVistaEnterprise = 512,
        WinVistaUltimate = 1024,

        Win7Starter = 2048,
        Win7HomeBasic = 4096,
        Win7HomePremium = 8192,
        Win7Professional = 16384,
        Win7Enterprise = 32768,
        Win7Ultimate = 65536,
    }
    /// <summary>
    /// Supported Platform
    /// </summary>
    [Flags]
    enum CPUArchitecture
    {
        /// <summary>
        /// Bitwise OR combines values, e.g. X86 | X64 gives 3, and IA64 alone is 4.
        /// </summary>
        X86 = 1,
        X64 = 2,
        IA64 = 4
    }
}
