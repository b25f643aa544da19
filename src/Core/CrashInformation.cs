using System;
using System.Globalization;
using Evritra.EvritraPatchUtility.Util.Logging;

namespace Evritra.EvritraPatchUtility.Core {
    /// <summary>
    /// This class represent Crash information that LPU needs attain from WER. 
    /// 
    /// Suppose program csrss.exe failed to load one library, it will generate a WER event 
    /// with ID "1001". And in this WER event the error Parameter 1 (Error Signature) is
    /// something like AppName: csrss.exe AppVersion: 6.0.6001.18000 AppLinkDate: 47337ca2 
    /// ModuleName: ntdll.dll ModuleVersion: 6.0.6001.22332 ModuleLinkDate: 4b5c42e4 
    /// offset: 00051d61. BecIdEventTimestamp is the error code used by Microsoft.
    /// 
    /// Below is the detail:
    /// AppName				Name of the failing process
    /// AppVersion			Version of the failing process
    /// AppLinkDate			Date/Timestamp associated with the failing process.
    /// ModuleName			Name of the failing module
    /// ModuleVersion		Version of the failing module
    /// ModuleLinkDate		Date/Timestamp associated with the failing module.
    /// offset				Offset of failure in the module.
    /// ErrCode				Specific error code.
    /// 	
    /// </summary>
    internal class CrashInformation {

        private const string APPNAME = "appname";
        private const string APPVERSION = "appversion";
        private const string APPLINKDATE = "applinkdate";
        private const string MODULENAME = "modulename";
        private const string MODULEVERSION = "moduleversion";
        private const string MODULELINKDATE = "modulelinkdate";
        private const string OFFSET = "offset";
        private const string ERRORCODE = "errorcode";

        private string appname;
        private string appver;
        private string applinkdate;
        private string modname;
        private string modver;
        private string modlinkdate;
        private string offset;
        private string errcode;

        //Initializer
        public CrashInformation(string[] info) {
            // Exactly eight values are expected, in the fixed order appname, appver, applinkdate,
            // modname, modver, modlinkdate, offset, errcode. Any other count is rejected.
            if (info.Length != 8) {
                throw new ArgumentException("Crash Information is not sufficient.");
            }

            // Emptiness is checked before trimming. The message gives the zero-based index of the
            // first null or empty value, so appname is reported as the 0th.
            for (int i = 0; i < 8; i++) {
                if (string.IsNullOrEmpty(info[i])) {
                    throw new ArgumentException(string.Format("Crash information sequence is appname, appver, applinkdate, modname, modver, modlinkdate, offset, errcode.\nAt least the {0}th crash information is null or empty.", i));
                }
            }

            // Values are stored upper-cased with the invariant culture and trimmed. Validate,
            // ToString and CrashInfo all see this normalized form.
            appname = info[0].ToUpper(CultureInfo.InvariantCulture).Trim();
            appver = info[1].ToUpper(CultureInfo.InvariantCulture).Trim();
            applinkdate = info[2].ToUpper(CultureInfo.InvariantCulture).Trim();
            modname = info[3].ToUpper(CultureInfo.InvariantCulture).Trim();
            modver = info[4].ToUpper(CultureInfo.InvariantCulture).Trim();
            modlinkdate = info[5].ToUpper(CultureInfo.InvariantCulture).Trim();
            offset = info[6].ToUpper(CultureInfo.InvariantCulture).Trim();
            errcode = info[7].ToUpper(CultureInfo.InvariantCulture).Trim();

            // The reason for a failure is only written to the event log. This exception carries no
            // message.
            if (!Validate()) {
                throw new ArgumentException();
            }
        }

        #region Method


		/// <summary>
		/// 判断该字符串是否为16进制string
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		private bool IsHEXString(string str) {
		    // Only strings with a 0x or 0X prefix count as hex. Example: "0x8000000C" becomes
		    // "8000000C" and parses. More than 16 hex digits overflows long, and a bare "0x"
		    // leaves nothing to parse. Both cases are logged and return false.
		    bool bIsHEX = false;

		    if (!string.IsNullOrEmpty(str)) {
		        if (str.Trim().ToUpper(CultureInfo.InvariantCulture).StartsWith("0X")) {
		            try {
		                string temp = str.Trim().ToUpper(CultureInfo.InvariantCulture).Replace("0X", "");
		                long.Parse(temp, NumberStyles.HexNumber);
		                bIsHEX = true;
		            }
		            catch (Exception ex) {
		                EventLogger.WriteError(string.Format("{0} is not a valid HEX string. Error message: {1}\n A Valid HEX string looks like 0X8000000C", str, ex.Message));
		            }
		        }
		    }

		    return bIsHEX;
		}

        /// <summary>
        /// Build the crash information from the parsed command line parameters.
        /// </summary>
        /// <param name="parser">Parsed parameters</param>
        /// <returns>Crash information</returns>
        public static CrashInformation GetCrashInfoFromParameterParser(ParameterParser parser) {
            // A parameter that comes back null or empty makes the constructor throw
            // ArgumentException.
            string[] info = new string[8];
            info[0] = parser[APPNAME];
            info[1] = parser[APPVERSION];
            info[2] = parser[APPLINKDATE];
            info[3] = parser[MODULENAME];
            info[4] = parser[MODULEVERSION];
            info[5] = parser[MODULELINKDATE];
            info[6] = parser[OFFSET];
            info[7] = parser[ERRORCODE];

            return new CrashInformation(info);
        }

        public override string ToString() {
            string format = "appname = {0} : appversion = {1} : applinkdate = {2} : modulename = {3} : moduleversion = {4} : modulelinkdate = {5} : offset = {6} : errorcode = {7}";
            object[] args = new object[8];
            args[0] = this.appname;
            args[1] = this.appver;
            args[2] = this.applinkdate;
            args[3] = this.modname;
            args[4] = this.modver;
            args[5] = this.modlinkdate;
            args[6] = this.offset;
            args[7] = this.errcode;

            return string.Format(format, args);
        }


		#endregion


		/// <summary>
		/// Returns a new array on each call, in constructor order, so changing it does not alter
		/// this object.
		/// </summary>
		public string[] CrashInfo {
			get {
				String[] info = new String[8];
				info[0] = this.appname;
				info[1] = this.appver;
				info[2] = this.applinkdate;
				info[3] = this.modname;
				info[4] = this.modver;
				info[5] = this.modlinkdate;
				info[6] = this.offset;
				info[7] = this.errcode;

				return info;
			}

		}

        /// <summary>
        /// Validate the crash information.
        /// </summary>
        /// <returns>True if the crash information is valid, otherwise false</returns>
        private bool Validate() {
            // Values were upper-cased, so a field equal to "true" in any letter case is rejected
            // here. Checking stops at the first failing field.
            if (this.appname == "TRUE") {
                EventLogger.WriteError("AppName is not provided");
                return false;
            }

            if (this.appver == "TRUE") {
                EventLogger.WriteError("AppVer is not provided");
                return false;
            }

            if (this.modname == "TRUE") {
                EventLogger.WriteError("ModName is not provided");
                return false;
            }

            if (this.modver == "TRUE") {
                EventLogger.WriteError("ModVer is not provided");
                return false;
            }

            // The link dates, offset and error code must all pass IsHEXString, so each needs the
            // 0x prefix.
            if (!IsHEXString(this.applinkdate)) {
                EventLogger.WriteError(string.Format("AppLinkDate {0} is not in valid HEX string.", this.applinkdate));
                return false;
            }

            if (!IsHEXString(this.modlinkdate)) {
                EventLogger.WriteError(string.Format("ModLinkDate {0} is not in valid HEX string.", this.modlinkdate));
                return false;
            }

            if (!IsHEXString(this.offset)) {
                EventLogger.WriteError(string.Format("Offset {0} is not in valid HEX string.", this.offset));
                return false;
            }

            if (!IsHEXString(this.errcode)) {
                EventLogger.WriteError(string.Format("ErrorCode {0} is not in valid HEX string.", this.errcode));
                return false;
            }

            return true;
        }
    }
}
