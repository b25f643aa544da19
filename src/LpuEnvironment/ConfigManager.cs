/*
 * Resolves the program's runtime settings, mostly from the registry, and caches each one in a
 * static field so the registry is read once per process. Most getters read a value through
 * RegistryUtil.GetRegistryValue and fall back to a built-in default when the key or value is
 * absent or has the wrong kind. The enable and prompt flags check machine policy first, then user
 * policy, then a plain setting. Derived paths such as the manifest URL, schema paths and
 * public-key path are built from ServerPath, InstallDir and the TVT code, so TVT must be set
 * before any getter that uses it is first read. Only LastModifiedOfManifest and AskBeforeSearch
 * write back, and both write under the current user's hive.
 */
using System;
using System.IO;
using System.Drawing;
using System.Diagnostics;
using Microsoft.Win32;
using Evritra.EvritraPatchUtility.Util;
using Evritra.EvritraPatchUtility.Util.Logging;

namespace Evritra.EvritraPatchUtility.LpuEnvironment
{
    /// <summary>
    /// Global staionary variable when Lpu is running
    /// </summary>
    struct Constants
    {
        /// <summary>
        /// it stores a first level folder name under %temp%, 
        /// using to download files and execute
        /// </summary>
        public const string TEMPFOLDERNAME = "ExtractFolder";
        /// <summary>
        /// manifest schema file
        /// </summary>
        public const string ManifestSchema = "Manifest.xsd";
        /// <summary>
        /// manifest signature schema file
        /// </summary>
        public const string ManifestSignatureSchema = "ManifestSignature.xsd";
        /// <summary>
        /// Public key file
        /// </summary>
        public const string RSAPublicKeyFile = "rsaKeyPublic.xml";
        /// <summary>
        /// LPU registry location
        /// </summary>
        public const string LPUSubkey = @"Software\Evritra\LPU";
        /// <summary>
        /// LPU policy location
        /// </summary>
        public const string LPUPolicySubKey = @"Software\Policies\Evritra\LPU";
    }

    /// <summary>
    /// Configuration manager
    /// </summary>
    internal class ConfigManager
    {
        /// <summary>
        /// Return code of the success screen
        /// </summary>
        internal enum ReturnCode
        {
            /// <summary>
            /// Mirrors RetCode.Success, so casting this member to int gives 0.
            /// </summary>
            Success_RebootLater = (int)RetCode.Success,
            /// <summary>
            /// Mirrors RetCode.SuccessAndRestartRequired, so casting this member to int gives 10.
            /// </summary>
            Success_RebootNow = (int)RetCode.SuccessAndRestartRequired,
        }

        // cache for registry values
        private static string tvtAppName = null;
        /// <summary>
        /// This field and the cache fields down to lpuIsEnabled start null, which means not read
        /// yet; the matching getter fills the field on first access and returns it unchanged
        /// afterwards.
        /// </summary>
        private static string title = null;
        private static Icon icon = null;
        private static string serverPath = null;
        private static string userAgent = null;
        private static string manifestServerPath = null;
        private static string[] manifestSchemaPaths = null;
        private static string rsaPublicKeyPath = null;
        private static string installDir = null;
        private static string executeFolder = null;
        /// <summary>
        /// Nullable so that null can mean not read yet, kept apart from a stored false.
        /// </summary>
        private static bool? testMode = null;
        private static bool? askBeforeSearch = null;
        private static bool? lpuIsEnabled = null;
        /// <summary>
        /// Set through TVT; it forms the per-TVT registry subkey under LPUSubkey and the manifest
        /// file name.
        /// </summary>
        private static string tvt;
        /// <summary>
        /// Set through IconPath; the Icon getter reads it on each call until an icon has been
        /// loaded.
        /// </summary>
        private static string iconPath;
        /// <summary>
        /// A plain flag with no registry backing, so it lasts only for this process.
        /// </summary>
        private static bool continueAfterSelfUpdate = false;

        /// <summary>
        /// Getter/Setter for the TVT
        /// </summary>
        public static string TVT
        {
            get { return tvt; }
            set { tvt = value; }
        }

        /// <summary>
        /// Getter from registry by TVT
        /// </summary>
        public static string TVTAppName
        {
            get
            {
                // The name is cached after the first read, so changing TVT afterwards does not
                // change the name returned.
                if (tvtAppName == null)
                {
                    if (!RegistryUtil.GetRegistryValue<string>(RegistryHive.LocalMachine, Constants.LPUSubkey + @"\" + tvt, "TVTApplicationName",
                        RegistryValueKind.String, out tvtAppName))
                    {
                        // Runs when the per-TVT key has no string TVTApplicationName value. Known
                        // codes map to fixed names, e.g. "PM" gives "Power Manager", and any other
                        // code is used as the name itself, e.g. "XYZ" stays "XYZ".
                        switch (tvt)
                        {
                            case "AC":
                                tvtAppName = "Access Connection";
                                break;
                            case "RNR":
                                tvtAppName = "Rescue and Recovery";
                                break;
                            case "PM":
                                tvtAppName = "Power Manager";
                                break;
                            default:
                                tvtAppName = tvt;
                                break;
                        }
                    }
                }
                return tvtAppName;
            }
        }

        /// <summary>
        /// Getter/Setter the title for the UI
        /// </summary>
        public static string Title
        {
            get { return title; }
            set 
            {
                // The value "true" is treated like an empty one, so both give the built-in product
                // title, and any other text is stored as given; the getter returns null until this
                // setter has run.
                if (string.IsNullOrEmpty(value) || value == "true")
                {
                    title = "Evritra Patch Utility";
                }
                else
                {
                    title = value;
                }
            }
        }

        /// <summary>
        /// Getter/Setter the icon path for the UI display
        /// </summary>
        public static string IconPath
        {
            get { return iconPath; }
            set { iconPath = value; }
        }

        /// <summary>
        /// Getter the Icon for the UI display
        /// </summary>
        public static Icon Icon
        {
            get
            {
                // Only a successfully extracted icon is cached, so a missing path or a failed
                // extraction is tried again on the next get.
                if (icon == null)
                {
                    // Returning null here leaves the caller to use its default icon; "true" counts
                    // as no path, as it does in Title.
                    if (string.IsNullOrEmpty(iconPath) || iconPath == "true")
                    {
                        // with a default icon LPU.exe or Application.Icon
                        return null;
                    }

                    try
                    {
                        // Reads the icon the system associates with the file at iconPath.
                        Icon customIcon = Icon.ExtractAssociatedIcon(iconPath);
                        if (customIcon != null)
                        {
                            icon = customIcon;
                        }
                    }
                    catch (ArgumentException e)
                    {
                        // Reached for an invalid path. Each failure is logged, and the getter then
                        // returns the still-null cached icon.
                        EventLogger.WriteException(string.Format("Failed to extract icon from file \"{0}\". Error message: {1}",
                            iconPath, e.Message));
                    }
                    catch (FileNotFoundException e)
                    {
                        EventLogger.WriteException(string.Format("Failed to find the file to extract icon \"{0}\". Error message: {1}",
                            iconPath, e.Message));
                    }
                    catch (Exception e)
                    {
                        // A catch-all placed after the specific cases, so no extraction error
                        // escapes the getter.
                        EventLogger.WriteException(string.Format("Failed to extract icon from file \"{0}\". Error message: {1}",
                            iconPath, e.Message));
                    }
                }
                return icon;
            }
        }

        /// <summary>
        /// Server URL getter
        /// </summary>
        public static string ServerPath
        {
            get
            {
                // GetRegistryValue sets serverPath to null when it fails, so the default below is
                // what stops the next get from reading the registry again.
                if (serverPath == null)
                {
                    if (!RegistryUtil.GetRegistryValue<string>(RegistryHive.LocalMachine, Constants.LPUSubkey, "ServerPath",
                        RegistryValueKind.String, out serverPath))
                    {
                        // Used when LPUSubkey has no string ServerPath value, including when a
                        // value of that name exists with another kind such as DWORD.
                        serverPath = @"http://download.example/pub/patches";
                    }
                }
                return serverPath;
            }
        }

        /// <summary>
        /// Httprequest useragent getter
        /// </summary>
        public static string UserAgent
        {
            get
            {
                if (userAgent == null)
                {
                    if (!RegistryUtil.GetRegistryValue<string>(RegistryHive.LocalMachine, Constants.LPUSubkey, "UserAgent",
                        RegistryValueKind.String, out userAgent))
                    {
                        // The default sent when no string UserAgent value is configured.
                        userAgent = @"LPUv1";
                    }
                }
                return userAgent;
            }
        }

        /// <summary>
        /// ManifestServerPath getter
        /// </summary>
        public static string ManifestServerPath
        {
            get
            {
                if (manifestServerPath == null)
                {
                    // Built from ServerPath and the TVT code, e.g. a server path ending in
                    // /patches and TVT "AC" give .../patches/AC.manifest.xml; later TVT changes
                    // are not reflected because the result is cached.
                    manifestServerPath = ServerPath + @"/" + tvt + ".manifest.xml";
                }
                return manifestServerPath;
            }
        }

        /// <summary>
        /// ManifestSchemaPaths getter
        /// </summary>
        public static string[] ManifestSchemaPaths
        {
            get
            {
                if (manifestSchemaPaths == null)
                {
                    // Both schema files are expected in InstallDir, and the array lists the
                    // manifest schema first, then the signature schema.
                    manifestSchemaPaths = new string[]
                    {
                        Path.Combine(InstallDir, Constants.ManifestSchema),
                        Path.Combine(InstallDir, Constants.ManifestSignatureSchema)
                    };
                }
                return manifestSchemaPaths;
            }
        }

        /// <summary>
        /// RSAPublickkeyPath getter
        /// </summary>
        public static string RSAPublicKeyPath
        {
            get
            {
                if (rsaPublicKeyPath == null)
                {
                    // The public key file is looked up in InstallDir, next to the schema files.
                    rsaPublicKeyPath = Path.Combine(InstallDir, Constants.RSAPublicKeyFile);
                }
                return rsaPublicKeyPath;
            }
        }

        /// <summary>
        /// LastModifiedOfManifest getter/setter
        /// </summary>
        public static string LastModifiedOfManifest
        {
            get
            {
                // Not cached: each get reads the current user's per-TVT key again and returns null
                // when the value is missing or is not a string.
                string result = null;
                RegistryUtil.GetRegistryValue<string>(RegistryHive.CurrentUser, Constants.LPUSubkey + @"\" + tvt, "LastModifiedOfManifest",
                    RegistryValueKind.String, out result);
                return result;
            }
            set
            {
                // Empty values are refused, so a blank value is never stored. The key is created
                // if needed, failures inside RegistryUtil's write are logged there, and the
                // returned flag is ignored here.
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("Parameter is invalid when saving LastModifiedOfManifest to registry.");
                }
                RegistryUtil.SetRegistryValue(RegistryHive.CurrentUser, Constants.LPUSubkey + @"\" + tvt, "LastModifiedOfManifest",
                    RegistryValueKind.String, value);
            }
        }

        /// <summary>
        /// Getter for the folder LpuEngine.exe in
        /// </summary>
        public static string InstallDir
        {
            get
            {
                if (installDir == null)
                {
                    // The application domain's base directory, normally the folder that holds the
                    // executable.
                    installDir = AppDomain.CurrentDomain.BaseDirectory;
                }

                return installDir;
            }
        }

        /// <summary>
        /// Getter for ExecuteFolder. If it does not exist, try to create it.
        /// </summary>
        public static string ExecuteFolder
        {
            get
            {
                if (executeFolder == null)
                {
                    string prefix = Path.GetTempPath();
                    // Combines the user's temp path with a fixed two-level subfolder, e.g. a temp
                    // path of C:\Temp\ gives C:\Temp\Evritra\LPU.
                    executeFolder = Path.Combine(prefix, @"Evritra\LPU");
                    if (!Directory.Exists(executeFolder))
                    {
                        // A failed create is logged, yet the path is still cached and returned, so
                        // callers cannot assume the folder exists.
                        try
                        {
                            Directory.CreateDirectory(executeFolder);
                        }
                        catch (Exception e)
                        {
                            EventLogger.WriteException(string.Format("Can not create executeFolder \"{0}\": {1}",
                                executeFolder, e.Message));
                        }
                    }
                }
                return executeFolder;
            }
        }

        /// <summary>
        /// 'TestMode' getter
        /// </summary>
        public static bool TestMode
        {
            get
            {
                if (testMode == null)
                {
                    // Defaults to false, so a missing or non-string Mode value means normal mode.
                    testMode = false;
                    string result;
                    if (RegistryUtil.GetRegistryValue<string>(RegistryHive.LocalMachine, Constants.LPUSubkey, "Mode",
                        RegistryValueKind.String, out result))
                    {
                        // The comparison ignores case and surrounding spaces, e.g. " test "
                        // becomes "TEST" and gives true; any other text keeps false.
                        if (result.ToUpper().Trim() == "TEST")
                        {
                            testMode = true;
                        }
                    }
                }
                return (bool)testMode;
            }
        }

        /// <summary>
        /// 'AskBeforeSearch' getter/setter
        /// </summary>
        public static bool AskBeforeSearch
        {
            get
            {
                if (askBeforeSearch == null)
                {
                    // Starts as true; only an exact "NO" (trimmed, any case) in the deciding
                    // source turns it off.
                    askBeforeSearch = true;
                    string result1, result2;
                    bool fAdminPolicy, fUserPolicy;

                    // Machine policy outranks user policy, which outranks the user's own setting;
                    // a source counts as present whenever it holds a string value, even one other
                    // than "NO".
                    fAdminPolicy = RegistryUtil.GetRegistryValue<string>(RegistryHive.LocalMachine, Constants.LPUPolicySubKey, "AskBeforeSearch",
                        RegistryValueKind.String, out result1);
                    fUserPolicy = RegistryUtil.GetRegistryValue<string>(RegistryHive.CurrentUser, Constants.LPUPolicySubKey, "AskBeforeSearch",
                        RegistryValueKind.String, out result2);

                    // Policy setting first
                    if (fAdminPolicy)
                    {
                        // Once a machine policy value exists it decides alone, e.g. machine "YES"
                        // with user policy "NO" still gives true.
                        if (result1.Trim().ToUpper() == "NO")
                        {
                            askBeforeSearch = false;
                        }
                    }
                    else if (fUserPolicy)
                    {
                        if (result2.Trim().ToUpper() == "NO")
                        {
                            askBeforeSearch = false;
                        }
                    }
                    else
                    {
                        string result;
                        // Read only when neither policy hive has the value; this is the same
                        // current-user key the setter writes.
                        if (RegistryUtil.GetRegistryValue<string>(RegistryHive.CurrentUser, Constants.LPUSubkey, "AskBeforeSearch",
                            RegistryValueKind.String, out result))
                        {
                            if (result.Trim().ToUpper() == "NO")
                            {
                                askBeforeSearch = false;
                            }
                        }
                    }
                }
                return (bool)askBeforeSearch;
            }
            set
            {
                // Writes only the user setting, so a policy value still overrides it on the next
                // get.
                string val = value ? "YES" : "NO";
                RegistryUtil.SetRegistryValue(RegistryHive.CurrentUser, Constants.LPUSubkey, "AskBeforeSearch",
                    RegistryValueKind.String, val);
                askBeforeSearch = null;     // Read again, policies first, at the next get.
            }
        }

        /// <summary>
        /// 'LpuIsEnabled' getter, check key or value 'Enabled'
        /// </summary>
        public static bool LpuIsEnabled
        {
            get
            {
                if (lpuIsEnabled == null)
                {
                    // Same precedence as AskBeforeSearch: machine policy, then user policy, then a
                    // fallback, with only "NO" disabling.
                    lpuIsEnabled = true;
                    string result1, result2;
                    bool fAdminPolicy, fUserPolicy;

                    fAdminPolicy = RegistryUtil.GetRegistryValue<string>(RegistryHive.LocalMachine, Constants.LPUPolicySubKey, "Enabled",
                        RegistryValueKind.String, out result1);
                    fUserPolicy = RegistryUtil.GetRegistryValue<string>(RegistryHive.CurrentUser, Constants.LPUPolicySubKey, "Enabled",
                        RegistryValueKind.String, out result2);

                    // Policy setting first
                    if (fAdminPolicy)
                    {
                        if (result1.Trim().ToUpper() == "NO")
                        {
                            lpuIsEnabled = false;
                        }
                    }
                    else if (fUserPolicy)
                    {
                        if (result2.Trim().ToUpper() == "NO")
                        {
                            lpuIsEnabled = false;
                        }
                    }
                    else
                    {
                        string result;
                        // Unlike AskBeforeSearch, the fallback here reads the machine-wide
                        // LPUSubkey rather than the current user's, so the non-policy setting
                        // applies per machine.
                        if (RegistryUtil.GetRegistryValue<string>(RegistryHive.LocalMachine, Constants.LPUSubkey, "Enabled",
                            RegistryValueKind.String, out result))
                        {
                            if (result.Trim().ToUpper() == "NO")
                            {
                                lpuIsEnabled = false;
                            }
                        }
                    }
                }
                return (bool)lpuIsEnabled;
            }
        }

        /// <summary>
        /// 'ContinueAfterSelfUpdate' getter/setter
        /// </summary>
        public static bool ContinueAfterSelfUpdate
        {
            get
            {
                // Not persisted: it starts as false in each new process.
                return continueAfterSelfUpdate;
            }
            set
            {
                continueAfterSelfUpdate = value;
            }
        }
    }
}
