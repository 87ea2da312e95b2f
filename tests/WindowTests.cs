/*
 * Drives the installer's one-button window end to end: Click runs StartupTests.Main on an STA
 * thread, waits for the Form_1button_ins window, unchecks a listed printer when asked, presses the
 * button, reads the label and closes the window. An install argument selects installation, and
 * without one the window uninstalls the checked printers. Results are then checked in the
 * registry, shortcut targets, commands in Host.Log, Host's WMI tables and files. Each test starts
 * from Host.Reset and a desktop folder to hold shortcuts.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using IWshRuntimeLibrary;
using Microsoft.CSharp;
using Microsoft.Win32;
using new_ui_ins;
using Xunit;
using File = System.IO.File;

[Collection("host")]
public class WindowTests
{
    /// <summary>
    /// G_para folders are used with file names appended directly, so they end with a separator.
    /// </summary>
    static readonly string StartMenu = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name;
    static readonly string Desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
    static readonly string Scanner = G_para.scan_destfolder + "DP-MP-3025-DNW_Scanner.exe";
    static readonly string Monitor = G_para.monitor_destfolder + "DP-MP-3025-DNW_Monitor.exe";
    static readonly string Manager = G_para.files_folder + "DP-MP-3025-DNW Driver Manager.exe";

    public WindowTests()
    {
        Host.Reset();
        Directory.CreateDirectory(Desktop);
    }

    /// <summary>
    /// Starts the program as Program.Main does, unchecks the listed printer named, clicks its
    /// one button and returns the window's report; the window is closed after.
    /// </summary>
    static string Click(string arg = null, string uncheck = null)
    {
        // Main runs the window's message loop and returns only once the window closes, so it gets
        // its own thread, which Windows Forms needs in STA.
        Thread main = new Thread(() => StartupTests.Main(arg == null ? new string[0] : new[] { arg }));
        main.SetApartmentState(ApartmentState.STA);
        main.Start();
        Form form = null;
        // Invoke needs a created handle, so the wait holds out for it, not just for the form.
        Host.Until(() => (form = Application.OpenForms.OfType<Form_1button_ins>().FirstOrDefault()) != null && form.IsHandleCreated, 20000);
        Assert.NotNull(form);
        // Every control access runs on the window's thread through Invoke.
        string report = (string)form.Invoke(new Func<string>(() =>
        {
            if (uncheck != null)
            {
                CheckedListBox list = form.Controls.OfType<CheckedListBox>().Single();
                // The item text must match exactly; otherwise IndexOf gives -1 and SetItemChecked
                // throws.
                list.SetItemChecked(list.Items.IndexOf(uncheck), false);
            }
            form.Controls.OfType<Button>().Single().PerformClick();
            // The label is read straight after the click, so the tests rely on the click finishing
            // its work before it returns.
            return form.Controls.OfType<Label>().Single().Text;
        }));
        // Closing ends Main's message loop, so Join returns.
        form.Invoke(new Action(form.Close));
        main.Join();
        return report;
    }

    static string Target(string lnk)
    {
        // Reads a shortcut's target through the Windows Script Host object.
        return new WshShell().CreateShortcut(lnk).TargetPath;
    }

    [Fact]
    public void Install_registers_the_manager_makes_the_shortcuts_and_starts_the_tools()
    {
        // A tool that only leaves a mark that it ran.
        CompilerResults tool = new CSharpCodeProvider().CompileAssemblyFromSource(
            new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(Host.Dir, "tool.exe") },
            "class T { static void Main() { System.IO.File.WriteAllText(System.Environment.GetEnvironmentVariable(\"STUB_HOST\") + \"/\" + System.AppDomain.CurrentDomain.FriendlyName + \".started\", \"\"); } }");
        Assert.Empty(tool.Errors);
        Host.MakeFile(Scanner);
        Host.MakeFile(Monitor);
        // The compiled tool names its mark after its own executable, so each mark shows which tool
        // the installer started.
        File.Copy(tool.PathToAssembly, Scanner, true);
        File.Copy(tool.PathToAssembly, Monitor, true);

        Assert.Equal("Installation succeeded.", Click("DP-MP-3025-DNW_INSTALL"));

        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(G_para.reg_uninstall + G_para.ins_name))
        {
            Assert.Equal(G_para.ins_name, key.GetValue("DisplayName"));
            // Points at the copy of the running executable in files_folder.
            Assert.Equal(G_para.files_folder + Path.GetFileName(Application.ExecutablePath), key.GetValue("UninstallString"));
            Assert.Equal("CalroDor", key.GetValue("Publisher"));
            Assert.Equal(0, key.GetValue("NoModify"));
            Assert.Equal(20480, key.GetValue("EstimatedSize"));
        }
        Assert.Equal(Manager, Target(StartMenu + G_para.startmanu_uninstall_en));
        Assert.Equal(Scanner, Target(StartMenu + G_para.startmanu_scanner_name_en));
        Assert.Equal(Monitor, Target(StartMenu + G_para.startmanu_monitor_status_en));
        Assert.Equal(G_para.wlanSet_destfolder + "DP-MP-3025-DNW_WlanSet.exe", Target(StartMenu + G_para.startmanu_wlanset_name_en));
        Assert.Equal(Scanner, Target(Desktop + G_para.startmanu_scanner_name_en));
        Assert.Contains("netsh advfirewall firewall add rule name=DP-MP-3025-DNW_Scanner program=" + Scanner, Host.Log());
        Assert.Contains("netsh advfirewall firewall add rule name=DP-MP-3025-DNW_Monitor program=" + Monitor, Host.Log());
        // Started tools run on their own, so the test waits for both marks.
        Host.Until(() => File.Exists(Path.Combine(Host.Dir, "DP-MP-3025-DNW_Scanner.exe.started")) && File.Exists(Path.Combine(Host.Dir, "DP-MP-3025-DNW_Monitor.exe.started")), 20000);
        Assert.True(File.Exists(Path.Combine(Host.Dir, "DP-MP-3025-DNW_Scanner.exe.started")));
        Assert.True(File.Exists(Path.Combine(Host.Dir, "DP-MP-3025-DNW_Monitor.exe.started")));
        File.Delete(Desktop + G_para.startmanu_scanner_name_en);
    }

    const string Office = "[net]\nDeviceID=Office\nName=Office\nDriverName=DP-MP-3025-DNW_NET\nPortName=192.168.1.20\n";
    /// <summary>
    /// A USB queue plus the Office network queue; the uninstall tests reuse both.
    /// </summary>
    const string Printers = "[usb]\nDeviceID=DP-MP-3025-DNW\nName=DP-MP-3025-DNW\nDriverName=DP-MP-3025-DNW\nPortName=USB001\n" + Office;

    [Fact]
    public void Uninstall_removes_the_checked_printers_their_drivers_and_files_then_what_the_manager_installed()
    {
        cd_files.reg_install();
        cd_files.create_shortcut_autostart(DP_MP_3025DNW.usb_name, false);
        Host.MakeFile(G_para.files_folder + G_para.SMDDAT);
        Host.Wmi("Win32_Printer", Printers + "[m]\nDeviceID=MP3050DN\nName=MP3050DN\nDriverName=MP3050DN\nPortName=USB002\n" +
            "[lab]\nDeviceID=Lab\nName=Lab\nDriverName=DP-MP-3025-DNW_NET\nPortName=192.168.1.21\n");
        // An enumerated device of the model, which the uninstall should remove with pnputil.
        Registry.LocalMachine.CreateSubKey("SYSTEM\\ControlSet001\\Enum\\USB\\VID_356C&PID_00AB\\A1").Close();
        Registry.LocalMachine.CreateSubKey("SYSTEM\\ControlSet001\\Enum\\USBPRINT\\DP-MP-3025-DNW\\C1").Close();
        // Both INFs name the model; their classes differ, and the second run removes both.
        Host.MakeFile("\\INF\\oem1.inf", "Class=Printer\n\"DP-MP-3025-DNW\"=x\n\"DP-MP-3025-DNW_NET\"=y\n");
        Host.MakeFile("\\INF\\oem2.inf", "Class=Image\n\"DP-MP-3025-DNW\"=x\n");
        foreach (string dir in G_para.path_uni)
        {
            Host.MakeFile(dir + "DP-MP-3025-DNW_UI.dll");
            Host.MakeFile(dir + "DP-MP-3025-DNWN_NET.dll");
            Host.MakeFile(dir + "MP3050DN_UI.dll");
        }

        // Office stays, and with it the network driver and files that Lab, removed, shares; the
        // USB printers of both models go with their drivers and files.
        Assert.Equal("Uninstallation completed.", Click(uncheck: "Office (192.168.1.20)"));

        Assert.Contains("Office", Host.WmiText("Win32_Printer"));
        Assert.DoesNotContain("Lab", Host.WmiText("Win32_Printer"));
        string log = Host.Log();
        Assert.Contains("pnputil /remove-device USB\\VID_356C&PID_00AB\\A1", log, StringComparison.OrdinalIgnoreCase);
        Assert.Contains("pnputil /remove-device USBPRINT\\DP-MP-3025-DNW\\C1", log, StringComparison.OrdinalIgnoreCase);
        Assert.Contains("rundll32 printui.dll,PrintUIEntry /q /dd /m DP-MP-3025-DNW /K /h Windows x64 /v 3", log);
        Assert.Contains("rundll32 printui.dll,PrintUIEntry /q /dd /m MP3050DN /K /h Windows NT x86 /v 3", log);
        // The network driver stays because Office, kept, still uses it, and no INF is deleted
        // while a queue remains.
        Assert.DoesNotContain("DP-MP-3025-DNW_NET", log);
        Assert.DoesNotContain("/delete-driver", log);
        foreach (string dir in G_para.path_uni)
        {
            // Only the network driver's file survives; the USB drivers' files go with their
            // queues.
            Assert.Equal(new[] { "DP-MP-3025-DNWN_NET.dll" }, Directory.GetFiles(dir).Select(Path.GetFileName));
        }
        // Start menu entries stay while a printer remains installed.
        Assert.True(File.Exists(StartMenu + G_para.startmanu_scanner_name));

        // The USB queues went with their devices, which pnputil removes.
        Host.Wmi("Win32_Printer", Office);
        // With no uncheck the last queue is removed, then the manager's own registry key,
        // shortcuts and data file.
        Assert.Equal("Uninstallation completed.", Click());
        Assert.DoesNotContain("Office", Host.WmiText("Win32_Printer"));
        log = Host.Log();
        Assert.Contains("rundll32 printui.dll,PrintUIEntry /q /dd /m DP-MP-3025-DNW_NET /K /h Windows NT x86 /v 3", log);
        Assert.Contains("pnputil /delete-driver oem1.inf /uninstall /force", log);
        Assert.Contains("pnputil /delete-driver oem2.inf /uninstall /force", log);
        foreach (string dir in G_para.path_uni)
        {
            Assert.Empty(Directory.GetFiles(dir));
        }
        Assert.False(Directory.Exists(StartMenu));
        Assert.Null(Registry.LocalMachine.OpenSubKey(G_para.reg_uninstall + G_para.ins_name));
        Assert.False(File.Exists(G_para.files_folder + G_para.SMDDAT));
    }

    [Fact]
    public void A_printer_with_a_print_job_stops_the_uninstall()
    {
        Host.Wmi("Win32_Printer", Printers);
        Host.Wmi("Win32_PrintJob", "[1]\nName=Office, 3\nDriverName=DP-MP-3025-DNW_NET\n");

        // A checked printer with a job stops everything: the queue list is unchanged and no
        // pnputil or rundll32 command runs.
        Assert.Equal("Printers still have print jobs: Office", Click());
        Assert.Equal(Printers, Host.WmiText("Win32_Printer"));
        Assert.DoesNotContain("pnputil", Host.Log());
        Assert.DoesNotContain("rundll32", Host.Log());
    }
}
