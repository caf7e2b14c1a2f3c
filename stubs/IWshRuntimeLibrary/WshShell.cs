// Stand-in for Windows Script Host's COM library (IWshRuntimeLibrary), which only Windows has.
// CreateShortcut gives a shortcut whose Save writes a plain text file of its properties.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShell
    {
        object CreateShortcut(string pathLink);
    }

    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        int WindowStyle { get; set; }
        string IconLocation { get; set; }
        string WorkingDirectory { get; set; }
        void Save();
    }

    public class WshShellClass : IWshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private readonly string _path;

        public WshShortcut(string path)
        {
            _path = path;
        }

        public string TargetPath { get; set; }
        public int WindowStyle { get; set; }
        public string IconLocation { get; set; }
        public string WorkingDirectory { get; set; }

        public void Save()
        {
            File.WriteAllLines(_path, new[]
            {
                "[Shortcut]",
                "TargetPath=" + TargetPath,
                "WindowStyle=" + WindowStyle,
                "IconLocation=" + IconLocation,
                "WorkingDirectory=" + WorkingDirectory
            });
        }
    }
}
