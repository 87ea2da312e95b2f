/*
 * Wraps a native device library behind static methods that read a status reply and a drum value
 * for a device given by vendor and product id, with an optional device id. All results pass
 * through shared AppState fields: get_status keeps the last good status, a count of consecutive
 * errors and a sleep flag, and get_drum reads the sleep flag and the error count and keeps the
 * last parsed drum value. Calling get_status before get_drum on each poll lets the drum call see
 * the current error count and sleep state. Device names and their ids and query strings come from
 * INI lookups keyed by name or by "vid_pid".
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace gardeto
{
    /// <summary>
    /// Holds four public, writable static strings: the two net_oid fields start empty, and the two
    /// usb fields start with fixed text ending in a question mark.
    /// </summary>
    class sydalia_device_base
    {
        public static string net_oid_drum = "";
        public static string net_oid_status = "";
        public static string usb_status = "Status?";
        public static string usb_drum = "GetDrumTonerRemain?";
    }
    /// <summary>
    /// Wraps the native USB driver and keeps polling state in AppState between calls.
    /// </summary>
    class usb_status
    {
        /// <summary>
        /// Each native entry point takes pid before vid, while the C# wrappers below take vid first
        /// and swap the order when they call through.
        /// </summary>
        [DllImport("readdev.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern bool SYDALIA_initeUSB([In, MarshalAs(UnmanagedType.LPStr)] string pid, [MarshalAs(UnmanagedType.LPStr)] string vid);


        [DllImport("readdev.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern IntPtr SYDALIA_get_status([In, MarshalAs(UnmanagedType.LPStr)] string pid, [MarshalAs(UnmanagedType.LPStr)] String vid, [MarshalAs(UnmanagedType.LPStr)] string sta);

        [DllImport("readdev.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern IntPtr SYDALIA_get_drum([In, MarshalAs(UnmanagedType.LPStr)] string pid, [MarshalAs(UnmanagedType.LPStr)] String vid, [MarshalAs(UnmanagedType.LPStr)] string dru);

        /// <summary>
        /// The "2" variants add a device id string, which the wrappers pass through unchanged from
        /// their last argument.
        /// </summary>
        [DllImport("readdev.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern bool SYDALIA_initeUSB2([In, MarshalAs(UnmanagedType.LPStr)] string pid, [MarshalAs(UnmanagedType.LPStr)] string vid, [MarshalAs(UnmanagedType.LPStr)] string devid);
        [DllImport("readdev.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern IntPtr SYDALIA_get_status2([In, MarshalAs(UnmanagedType.LPStr)] string pid, [MarshalAs(UnmanagedType.LPStr)] String vid, [MarshalAs(UnmanagedType.LPStr)] string sta, [MarshalAs(UnmanagedType.LPStr)] string devid);
        [DllImport("readdev.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern IntPtr SYDALIA_get_drum2([In, MarshalAs(UnmanagedType.LPStr)] string pid, [MarshalAs(UnmanagedType.LPStr)] String vid, [MarshalAs(UnmanagedType.LPStr)] string dru, [MarshalAs(UnmanagedType.LPStr)] string devid);

        /// <summary>
        /// The timeout variants add an Int32, and the wrappers in this class always pass -1 for it.
        /// </summary>
        [DllImport("readdev.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern IntPtr SYDALIA_get_status_timeout([In, MarshalAs(UnmanagedType.LPStr)] string pid, [MarshalAs(UnmanagedType.LPStr)] String vid, [MarshalAs(UnmanagedType.LPStr)] string sta, [MarshalAs(UnmanagedType.LPStr)] string devid, Int32 timo);
        [DllImport("readdev.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern IntPtr SYDALIA_get_drum_timeout([In, MarshalAs(UnmanagedType.LPStr)] string pid, [MarshalAs(UnmanagedType.LPStr)] String vid, [MarshalAs(UnmanagedType.LPStr)] string dru, [MarshalAs(UnmanagedType.LPStr)] string devid, Int32 timo);

        /// <summary>
        /// Returns a "code,text" status string. It shares the AppState values with the device-id overload,
        /// so both feed the same counters.
        /// </summary>
        public static string get_status(string vid, string pid, string sta)
        {
            string s = "";
            try
            {
                if (AppState.usbReset)
                {
                    AppState.SleepStatus = false;
                    AppState.usbReset = false;
                }
                // Once asleep, the device is not queried at all and a fixed sleep status is
                // returned. Only an AppState.usbReset request ends this state.
                if (AppState.SleepStatus)
                {
                    return "2009,Sleep";
                }
                IntPtr pp = SYDALIA_get_status(pid, vid, sta);
                // Marshal.PtrToStringAnsi returns null for a zero pointer, so the Contains call
                // below then throws, and the catch turns that into "DEVICE_ERROR".
                s = Marshal.PtrToStringAnsi(pp);
                string s2 = "";
                // Only the text before the first comma is compared, so a reply of "2009,anything"
                // enters sleep, but only when AppState.SleepMode is on. The reply that triggers
                // sleep is still stored and returned, and the fixed sleep string starts with the
                // next call.
                if (s.Contains(','))
                {
                    s2 = s.Split(',')[0];
                    if (s2.Equals("2009") && AppState.SleepMode == true)
                    {
                        AppState.SleepStatus = true;
                    }
                }
                if (s.Equals("DEVICE_ERROR"))
                {
                    // Consecutive DEVICE_ERROR replies are counted in AppState.initeTime. The first two
                    // leave the previous AppState.status in place, and the third reports a connection
                    // failure. So a brief glitch does not flip the displayed state.
                    if (AppState.initeTime >= 2)
                    {
                        AppState.status = "4444,Connecion_Failed";
                    }
                    else
                    {
                        AppState.initeTime++;
                    }
                }
                else
                {
                    AppState.initeTime = 0;
                    AppState.status = s;
                }
                // Because AppState.status is returned rather than s, the first two DEVICE_ERROR
                // replies in a row return the previous good status. After the third, initeTime
                // stays at 2, so every further error keeps returning the failure status until a
                // good reply resets the count.
                return AppState.status;
            }
            catch (Exception ex)
            {
                // An exception returns DEVICE_ERROR directly, without touching AppState.status or the
                // error count.
                return "DEVICE_ERROR";
            }
        }

        /// <summary>
        /// Returns the drum value cached in AppState.drum and refreshes it when the native reply
        /// can be parsed.
        /// </summary>
        public static string get_drum(string vid, string pid, string dru)
        {
            string s = "";
            string ss = "0";
            try
            {
                // Unlike get_status, this does not check AppState.usbReset, so after a reset
                // request it keeps returning the cached drum until a get_status call clears
                // SleepStatus.
                if (AppState.SleepStatus)
                {
                    return AppState.drum;
                }
                IntPtr pp = SYDALIA_get_drum(pid, vid, dru);
                s = Marshal.PtrToStringAnsi(pp);
                // The value is the text between the last '=' and the last ';'. For "a=1;b=75;",
                // the last ';' is at 8 and the last '=' is at 5, so Substring(6, 2) gives "75".
                if (s.Contains('=') && s.Contains(';'))
                {
                    int index = s.LastIndexOf(';');
                    int index2 = s.LastIndexOf('=');
                    // If the last '=' comes after the last ';', as in "x;y=3", nothing is parsed
                    // and the previous AppState.drum is kept.
                    if (index2 < index)
                    {
                        ss = s.Substring(index2 + 1, index - index2 - 1);
                        AppState.drum = ss;
                    }
                }
                else if (AppState.initeTime >= 2)
                {
                    AppState.drum = "0";
                }
                return AppState.drum;
            }
            catch (Exception ex)
            {
                // An exception returns "0" but leaves AppState.drum unchanged, so the next normal call
                // can return the cached value again.
                return "0";
            }
        }
        /// <summary>
        /// Works like the three-argument get_status: it resets sleep on request, returns the fixed
        /// sleep string while asleep, and counts consecutive errors in the same AppState fields.
        /// The only difference is that it picks a native call that takes the device id did.
        /// </summary>
        public static string get_status(string vid, string pid, string sta, string did)
        {
            string s = "";
            try
            {
                if (AppState.usbReset)
                {
                    AppState.SleepStatus = false;
                    AppState.usbReset = false;
                }
                if (AppState.SleepStatus)
                {
                    return "2009,Sleep";
                }
                // If the chosen native call returns a zero pointer, the conversion gives null, and
                // the exception path below returns "DEVICE_ERROR" without changing the counters.
                IntPtr pp = IntPtr.Zero;
                // When AppState.deviceLX is set, the timeout variant is used with -1 as its timeout
                // argument. Otherwise the plain device-id variant is used.
                if (AppState.deviceLX)
                {
                    pp = SYDALIA_get_status_timeout(pid, vid, sta, did, -1);
                }
                else
                {
                    pp = SYDALIA_get_status2(pid, vid, sta, did);
                }
                s = Marshal.PtrToStringAnsi(pp);
                string s2 = "";
                if (s.Contains(','))
                {
                    s2 = s.Split(',')[0];
                    if (s2.Equals("2009") && AppState.SleepMode == true)
                    {
                        AppState.SleepStatus = true;
                    }
                }
                if (s.Equals("DEVICE_ERROR"))
                {
                    if (AppState.initeTime >= 2)
                    {
                        AppState.status = "4444,Connecion_Failed";
                    }
                    else
                    {
                        AppState.initeTime++;
                    }
                }
                else
                {
                    AppState.initeTime = 0;
                    AppState.status = s;
                }
                return AppState.status;
            }
            catch (Exception ex)
            {
                return "DEVICE_ERROR";
            }
        }

        /// <summary>
        /// Overload for a specific device id. It shares AppState.drum and the sleep cache with the
        /// two-argument version.
        /// </summary>
        public static string get_drum(string vid, string pid, string dru, string did)
        {
            string s = "";
            string ss = "0";
            try
            {
                if (AppState.SleepStatus)
                {
                    return AppState.drum;
                }
                IntPtr pp = IntPtr.Zero;
                // The same AppState.deviceLX switch as in the status overload chooses between the
                // timeout call, given -1, and the plain device-id call.
                if (AppState.deviceLX)
                {
                    pp = SYDALIA_get_drum_timeout(pid, vid, dru, did, -1);
                }
                else
                {
                    pp = SYDALIA_get_drum2(pid, vid, dru, did);
                }
                s = Marshal.PtrToStringAnsi(pp);
                if (s.Contains('=') && s.Contains(';'))
                {
                    int index = s.LastIndexOf(';');
                    int index2 = s.LastIndexOf('=');
                    if (index2 < index)
                    {
                        ss = s.Substring(index2 + 1, index - index2 - 1);
                        AppState.drum = ss;
                    }
                }
                else if (AppState.initeTime >= 2)
                {
                    AppState.drum = "0";
                }
                return AppState.drum;
            }
            catch (Exception ex)
            {
                return "0";
            }
        }
        /// <summary>
        /// Looks up the "name" key in a section named from the ids joined by an underscore. For
        /// example, vid "1234" and pid "5678" read section "1234_5678".
        /// </summary>
        public static string get_name_from_pidvid(string vid, string pid)
        {
            return func.IniReadConfValue(vid + "_" + pid, "name");
        }
        /// <summary>
        /// These lookups use the device name as the section and read one key each: "vid", "pid",
        /// "status_usb", "drum_usb" or "drumRE". The results are returned as given, with no check
        /// here for an empty or missing value.
        /// </summary>
        public static string get_vid_from_name(string name)
        {
            return func.IniReadConfValue(name, "vid");
        }
        public static string get_pid_from_name(string name)
        {
            return func.IniReadConfValue(name, "pid");
        }
        public static string get_status_str_from_name(string name)
        {
            return func.IniReadConfValue(name, "status_usb");
        }
        public static string get_drum_str_from_name(string name)
        {
            return func.IniReadConfValue(name, "drum_usb");
        }
        public static string get_drum_str_re_from_name(string name)
        {
            return func.IniReadConfValue(name, "drumRE");
        }
        /// <summary>
        /// Passes the arguments to the native initialiser in pid, vid order and returns its bool
        /// result as is. Nothing in this class calls it before polling.
        /// </summary>
        public static bool initeUSB(string vid, string pid)
        {
            return SYDALIA_initeUSB(pid, vid);
        }
        /// <summary>
        /// Device-id form of the initialiser. did goes through as the third native argument, after
        /// the swapped pid and vid.
        /// </summary>
        public static bool initeUSB(string vid, string pid, string did)
        {
            return SYDALIA_initeUSB2(pid, vid, did);
        }
    }
}
