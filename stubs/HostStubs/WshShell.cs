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

        // Reads the values back from an existing shortcut file.
        public WshShortcut(string path)
        {
            this.path = path;
            string[] lines = File.Exists(path) ? File.ReadAllLines(path, Encoding.UTF8) : new string[0];
            foreach (string line in lines)
            {
                string[] pair = line.Split(new[] { '=' }, 2);
                string name = pair[0].Trim();
                string value = pair.Length == 2 ? pair[1].Trim() : "";
                if (name == "TargetPath")
                {
                    TargetPath = value;
                }
                else if (name == "IconLocation")
                {
                    IconLocation = value;
                }
                else if (name == "WindowStyle" && int.TryParse(value, out int style))
                {
                    WindowStyle = style;
                }
            }
        }

        // Overwrites the file even if it was marked read-only.
        public void Save()
        {
            if (File.Exists(path) && (File.GetAttributes(path) & FileAttributes.ReadOnly) != 0)
            {
                File.SetAttributes(path, File.GetAttributes(path) & ~FileAttributes.ReadOnly);
            }
            string text = "TargetPath=" + TargetPath + "\nIconLocation=" + IconLocation + "\nWindowStyle=" + WindowStyle + "\n";
            File.WriteAllText(path, text, new UTF8Encoding(false));
        }
    }
}
