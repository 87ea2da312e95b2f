/*
 * xUnit tests that run the program's code against Host, which the constructor resets and whose
 * command log the asserts read. Sharing the host collection keeps these tests from running in
 * parallel with each other.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using gardeto;
using Microsoft.Win32;
using new_ui_ins;
using Xunit;

[Collection("host")]
public class StartupTests
{
    public StartupTests()
    {
        Host.Reset();
    }

    public static void Main(params string[] args)
    {
        // Starts the assembly holding G_para just as its command line would.
        typeof(G_para).Assembly.EntryPoint.Invoke(null, new object[] { args });
    }

    [Fact]
    public void Modify_start_takes_the_saved_language_else_the_system_one_adds_its_firewall_rule_and_opens_no_window()
    {
        CultureInfo ui = Thread.CurrentThread.CurrentUICulture;
        try
        {
            // set_Language stores the index plus one, so 0 saves 1, Simplified Chinese.
            printers.set_Language(0);
            Main("DP-MP-3025-DNW_MODIFY");
            Assert.Equal((int)LANGUAGE.USA_SIMPLE_CHINESE, G_para.CurrentLang);

            // With the saved value emptied, the id-ID UI culture decides.
            func.IniWriteConfValue("Language", "monitor", "");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("id-ID");
            Main("DP-MP-3025-DNW_MODIFY");
            Assert.Equal((int)LANGUAGE.USA_INDONESIA, G_para.CurrentLang);
        }
        finally
        {
            Thread.CurrentThread.CurrentUICulture = ui;
        }
        string program = System.Windows.Forms.Application.StartupPath + "\\DP-MP-3025-DNW Driver Manager.exe";
        Assert.Contains("netsh advfirewall firewall add rule name=DP-MP-3025-DNW Driver Manager program=" + program + " dir=in action=allow", Host.Log());
        Assert.Empty(System.Windows.Forms.Application.OpenForms);
    }

    [Fact]
    public void Pnp_removal_takes_exactly_the_model_s_usb_and_usbprint_instances()
    {
        foreach (string k in new[] { "USB\\VID_356C&PID_00AB\\A1", "USB\\VID_356C&PID_00AB&MI_00\\A2", "USB\\VID_356C&PID_0101\\B1", "USBPRINT\\DP-MP-3025-DNW\\C1", "USBPRINT\\ASMP3050DN\\D1" })
        {
            Registry.LocalMachine.CreateSubKey("SYSTEM\\ControlSet001\\Enum\\" + k).Close();
        }
        // Only the three keys under the model's vendor and product ID or its USBPRINT hardware ID
        // go; the PID_0101 key and the other USBPRINT model stay.
        USBprinter.unInstallPrinter_pnp(DP_MP_3025DNW.vid_pid, DP_MP_3025DNW.print_hardwareId);
        // Mono's registry keeps key names in lower case.
        string[] log = Host.Log().ToUpper().Trim().Split('\n');
        Array.Sort(log, StringComparer.Ordinal);
        Assert.Equal(new[] {
            "PNPUTIL /REMOVE-DEVICE USBPRINT\\DP-MP-3025-DNW\\C1",
            "PNPUTIL /REMOVE-DEVICE USB\\VID_356C&PID_00AB&MI_00\\A2",
            "PNPUTIL /REMOVE-DEVICE USB\\VID_356C&PID_00AB\\A1" }, log);
    }

    [Fact]
    public void Driver_packages_are_picked_by_class_and_model()
    {
        Host.MakeFile("\\INF\\oem1.inf", "[Version]\r\nClass=Printer\r\n[Models]\r\n\"DP-MP-3025-DNW\"=x\r\n");
        Host.MakeFile("\\INF\\oem2.inf", "[Version]\r\nClass = Image\r\n[Models]\r\n\"DP-MP-3025-DNW Scanner\"=x\r\n");
        Host.MakeFile("\\INF\\oem3.inf", "[Version]\r\nClass=Printer\r\n[Models]\r\n\"MP3050DN\"=x\r\n");
        Host.MakeFile("\\INF\\oem4.inf", "[Version]\r\nClassGuid={x}\r\n\"DP-MP-3025-DNW\"=x\r\n");
        // oem1 alone is a Printer-class file that names the model: oem2 is Image, oem3 names
        // another model and oem4 has no Class line.
        USBprinter.uninstallPrinter("DP-MP-3025-DNW");
        Assert.Equal("pnputil /delete-driver oem1.inf /uninstall /force\n", Host.Log());
        // Removing the log lets the next assert see only the scanner's command.
        File.Delete(Path.Combine(Host.Dir, "commands.log"));
        usbScanner.uninstallScanner("DP-MP-3025-DNW");
        Assert.Equal("pnputil /delete-driver oem2.inf /uninstall /force\n", Host.Log());
    }
}
