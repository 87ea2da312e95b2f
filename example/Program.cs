/*
 * Resolves a model name to its USB vendor and product IDs and its status and drum query strings,
 * taking the sydalia_device_base defaults when the name gives empty ones, and sets
 * AppState.SleepMode and deviceLX before any device call. With a second argument, the device ID is
 * turned into a port and then a device path, and every USB call below passes that path so it
 * targets that one device; without it the shorter overloads are used. It then polls status and
 * drum three times, one second apart, and ends by listing installed and network printers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using gardeto;

namespace gardeto_example
{
    /// <summary>
    /// Reads a model's USB status and drum level, then lists installed and network printers.
    /// Usage: Example.exe MODEL [DEVICE_ID]
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: Example.exe MODEL [DEVICE_ID]");
                return;
            }
            string name = args[0];
            string vid = usb_status.get_vid_from_name(name);
            string pid = usb_status.get_pid_from_name(name);
            string sta = usb_status.get_status_str_from_name(name);
            string dru = usb_status.get_drum_str_from_name(name);
            if (sta == "") sta = sydalia_device_base.usb_status;
            if (dru == "") dru = sydalia_device_base.usb_drum;
            AppState.SleepMode = printers.get_sleep_mode_from_name(name);
            AppState.deviceLX = printers.get_if_lx_from_name(name);
            // The saved language is the status-text index plus one; English when none is saved.
            int lang;
            // Example: a saved "3" gives index 2; a missing, non-numeric, zero or negative value
            // becomes 2, so index 1.
            if (!int.TryParse(printers.get_Language(), out lang) || lang < 1) lang = 2;
            lang = lang - 1;

            string did = null;
            if (args.Length > 1)
            {
                string port = printers.get_portname_from_deviceid(args[1]);
                did = printers.get_devpath_from_usbport(port);
                Console.WriteLine("Port: " + port + ", device path: " + did);
            }
            bool found = did == null ? usb_status.initeUSB(vid, pid) : usb_status.initeUSB(vid, pid, did);
            Console.WriteLine(name + " VID " + vid + " PID " + pid + ": " + (found ? "connected" : "not connected"));
            Console.WriteLine(printers.get_status_text("STATUS_TITLE", lang)[0]);
            for (int i = 0; i < 3; i++)
            {
                string status = did == null ? usb_status.get_status(vid, pid, sta) : usb_status.get_status(vid, pid, sta, did);
                string drum = did == null ? usb_status.get_drum(vid, pid, dru) : usb_status.get_drum(vid, pid, dru, did);
                string[] text = printers.get_status_text(status, lang);
                Console.WriteLine(status + " -> " + string.Join(" | ", text) + " | drum " + drum);
                Thread.Sleep(1000);
            }
            Console.WriteLine("Installed: " + string.Join(", ", printers.get_printers_installed()));
            List<string> net = printers.get_printers_connected_net();
            // A null list prints as none, since string.Join would throw on null.
            Console.WriteLine("Network: " + (net == null ? "none" : string.Join(", ", net)));
        }
    }
}
