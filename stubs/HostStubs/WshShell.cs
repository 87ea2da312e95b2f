// Stands in for the Windows Script Host shortcut objects (IWshRuntimeLibrary); used only off Windows.
// A shortcut is a plain text file of Name=Value lines that only this stand-in reads.
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string IconLocation { get; set; }
        int WindowStyle { get; set; }
        void Save();
    }

    public class WshShell
    {
        public IWshShortcut CreateShortcut(string path)
        {
            return new WshShortcut(path);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private readonly string path;

        public string TargetPath { get; set; } = "";
        public string IconLocation { get; set; } = "";
        public int WindowStyle { get; set; } = 1;

        // Reads the target back from an existing shortcut file.
        public WshShortcut(string path)
        {
            this.path = path;
            string[] lines = File.Exists(path) ? File.ReadAllLines(path, Encoding.UTF8) : new string[0];
            foreach (string line in lines)
            {
                string[] pair = line.Split(new[] { '=' }, 2);
                if (pair[0].Trim() == "TargetPath" && pair.Length == 2)
                {
                    TargetPath = pair[1].Trim();
                }
            }
        }

        public void Save()
        {
            string text = "TargetPath=" + TargetPath + "\nIconLocation=" + IconLocation + "\nWindowStyle=" + WindowStyle + "\n";
            File.WriteAllText(path, text, new UTF8Encoding(false));
        }
    }
}
