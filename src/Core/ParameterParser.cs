/*
 * Turns command-line arguments into a name-to-value table whose lookups ignore case. Each argument
 * is split on a leading -, -- or / and on the first = or :. A switch takes its value from the same
 * argument or from the next bare argument. It gets "true" when another switch or the end of the
 * list follows instead. A raw command string can first be split into arguments through the shell's
 * CommandLineToArgvW. When a name repeats, only its first value is kept.
 */
using System;
using System.Collections.Specialized;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using System.ComponentModel;
using Microsoft.Win32;

namespace Evritra.EvritraPatchUtility.Core
{
    internal class ParameterParser
    {
        private StringDictionary Parameters;

        [DllImport("shell32.dll", SetLastError = true)]

        private static extern IntPtr CommandLineToArgvW([MarshalAs(UnmanagedType.LPWStr)] string lpCmdLine, out int pNumArgs);

        public ParameterParser(string[] args)
        {
            //-param1=val1 - c:\dir\file.exe "" /param3:"Test-:-work".
            //Method results in assigning a value of "val1"? to the "param1" key, empty string to the "c" key and string "Test-:-work" to the "param3" key.

            Parameters = new StringDictionary();

            // Spliter cuts off the switch prefix and separates name from value; Remover strips one
            // optional quote from each end of a value.
            Regex Spliter = new Regex(@"^-{1,2}|^/|=|:", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            Regex Remover = new Regex(@"^['""]?(.*?)['""]?$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

            string Parameter = null;
            string[] Parts;
            // Valid parameters forms:
            // {-,/,--}param{ ,=,:}((",')value(",'))
            // Examples:
            // -param1 value1 --param2 /param3:"Test-:-work" /param4=happy -param5 '--=nice=--
            foreach (string arg in args)
            {
                // Splitting into at most three parts leaves any later = or : inside the value.
                // Examples: "/param4=happy" gives "", "param4", "happy"; "--param2" gives "",
                // "param2"; a bare "value1" stays a single part.
                Parts = Spliter.Split(arg, 3);
                switch (Parts.Length)
                {
                    // A bare argument becomes the value of the pending switch. With no switch
                    // pending, it is dropped.
                    case 1:
                        if (Parameter != null)
                        {
                            if (!Parameters.ContainsKey(Parameter))
                            {
                                Parts[0] = Remover.Replace(Parts[0], "$1");
                                Parameters.Add(Parameter, Parts[0]);
                            }
                            Parameter = null;
                        }
                        // else Error: no parameter waiting for a value (skipped)
                        break;
                    // A new switch closes the pending one, which becomes "true" if it never got a
                    // value.
                    case 2:
                        if (Parameter != null)
                        {
                            if (!Parameters.ContainsKey(Parameter)) Parameters.Add(Parameter, "true");
                        }
                        Parameter = Parts[1];
                        break;
                    // The value is in the same argument. For example, /param3:"Test-:-work" stores
                    // Test-:-work once Remover strips the quotes.
                    case 3:
                        if (Parameter != null)
                        {
                            if (!Parameters.ContainsKey(Parameter)) Parameters.Add(Parameter, "true");
                        }
                        Parameter = Parts[1];
                        if (!Parameters.ContainsKey(Parameter))
                        {
                            Parts[2] = Remover.Replace(Parts[2], "$1");
                            Parameters.Add(Parameter, Parts[2]);
                        }
                        Parameter = null;
                        break;
                }
            }
            // A switch at the end of the list has no value to follow it, so it becomes "true".
            if (Parameter != null)
            {
                if (!Parameters.ContainsKey(Parameter))
                {
                    Parameters.Add(Parameter, "true");
                }
            }
        }

        private static string[] CommandLineToArgs(string commandLine)
        {
            int argc;
            // SetLastError is on, so the parameterless Win32Exception carries the failure code
            // from this call.
            IntPtr argv = CommandLineToArgvW(commandLine, out argc);
            if (argv == IntPtr.Zero) throw new Win32Exception();
            try
            {
                string[] args = new string[argc];
                for (int i = 0; i < args.Length; i++)
                {
                    // Each pointer is read at offset i * IntPtr.Size and copied into a managed
                    // string. The copy happens before the block is freed in finally, so the
                    // returned strings stay valid.
                    IntPtr p = Marshal.ReadIntPtr(argv, i * IntPtr.Size);
                    args[i] = Marshal.PtrToStringUni(p);
                }

                return args;
            }
            finally
            {
                Marshal.FreeHGlobal(argv);
            }
        }

        public static ParameterParser GetParserFromCommandLine(string commandLine)
        {
            string[] args = CommandLineToArgs(commandLine);
            return new ParameterParser(args);
        }

        // Retrieve a parameter value if it exists 
        public string this[string Param]
        {
            get
            {
                // Returns null for a name that was never given. The lookup ignores case because
                // StringDictionary stores its keys in lower case.
                return Parameters[Param];
            }
        }
    }
}
