// Stand-in for a vendor's self-extracting patch package (not part of LPU). It serves as the package,
// its install command and an applicability command:
//   SamplePatch.exe /T:<dir>                 copies itself into <dir> (the extraction) and exits 0;
//   SamplePatch.exe [/ret=<n>] [/argsPath <dir>] ...
//                                            writes its arguments to <dir>\SamplePatch.log and exits n (default 0).
using System;
using System.IO;

class SamplePatch
{
    static int Main(string[] args)
    {
        string self = typeof(SamplePatch).Assembly.Location;
        int ret = 0;
        string argsPath = null;
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i].StartsWith("/T:", StringComparison.OrdinalIgnoreCase))
            {
                string dir = args[i].Substring(3).Trim('"');
                Directory.CreateDirectory(dir);
                File.Copy(self, Path.Combine(dir, Path.GetFileName(self)), true);
                return 0;
            }
            if (args[i].StartsWith("/ret=", StringComparison.OrdinalIgnoreCase))
            {
                ret = int.Parse(args[i].Substring(5));
            }
            if (args[i] == "/argsPath" && i + 1 < args.Length)
            {
                argsPath = args[i + 1];
            }
        }

        if (argsPath != null)
        {
            File.AppendAllText(Path.Combine(argsPath, "SamplePatch.log"), string.Join(" ", args) + Environment.NewLine);
        }
        return ret;
    }
}
