using System;
using System.IO;
using System.Threading;
using gardeto;
using Microsoft.Win32;
using new_ui_ins;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The stand-in host the tests run on: its state folder ($STUB_HOST), stubs/bin first on PATH,
/// and the program's data files beside the exe that runs the tests, since the program reads
/// them from Application.StartupPath.
/// </summary>
public class Host : IDisposable
{
    public static readonly string Dir = Path.Combine(Path.GetTempPath(), "stub-host-tests");
    static readonly string[] DataFiles = { "dev.ini", "RES_CN.DAT", "RES_ENG.DAT", "RES_ID.DAT" };

    public Host()
    {
        string repo = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(repo, "stubs", "bin")))
        {
            repo = Path.GetDirectoryName(repo);
        }
        Environment.SetEnvironmentVariable("PATH", Path.Combine(repo, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
        Environment.SetEnvironmentVariable("STUB_HOST", Dir);
        Repo = repo;
        foreach (string f in DataFiles)
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, f), Startup(f), true);
        }
        Reset();
    }

    public static string Repo { get; private set; }

    public static string Startup(string file)
    {
        return Path.Combine(System.Windows.Forms.Application.StartupPath, file);
    }

    /// <summary>
    /// Empties the state folder and the host's disk, and gives the program fresh state.
    /// </summary>
    public static void Reset()
    {
        if (Directory.Exists(Dir))
        {
            Directory.Delete(Dir, true);
        }
        Directory.CreateDirectory(Path.Combine(Dir, "wmi"));
        Directory.CreateDirectory(Path.Combine(Dir, "usb"));
        foreach (string path in new[] { G_para.files_folder, Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name, G_para.path_uni[0], "\\INF\\", DP_MP_3025DNW.scan_twain_folder })
        {
            // The program's Windows folders start at the root here; only their top folder goes.
            string top = "/" + path.TrimStart('\\').Split('\\')[0];
            if (path.StartsWith("\\") && top != "/" && Directory.Exists(top))
            {
                Directory.Delete(top, true);
            }
        }
        foreach (string key in new[] { G_para.reg_uninstall + G_para.ins_name, "SYSTEM\\ControlSet001\\Enum", AppState.reg_usb_printer_folder.TrimEnd('\\') })
        {
            Registry.LocalMachine.DeleteSubKeyTree(key, false);
        }
        File.WriteAllText(Startup("dev.ini"), File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dev.ini")));
        AppState.show_ex_msg = false;
        AppState.SleepStatus = AppState.SleepMode = AppState.usbReset = AppState.deviceLX = false;
        AppState.initeTime = 0;
        AppState.status = "";
        AppState.drum = "0";
        G_para.CurrentLang = (int)LANGUAGE.USA_ENGLISH;
    }

    public static void Wmi(string cls, string text)
    {
        File.WriteAllText(Path.Combine(Dir, "wmi", cls + ".ini"), text);
    }

    public static string WmiText(string cls)
    {
        return File.ReadAllText(Path.Combine(Dir, "wmi", cls + ".ini"));
    }

    public static string Log(string name = "commands.log")
    {
        string path = Path.Combine(Dir, name);
        return File.Exists(path) ? File.ReadAllText(path) : "";
    }

    /// <summary>
    /// Makes a file on the host's disk, with its folders.
    /// </summary>
    public static void MakeFile(string path, string text = "")
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path.Replace('\\', '/')));
        File.WriteAllText(path, text);
    }

    public static void Until(Func<bool> condition, int ms = 5000)
    {
        for (int waited = 0; !condition() && waited < ms; waited += 50)
        {
            Thread.Sleep(50);
        }
    }

    public void Dispose()
    {
        Reset();
        Directory.Delete(Dir, true);
        foreach (string f in DataFiles)
        {
            File.Delete(Startup(f));
        }
    }
}

[CollectionDefinition("host")]
public class HostCollection : ICollectionFixture<Host>
{
}
