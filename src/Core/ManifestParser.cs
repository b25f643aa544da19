/*
 * Reads a patch manifest XML file and turns the first matching Patch element into a PatchInfo.
 * Each lookup reopens the file and walks the Patch elements in document order with a forward-only
 * reader. For each one it tests the Event entries under Fixes, either against eight crash fields
 * or against an event id. The first Patch with a matching Event is parsed by
 * GetPatchInfoFromInnerXml. GetSelfUpdator reads the SelfUpdator element instead and returns an
 * entry only when its Version is newer than the running product. ReadCommandLine splits each
 * command into program, arguments and accepted return codes, and null means nothing matched.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using Evritra.EvritraPatchUtility.Util.Logging;

namespace Evritra.EvritraPatchUtility.Core
{
    internal class ManifestParser
    {
        /// <summary>
        /// Each public lookup recreates this reader over its own stream, so no reader state carries
        /// from one call to the next.
        /// </summary>
        private XmlReader xr;
        private string manifestFile;

        public ManifestParser(string manifestFile)
        {
            this.manifestFile = manifestFile;
        }

        /// <summary>
        /// Returns the first Patch whose Fixes hold an Event matching the crash fields. Returns
        /// null if no Patch matches or the file has none.
        /// </summary>
        internal PatchInfo GetPatchInfo(CrashInformation crashInformation)
        {
            string innerXml;
            using (StreamReader sr = new StreamReader(manifestFile))
            {
                xr = XmlReader.Create(sr);

                while (xr.ReadToFollowing("Patch"))
                {
                    // ReadOuterXml returns the whole Patch element and leaves the reader after its
                    // end tag. The next ReadToFollowing therefore continues with the following
                    // Patch instead of the current one's children.
                    innerXml = xr.ReadOuterXml();
                    if (Match(innerXml, crashInformation))
                    {
                        return GetPatchInfoFromInnerXml(innerXml);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same scan as the crash overload, but an Event matches only on its id attribute.
        /// </summary>
        internal PatchInfo GetPatchInfo(string werID)
        {
            string innerXml;
            using (StreamReader sr = new StreamReader(manifestFile))
            {
                xr = XmlReader.Create(sr);

                while (xr.ReadToFollowing("Patch"))
                {
                    innerXml = xr.ReadOuterXml();
                    if (Match(innerXml, werID))
                    {
                        return GetPatchInfoFromInnerXml(innerXml);
                    }
                }
            }
            return null;
        }

        internal PatchInfo GetSelfUpdator()
        {
            string innerXml;
            Version version;
            bool updateAvailable = false;
            using (StreamReader sr = new StreamReader(manifestFile))
            {
                xr = XmlReader.Create(sr);

                // Only the first SelfUpdator element in the file is examined.
                if (xr.ReadToFollowing("SelfUpdator"))
                {
                    //Get inner xml from manifest and determine wether need to update self
                    innerXml = xr.ReadOuterXml();
                   
                    using (StringReader sri = new StringReader(innerXml))
                    {
                        XmlTextReader xtr = new XmlTextReader(sri);
                        if (xtr.ReadToFollowing("Version"))
                        {
                            string versionStr = xtr.ReadInnerXml();
                            // The Version constructor throws for text that is not a dotted numeric
                            // version, and nothing here catches it.
                            version = new Version(versionStr);
                            if (version.CompareTo(new Version(Application.ProductVersion)) > 0)
                            {
                                EventLogger.WriteInfo(string.Format("A self updating patch is available, the version after upgrading is {0}", version.ToString()));
                                updateAvailable = true;
                            }                                           
                        }
                    }

                    //Resolve the  command and arguments from innerXml
                    if (updateAvailable)
                    {
                        return GetSelfUpdatorFromInnerXml(innerXml);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Within each Event, the eight fields are read in a fixed order and compared
        /// case-insensitively with CrashInfo[0] through CrashInfo[7]. The first mismatch jumps to
        /// the next Event, and an Event that passes all eight makes the result true.
        /// </summary>
        private bool Match(string innerXml, CrashInformation crashInformation)
        {
            bool match = false;

            //<AppName ignore="1">20383488_18480</AppName>
            //<AppVer>0.0.0.0</AppVer>
            //<AppLinkDate>00000000</AppLinkDate>
            //<ModName>(012345.01234)igdkmdag32.dll</ModName>
            //<ModVer>7.14.10.1575</ModVer>
            //<ModLinkDate>40a83771</ModLinkDate>
            //<Offset>00000000002e93b2</Offset>
            //<ErrorCode>c0000005</ErrorCode>

            using (StringReader sr = new StringReader(innerXml))
            {
                XmlTextReader xtr = new XmlTextReader(sr);
                if (xtr.ReadToFollowing("Fixes"))
                {
                    while (xtr.ReadToFollowing("Event"))
                    {
                        bool isIgnored = false;

                        xtr.ReadToFollowing("AppName");
                        // bool.TryParse accepts only "true" or "false" in any case, and sets its
                        // output to false when parsing fails. A value such as 1, or an absent
                        // attribute, therefore means the field is compared, and every field starts
                        // from a fresh flag.
                        bool.TryParse(xtr["ignore"], out isIgnored);
                        if (!isIgnored)
                        {
                            string appName = xtr.ReadInnerXml();
                            // After a continue, the next ReadToFollowing("Event") skips forward
                            // past this Event's remaining elements, because the reader only moves
                            // forward.
                            if (string.Compare(appName, crashInformation.CrashInfo[0], StringComparison.OrdinalIgnoreCase) != 0) continue;
                        }

                        xtr.ReadToFollowing("AppVer");

                        bool.TryParse(xtr["ignore"], out isIgnored);
                        if (!isIgnored)
                        {
                            string appVer = xtr.ReadInnerXml();
                            if (string.Compare(appVer, crashInformation.CrashInfo[1], StringComparison.OrdinalIgnoreCase) != 0) continue;
                        }

                        xtr.ReadToFollowing("AppLinkDate");

                        bool.TryParse(xtr["ignore"], out isIgnored);
                        if (!isIgnored)
                        {
                            string appLinkDate = xtr.ReadInnerXml();
                            if (string.Compare(appLinkDate, crashInformation.CrashInfo[2], StringComparison.OrdinalIgnoreCase) != 0) continue;
                        }

                        xtr.ReadToFollowing("ModName");

                        bool.TryParse(xtr["ignore"], out isIgnored);
                        if (!isIgnored)
                        {
                            string modName = xtr.ReadInnerXml();
                            if (string.Compare(modName, crashInformation.CrashInfo[3], StringComparison.OrdinalIgnoreCase) != 0) continue;
                        }

                        xtr.ReadToFollowing("ModVer");

                        bool.TryParse(xtr["ignore"], out isIgnored);
                        if (!isIgnored)
                        {
                            string modVer = xtr.ReadInnerXml();
                            if (string.Compare(modVer, crashInformation.CrashInfo[4], StringComparison.OrdinalIgnoreCase) != 0) continue;
                        }

                        xtr.ReadToFollowing("ModLinkDate");

                        bool.TryParse(xtr["ignore"], out isIgnored);
                        if (!isIgnored)
                        {
                            string modLinkDate = xtr.ReadInnerXml();
                            if (string.Compare(modLinkDate, crashInformation.CrashInfo[5], StringComparison.OrdinalIgnoreCase) != 0) continue;
                        }

                        xtr.ReadToFollowing("Offset");

                        bool.TryParse(xtr["ignore"], out isIgnored);
                        if (!isIgnored)
                        {
                            string offset = xtr.ReadInnerXml();
                            if (string.Compare(offset, crashInformation.CrashInfo[6], StringComparison.OrdinalIgnoreCase) != 0) continue;
                        }

                        xtr.ReadToFollowing("ErrorCode");

                        bool.TryParse(xtr["ignore"], out isIgnored);
                        if (!isIgnored)
                        {
                            string errorCode = xtr.ReadInnerXml();
                            if (string.Compare(errorCode, crashInformation.CrashInfo[7], StringComparison.OrdinalIgnoreCase) != 0) continue;
                        }
                        match = true;
                        break;
                    }

                }
            }
            return match;
        }

        /// <summary>
        /// Compares each Event's id attribute with werID by exact, case-sensitive string equality.
        /// Because the indexer gives null for a missing attribute, a null werID matches an Event
        /// that has no id.
        /// </summary>
        private bool Match(string innerXml, string werID)
        {
            bool match = false;
            using (StringReader sr = new StringReader(innerXml))
            {
                XmlTextReader xtr = new XmlTextReader(sr);
                if (xtr.ReadToFollowing("Fixes"))
                {
                    while (xtr.ReadToFollowing("Event"))
                    {
                        if (xtr["id"] != werID) continue;

                        match = true;
                        break;

                    }
                }
            }
            return match;
        }

        /// <summary>
        /// The optional elements (ApplicabilityCmd, Platform, TestMode) are only read when their
        /// name appears anywhere in the Patch text, checked by plain substring tests. The reader
        /// only moves forward, so Description, Size, ReleaseDate, Path, InstallCmd and Reboot must
        /// appear in that order.
        /// </summary>
        private static PatchInfo GetPatchInfoFromInnerXml(string innerXml)
        {
            bool hasApplicabilityCmd = false;
            if (innerXml.Contains("ApplicabilityCmd"))
            {
                hasApplicabilityCmd = true;
            }

            bool hasPlatform = false;
            if (innerXml.Contains("Platform"))
            {
                hasPlatform = true;
            }

            bool hasTest = false;
            if (innerXml.Contains("TestMode"))
            {
                hasTest = true;
            }

            PatchInfo patch = new PatchInfo();
            using (StringReader sr = new StringReader(innerXml))
            {
                XmlTextReader xtr = new XmlTextReader(sr);
                xtr.ReadToFollowing("Description");
                patch.Description = xtr.ReadInnerXml();
                xtr.ReadToFollowing("Size");
                // Throws if the Size text is not an integer.
                patch.Size = xtr.ReadElementContentAsLong();
                xtr.ReadToFollowing("ReleaseDate");
                patch.ReleaseDate = xtr.ReadInnerXml();
                xtr.ReadToFollowing("Path");
                patch.CabFilePath = xtr.ReadInnerXml();

                string cmd, arg;
                int[] rets;

                if (hasApplicabilityCmd)
                {
                    // ReadCommandLine reads the attributes first and the text second, so it must
                    // be called while the reader sits on the command element.
                    xtr.ReadToFollowing("ApplicabilityCmd");
                    ReadCommandLine(xtr, out cmd, out arg, out rets);
                    patch.ApplicabilityCommand = new Command(cmd, arg, rets);
                }

                xtr.ReadToFollowing("InstallCmd");
                ReadCommandLine(xtr, out cmd, out arg, out rets);
                patch.InstallCommand = new Command(cmd, arg, rets);

                xtr.ReadToFollowing("Reboot");
                patch.NeedReboot = xtr.ReadElementContentAsBoolean();

                if (hasPlatform)
                {
                    xtr.ReadToFollowing("Platform");
                    // The text is split on commas without trimming, so "a,b" gives ["a","b"] but
                    // "a, b" gives "a" and " b".
                    patch.Platform = xtr.ReadInnerXml().Split(new char[] { ',' });
                }

                if (hasTest)
                {
                    xtr.ReadToFollowing("TestMode");
                    patch.Test = xtr.ReadElementContentAsBoolean();
                }
            }
            return patch;
        }

        /// <summary>
        /// Fills every field with a fixed value except the cab path and the install command, which
        /// come from the SelfUpdator element.
        /// </summary>
        private static PatchInfo GetSelfUpdatorFromInnerXml(string innerXml)
        {
            //This self upgrade patch is not described in the manifest, create the info here.
            //<SelfUpdator>
            //	<Version>1.1.0.0</Version>
            //	<Path>LpuTool\LpuTool_SelfUpdate.cab</Path>
            //	<InstallCmd ret="0,3010">LpuTool_SelfUpdate.exe /A /Q</InstallCmd>
            //</SelfUpdator>
            PatchInfo patch = new PatchInfo();
            using (StringReader sr = new StringReader(innerXml))
            {
                patch.Description = "Self updating patch for Lpu";
                patch.Size = 0;
                patch.ReleaseDate = "2010-08-09";
                patch.NeedReboot = false;
                patch.Platform = new string[] { "*.*.*.*" };
                patch.Test = false;

                XmlTextReader xtr = new XmlTextReader(sr);

                xtr.ReadToFollowing("Path");
                patch.CabFilePath = xtr.ReadInnerXml();

                string cmd, arg;
                int[] rets;
                xtr.ReadToFollowing("InstallCmd");
                ReadCommandLine(xtr, out cmd, out arg, out rets);
                patch.InstallCommand = new Command(cmd, arg, rets);
            }
            return patch;
        }

        /// <summary>
        /// Return codes come from the comma-separated ret attribute, and items that are not
        /// integers are dropped. For example, ret="0,3010" gives {0, 3010}. An element with no
        /// attributes, or with no parsable codes, gets {0}.
        /// </summary>
        private static void ReadCommandLine(XmlTextReader xmlReader, out string cmd, out string arg, out int[] rets)
        {
            string[] split;
            int ret;
            string str;
            string[] commandLine;

            if (!xmlReader.HasAttributes)
            {
                rets = new int[] { 0 };
            }
            else
            {
                System.Collections.Generic.List<int> retList = new System.Collections.Generic.List<int>(8);
                split = xmlReader["ret"].Split(new char[] { ',' });
                foreach (var item in split)
                {
                    if (int.TryParse(item, out ret))
                    {
                        retList.Add(ret);
                    }
                }
                if (retList.Count > 0)
                {
                    rets = retList.ToArray();
                }
                else
                {
                    rets = new int[] { 0 };
                }
            }
            str = xmlReader.ReadInnerXml();
            cmd = string.Empty;
            arg = string.Empty;
            // Quoted form: splitting on quote marks with empty pieces removed turns "\"C:\A
            // B\x.exe\" /q" into "C:\A B\x.exe" and " /q". The path becomes cmd, and the next
            // piece becomes arg, untrimmed. A whitespace-only piece is passed over in favour of
            // the one after it.
            if (str.Contains("\""))
            {
                commandLine = str.Split(new string[] { "\"" }, StringSplitOptions.RemoveEmptyEntries);
                cmd = commandLine[0];
                if (commandLine.Length > 1)
                {
                    if (commandLine[1].Trim() != string.Empty)
                    {
                        arg = commandLine[1];
                    }
                    else if (commandLine.Length > 2)
                    {
                        arg = commandLine[2];
                    }
                }
            }
            else
            {
                // Unquoted form: the text is split at the first space only. For example,
                // "LpuTool_SelfUpdate.exe /A /Q" gives cmd "LpuTool_SelfUpdate.exe" and arg "/A
                // /Q".
                commandLine = str.Trim().Split(new char[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                cmd = commandLine[0];
                arg = commandLine.Length > 1 ? commandLine[1].Trim() : string.Empty;
            }
        }
    }
}
