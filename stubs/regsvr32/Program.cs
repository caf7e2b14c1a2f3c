// Stand-in for Windows' regsvr32.exe, which RegisterDllAction starts as "regsvr32.exe /s <dll>":
// it exits 0 when the DLL file exists and 1 when it does not.
using System.IO;

internal static class Program
{
    private static int Main(string[] args)
    {
        return args.Length > 0 && File.Exists(args[args.Length - 1]) ? 0 : 1;
    }
}
