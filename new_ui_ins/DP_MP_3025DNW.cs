/*
 * Six classes hold fixed identity strings for device models as public static fields, with no
 * methods or instances. Each gives a USB name, vendor and product IDs as four-digit hex, a prefix,
 * a hardware ID, the combined Windows VID/PID form and a TWAIN folder path. The fields are
 * initialized when the type is first used, and other code reads them through the class name.
 */
using System;

using System.Collections.Concurrent;


namespace new_ui_ins
{
    class DP_MP_3025DNW
    {
        public static string usb_name = "DP-MP-3025-DNW";
        public static string dev_pid = "00AB";
        public static string dev_vid = "356C";
        public static string domain_pre = "TE3F";
        public static string print_hardwareId = "DP-MP-3025-DNW";
        /// <summary>
        /// Must stay in step with dev_vid and dev_pid: 356C and 00AB give VID_356C&amp;PID_00AB, so
        /// changing one without the others makes the values disagree.
        /// </summary>
        public static string vid_pid = "VID_356C&PID_00AB"; //probidvendid
        /// <summary>
        /// Built at type initialization from the Windows folder, so a Windows directory of
        /// C:\Windows gives C:\Windows\twain_32\DP-MP-3025-DNW\; the trailing backslash lets a file
        /// name be appended directly.
        /// </summary>
        public static string scan_twain_folder = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + @"\twain_32\DP-MP-3025-DNW\";
    }

    class MP3050DN
    {
        public static string usb_name = "MP3050DN";
        public static string dev_pid = "0101";
        public static string dev_vid = "356C";
        public static string domain_pre = "TE07";
        /// <summary>
        /// Unlike the first class, the hardware ID here adds an AS prefix to usb_name, as every
        /// later class does too.
        /// </summary>
        public static string print_hardwareId = "ASMP3050DN";
        public static string vid_pid = "VID_356C&PID_0101"; //probidvendid
        public static string scan_twain_folder = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + @"\twain_32\MP3050DN\";
    }

    class MP3056DN
    {
        public static string usb_name = "MP3056DN";
        public static string dev_pid = "0066";
        public static string dev_vid = "356C";
        public static string domain_pre = "TE2F";
        public static string print_hardwareId = "ASMP3056DN";
        public static string vid_pid = "VID_356C&PID_0066"; //probidvendid
        public static string scan_twain_folder = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + @"\twain_32\MP3056DN\";
    }

    class OEM3000DN
    {
        public static string usb_name = "OEM3000DN";
        public static string dev_pid = "002D";
        /// <summary>
        /// Only this class uses vendor ID 0EFD; all the others share 356C.
        /// </summary>
        public static string dev_vid = "0EFD";
        public static string domain_pre = "TE08";
        public static string print_hardwareId = "ASOEM3000DN";
        public static string vid_pid = "VID_0EFD&PID_002D"; //probidvendid
        public static string scan_twain_folder = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + @"\twain_32\OEM3000DN\";
    }

    class MP3050DN_M
    {
        public static string usb_name = "MP3050DN-M";
        public static string dev_pid = "003A";
        public static string dev_vid = "356C";
        public static string domain_pre = "TE06";
        public static string print_hardwareId = "ASMP3050DN-M";
        public static string vid_pid = "VID_356C&PID_003A"; //probidvendid
        public static string scan_twain_folder = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + @"\twain_32\MP3050DN-M\";
    }

    class MP3050DNW_M
    {
        public static string usb_name = "MP3050DNW-M";
        public static string dev_pid = "003F";
        public static string dev_vid = "356C";
        public static string domain_pre = "TE03";
        public static string print_hardwareId = "ASMP3050DNW-M";
        public static string vid_pid = "VID_356C&PID_003F"; //probidvendid
        public static string scan_twain_folder = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + @"\twain_32\MP3050DNW-M\";
    }
}
