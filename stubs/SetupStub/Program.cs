// Stand-in for the setup programs (.NET Framework setup, redistributables, product installers) and for
// Ngen.exe, which the requirements and actions write out of a resource and start.
// As a setup program it exits with the code given as its last argument (0 when there is none);
// as Ngen, "uninstall <dll>" exits 0 when that DLL exists and 1 when it does not or more arguments follow.
using System.IO;

internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length >= 2 && args[0] == "uninstall")
            return args.Length == 2 && File.Exists(args[1]) ? 0 : 1;
        int code;
        return args.Length > 0 && int.TryParse(args[args.Length - 1], out code) ? code : 0;
    }
}
