/*
 * Exercises the status, language, printer-listing, registry, network and wake-up calls of
 * usb_status, printers, func and INIFileUtil against files, WMI tables and logs kept by Host.
 * Device replies are files in a folder named after the V and P pair, one file per command, and
 * Host.Log("readdev.log") gains a line per device read, so counting its lines counts calls. The
 * constructor runs before every test, calling Host.Reset and recreating the device folder. Several
 * tests set the shared AppState flags directly, so their values carry meaning between calls.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using gardeto;
using Microsoft.Win32;
using new_ui_ins;
using Xunit;

/// <summary>
/// Tests in one xUnit collection run one after another, which these need because they share Host
/// files, AppState flags and the registry with WindowTests.
/// </summary>
[Collection("host")]
public class StatusTests
{
    /// <summary>
    /// Passed first to every usb_status call; the registry test uses the same pair as its VID_ and
    /// PID_ values, and the log line checked later shows the read command receiving P before V.
    /// </summary>
    const string V = "356C", P = "00AB";
    /// <summary>
    /// The folder name joins V and P with an underscore, so it has to change whenever either
    /// constant does.
    /// </summary>
    static readonly string Device = Path.Combine(Host.Dir, "usb", "356C_00AB");

    public StatusTests()
    {
        Host.Reset();
        Directory.CreateDirectory(Device);
    }

    static void Reply(string command, string reply)
    {
        // The trailing newline makes the reply line-terminated; the status tests expect get_status
        // to return the text without it.
        File.WriteAllText(Path.Combine(Device, command), reply + "\n");
    }

    static int Calls()
    {
        // Splitting on newline leaves one empty piece after the final newline, hence the minus
        // one; a log of "a\nb\n" splits into three pieces and counts 2.
        return Host.Log("readdev.log").Split('\n').Length - 1;
    }

    [Fact]
    public void Usb_status_keeps_the_last_status_through_two_device_errors_and_fails_on_the_third()
    {
        Reply("Status?", "1000,Ready");
        Assert.True(usb_status.initeUSB(V, P));
        Assert.Equal("1000,Ready", usb_status.get_status(V, P, "Status?"));
        // Without the reply file every read fails; the first two failures still return the last
        // good status and only the third returns the failure code.
        File.Delete(Path.Combine(Device, "Status?"));
        Assert.Equal("1000,Ready", usb_status.get_status(V, P, "Status?"));
        Assert.Equal("1000,Ready", usb_status.get_status(V, P, "Status?"));
        Assert.Equal("4444,Connecion_Failed", usb_status.get_status(V, P, "Status?"));
        // A P with no device folder makes initialisation report false.
        Assert.False(usb_status.initeUSB(V, "0101"));
    }

    [Fact]
    public void Sleep_is_latched_only_in_sleep_mode_and_ends_with_a_usb_reset()
    {
        Reply("Status?", "2009,Sleep");
        usb_status.get_status(V, P, "Status?");
        // Without SleepMode a sleep reply is returned but not latched.
        Assert.False(AppState.SleepStatus);

        AppState.SleepMode = true;
        usb_status.get_status(V, P, "Status?");
        Assert.True(AppState.SleepStatus);
        Reply("Status?", "1000,Ready");
        int calls = Calls();
        // Once latched, the remembered sleep status is returned without a device read, so the call
        // count is unchanged even though the reply file now says Ready.
        Assert.Equal("2009,Sleep", usb_status.get_status(V, P, "Status?"));
        Assert.Equal(calls, Calls());

        // usbReset forces a real read again, which returns Ready and clears the latch.
        AppState.usbReset = true;
        Assert.Equal("1000,Ready", usb_status.get_status(V, P, "Status?"));
        Assert.False(AppState.SleepStatus);
    }

    [Fact]
    public void Drum_level_is_the_text_between_the_last_equals_and_the_last_semicolon()
    {
        Reply("GetDrumTonerRemain?", "A=1;B=40;");
        // In "A=1;B=40;" the last '=' comes before 40 and the last ';' after it, giving "40".
        Assert.Equal("40", usb_status.get_drum(V, P, "GetDrumTonerRemain?"));
        Reply("GetDrumTonerRemain?", "x;y=3");
        // In "x;y=3" the last ';' comes before the last '=', so no level is taken and the previous
        // one, 40, is returned.
        Assert.Equal("40", usb_status.get_drum(V, P, "GetDrumTonerRemain?"));
    }

    [Fact]
    public void Device_id_calls_find_that_device_and_the_lx_flag_takes_the_timeout_variant()
    {
        // The id file holds the device's identifier; initialisation with any other id fails.
        File.WriteAllText(Path.Combine(Device, "id"), "dev-1");
        Reply("Status?", "1000,Ready");
        Assert.True(usb_status.initeUSB(V, P, "dev-1"));
        Assert.False(usb_status.initeUSB(V, P, "dev-2"));
        Assert.Equal("1000,Ready", usb_status.get_status(V, P, "Status?", "dev-1"));
        // Without deviceLX the plain read command runs, logged with P, V, the command and the id.
        Assert.Contains("SYDALIA_get_status2 00AB 356C Status? dev-1", Host.Log("readdev.log"));
        AppState.deviceLX = true;
        Assert.Equal("1000,Ready", usb_status.get_status(V, P, "Status?", "dev-1"));
        // With deviceLX the timeout variant runs, logged with a final -1 argument.
        Assert.Contains("SYDALIA_get_status_timeout 00AB 356C Status? dev-1 -1", Host.Log("readdev.log"));
    }

    [Fact]
    public void Status_texts_come_from_the_language_s_file()
    {
        // A code missing from language 1's table maps to 9999 with empty texts, and the lone
        // "2009" in language 3 maps to 4444, the code get_status returns on connection failure.
        Assert.Equal(new[] { "2009", "Sleep", "The printer is in sleep mode." }, printers.get_status_text("2009,Sleep", 1));
        Assert.Equal(new[] { "9999", "", "" }, printers.get_status_text("1234,Busy", 1));
        Assert.Equal(new[] { "4444", "", "" }, printers.get_status_text("2009", 3));
        // A key such as STATUS_TITLE returns a one-element array rather than code, name and text.
        Assert.Equal(new[] { "打印机状态" }, printers.get_status_text("STATUS_TITLE", 0));
        Assert.Equal("Koneksi gagal", printers.get_status_text("4444", 2)[1]);
    }

    [Fact]
    public void Dev_ini_lists_only_enabled_devices_and_stores_the_language_as_index_plus_one()
    {
        File.WriteAllText(Host.Startup("dev.ini"), "[DeviceList]\nA=1\nB=0\nC=1\nD=\n");
        // Only keys whose value is 1 are listed, in file order; 0 and an empty value are skipped.
        Assert.Equal(new[] { "A", "C" }, func.IniGetDeviceList());
        // Index 2 is stored as "3", which getConfigFileLang reads back as LANGUAGE.USA_INDONESIA.
        printers.set_Language(2);
        Assert.Equal("3", printers.get_Language());
        Assert.Equal((int)LANGUAGE.USA_INDONESIA, INIFileUtil.getConfigFileLang());
    }

    [Fact]
    public void Installed_printers_are_listed_by_their_port_and_found_by_device_id()
    {
        Host.Wmi("Win32_Printer",
            "[1]\nDeviceID=DNW USB\nDriverName=DP-MP-3025-DNW\nPortName=USB001\n" +
            "[2]\nDeviceID=O'Brien\\Desk\nDriverName=DP-MP-3025-DNW_NET\nPortName=192.168.1.20\n" +
            "[3]\nDeviceID=Lab\nDriverName=DP-MP-3025-DNW_NET\nPortName=TE3F0012\n" +
            "[4]\nDeviceID=Home\nDriverName=DP-MP-3025-DNW_NET\nPortName=WSD-1234\n" +
            "[5]\nDeviceID=Other\nDriverName=Other Driver\nPortName=USB002\n");
        // Only queues using the model's two drivers are listed; a USB queue shows its device ID
        // with "(USB)", a network queue its driver name with its port.
        Assert.Equal(new[] { "DNW USB(USB)", "DP-MP-3025-DNW_NET(192.168.1.20)", "DP-MP-3025-DNW_NET(TE3F0012)", "DP-MP-3025-DNW_NET(WSD-1234)" }, printers.get_printers_installed());
        // The device ID holds a quote and a backslash, so the lookups must take such characters as
        // they are.
        Assert.Equal("DP-MP-3025-DNW_NET", printers.get_drivername_from_deviceid("O'Brien\\Desk"));
        Assert.Equal("192.168.1.20", printers.get_portname_from_deviceid("O'Brien\\Desk"));
        Assert.Equal("", printers.get_portname_from_deviceid("Nobody"));
    }

    [Fact]
    public void A_usb_port_leads_to_the_device_path_of_the_model()
    {
        string dc = AppState.reg_usb_printer_folder;
        // Both keys give port 1; only the one whose DeviceInstance carries P belongs to the model.
        foreach (var d in new[] { new { Key = "##?#USB#VID_356C&PID_0101#X#{28d78fad}", Port = 1, Inst = "USB\\VID_356C&PID_0101\\X" },
                                  new { Key = "##?#USB#VID_356C&PID_00AB#Y#{28d78fad}", Port = 1, Inst = "USB\\VID_356C&PID_00AB\\Y" } })
        {
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(dc + d.Key))
            {
                k.SetValue("DeviceInstance", d.Inst);
            }
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(dc + d.Key + "\\#\\Device Parameters"))
            {
                k.SetValue(AppState.reg_usb_printer_port, d.Port, RegistryValueKind.DWord);
            }
        }
        // "usb001" matches port 1 without regard to case; no key has port 2, so USB002 gives an
        // empty string.
        Assert.Equal("USB\\VID_356C&PID_00AB\\Y", printers.get_devpath_from_usbport("usb001"));
        Assert.Equal("", printers.get_devpath_from_usbport("USB002"));
    }

    [Fact]
    public void The_network_search_finds_a_printer_answering_mdns()
    {
        // With only loopback interfaces the search can reach nothing but the stub responder
        // started below.
        Assert.True(NetworkInterface.GetAllNetworkInterfaces().All(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback),
            "run the tests in a network namespace of their own, as .ci/run does");
        using (Process printer = Process.Start(new ProcessStartInfo(Path.Combine(Host.Repo, "stubs", "mdns-printer"), "DP-MP-3025-DNW") { UseShellExecute = false, RedirectStandardOutput = true }))
        {
            try
            {
                // The responder's first output line is taken as readiness; searching earlier could
                // miss it.
                printer.StandardOutput.ReadLine();
                Assert.Equal(new[] { "DP-MP-3025-DNW(127.0.0.1)" }, printers.get_printers_connected_net());
            }
            finally
            {
                // Killing in finally stops the responder even when the assertion fails.
                printer.Kill();
            }
        }
    }

    [Fact]
    public void Printing_is_told_by_driver_by_job_name_and_by_host_address()
    {
        Host.Wmi("Win32_Printer", "[1]\nDeviceID=Office\nPortName=IP_192.168.1.20\n");
        Host.Wmi("Win32_TCPIPPrinterPort", "[1]\nName=IP_192.168.1.20\nHostAddress=192.168.1.20\n");
        Host.Wmi("Win32_PrintJob",
            "[1]\nName=Office, 1\nDriverName=DP-MP-3025-DNW_NET\nJobStatus=Printing\n" +
            "[2]\nName=Lab, 2\nDriverName=DP-MP-3025-DNW\n");
        // By driver name: the Office job is printing, while the Lab job for the USB driver is not.
        Assert.True(printers.get_if_printing("DP-MP-3025-DNW_NET"));
        Assert.False(printers.get_if_printing("DP-MP-3025-DNW"));
        // By job name, compared without regard to case: "office" matches the job "Office, 1".
        Assert.True(printers.get_if_printing("DP-MP-3025-DNW_NET", "office", ""));
        Assert.False(printers.get_if_printing("DP-MP-3025-DNW", "lab", ""));
        Assert.True(printers.get_if_printing("Off", "192.168.1.20"));
        Assert.False(printers.get_if_printing("Off", "192.168.1.21"));

        // A job it cannot read counts as printing.
        Host.Wmi("Win32_PrintJob", "[1]\nName=Office, 1\n");
        Assert.True(printers.get_if_printing("DP-MP-3025-DNW_NET"));
    }

    [Fact]
    public void A_new_print_job_of_the_watched_printer_wakes_it()
    {
        printers.StartMonitoring("Office", true);
        try
        {
            AppState.SleepStatus = true;
            Host.Wmi("Win32_PrintJob", "[1]\nName=Lab, 1\n");
            // A job for another queue must not wake the printer, so the wait is allowed to run out
            // and the latch is then checked to still be set.
            Host.Until(() => !AppState.SleepStatus, 1000);
            Assert.True(AppState.SleepStatus);
            Host.Wmi("Win32_PrintJob", "[1]\nName=Lab, 1\n[2]\nName=Office, 2\n");
            Host.Until(() => !AppState.SleepStatus);
            Assert.False(AppState.SleepStatus);
        }
        finally
        {
            printers.StopMonitoring();
        }
    }

    [Fact]
    public void Idle_by_udp_from_the_printer_s_address_wakes_it()
    {
        int port;
        // Binding port 0 takes a free port from the system; the probe is closed so the listener
        // can bind it.
        using (UdpClient probe = new UdpClient(0))
        {
            port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }
        printers.StartUdpListener("127.0.0.1", port);
        try
        {
            AppState.SleepStatus = true;
            Send("127.0.0.2", port, "OK, Idle;");
            // An Idle from the wrong address and a Busy from the right one must both leave the
            // latch set.
            Send("127.0.0.1", port, "OK, Busy;");
            Host.Until(() => !AppState.SleepStatus, 1000);
            Assert.True(AppState.SleepStatus);
            Send("127.0.0.1", port, "OK, Idle;");
            Host.Until(() => !AppState.SleepStatus);
            Assert.False(AppState.SleepStatus);
        }
        finally
        {
            printers.StopUdpListener();
        }
    }

    static void Send(string from, int port, string text)
    {
        // Binding to the given loopback address makes it the datagram's source, which is how the
        // listener tells the printer apart.
        using (UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Parse(from), 0)))
        {
            byte[] data = Encoding.ASCII.GetBytes(text);
            client.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, port));
        }
    }

    [Fact]
    public void Ip_addresses_need_four_parts_of_digits_from_0_to_255()
    {
        // Leading zeros are accepted, while three parts, a part above 255, a five-digit part, a
        // sign, a port name and null are rejected.
        Assert.True(printers.check_if_ip("192.168.010.255"));
        Assert.False(printers.check_if_ip("192.168.1"));
        Assert.False(printers.check_if_ip("192.168.1.256"));
        Assert.False(printers.check_if_ip("192.168.1.99999"));
        Assert.False(printers.check_if_ip("192.168.-1.1"));
        Assert.False(printers.check_if_ip("USB001"));
        Assert.False(printers.check_if_ip(null));
    }
}
