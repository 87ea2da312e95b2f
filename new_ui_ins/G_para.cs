/*
 * Holds the tool's process-wide state as static fields: the language in force, the start-up mode
 * and its accepted values, helper process names, install and spooler driver folders, Start-menu
 * shortcut names in English and Chinese, and the value names and data of the uninstall registry
 * entry. The paths are built once, when the type is initialized, from the system's Program Files
 * and System folders. The Start-menu properties instead choose their language on every read, so a
 * later change of CurrentLang changes the names they return.
 */
using System;

namespace new_ui_ins
{
    /// <summary>
    /// Values of the saved language setting: printers.set_Language stores the status-text index
    /// plus one. 0 means no choice is saved.
    /// </summary>
    enum LANGUAGE
    {
        USA_SIMPLE_CHINESE = 1,
        USA_ENGLISH = 2,
        USA_INDONESIA = 3
    }

    /// <summary>
    /// Indexes G_para.exe_types, the command-line argument that Program.Main takes.
    /// </summary>
    enum EXE_TYPE_INDEX
    {
        DP_MP_3025_DNW_INSTALL = 0,
        DP_MP_3025_DNW_MODIFY = 1
    }

    /// <summary>
    /// Global settings of the Driver Manager. Folder values end with a backslash so file names
    /// can be appended directly.
    /// </summary>
    class G_para
    {
        /// <summary>
        /// Starts as English; only 1 counts as Chinese, so 0 or any value other than 1 and 3 gives
        /// English texts, and anything but 1 gives English Start-menu names.
        /// </summary>
        public static int CurrentLang = (int)LANGUAGE.USA_ENGLISH;
        /// <summary>
        /// Compared with exe_types by case-sensitive Equals, so an empty or differently cased value
        /// matches no entry.
        /// </summary>
        public static string exe_type = "";
        /// <summary>
        /// The order must match EXE_TYPE_INDEX: index 0 is the install entry and index 1 the modify
        /// entry.
        /// </summary>
        public static string[] exe_types = { "DP-MP-3025-DNW_INSTALL", "DP-MP-3025-DNW_MODIFY" };

        public static string scanner_exe_process_name = "DP-MP-3025-DNW_Scanner";
        public static string status_exe_process_name = "DP-MP-3025-DNW_Monitor";
        public static string wlanset_exe_process_name = "DP-MP-3025-DNW_WlanSet";

        /// <summary>
        /// The folders below copy this value when the type is initialized, so changing files_folder
        /// afterwards does not move them.
        /// </summary>
        public static string files_folder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "\\CalroDor\\DP-MP-3025-DNW\\";
        public static string scan_destfolder = files_folder + "Scanner\\";
        public static string monitor_destfolder = files_folder + "Monitor\\";
        public static string wlanSet_destfolder = files_folder + "WlanSet\\";
        public static string ico_destfolderpath = files_folder + "DP-MP-3025-DNW.ico";
        /// <summary>
        /// The 64-bit spooler driver folder comes first and the 32-bit one second.
        /// </summary>
        public static string[] path_uni = {
            Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\spool\\drivers\\x64\\3\\",
            Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\spool\\drivers\\W32X86\\3\\" };
        public static string scan_twain_ini = DP_MP_3025DNW.scan_twain_folder + "DP-MP-3025-DNW.ini";
        public static string SMDDAT = "SMD.DAT";

        /// <summary>
        /// These names start with a backslash so they can be appended to a folder path that does
        /// not end in one.
        /// </summary>
        public static string startmanu_folder_name = "\\DP-MP-3025-DNW";
        public static string startmanu_uninstall_en = "\\Uninstall DP-MP-3025-DNW.lnk";
        public static string startmanu_uninstall_zh = "\\卸载 DP-MP-3025-DNW.lnk";
        public static string startmanu_scanner_name_en = "\\DP-MP-3025-DNW Scanner.lnk";
        public static string startmanu_scanner_name_zh = "\\DP-MP-3025-DNW 扫描.lnk";
        public static string startmanu_monitor_status_en = "\\DP-MP-3025-DNW Status Monitor.lnk";
        public static string startmanu_monitor_status_zh = "\\DP-MP-3025-DNW 状态监视器.lnk";
        public static string startmanu_wlanset_name_en = "\\DP-MP-3025-DNW WLAN Setting.lnk";
        public static string startmanu_wlanset_name_zh = "\\DP-MP-3025-DNW 无线设置.lnk";
        // The plain names follow the language in force when they are read.
        public static string startmanu_uninstall { get { return zh() ? startmanu_uninstall_zh : startmanu_uninstall_en; } }
        public static string startmanu_scanner_name { get { return zh() ? startmanu_scanner_name_zh : startmanu_scanner_name_en; } }
        public static string startmanu_monitor_status { get { return zh() ? startmanu_monitor_status_zh : startmanu_monitor_status_en; } }
        public static string startmanu_wlanset_name { get { return zh() ? startmanu_wlanset_name_zh : startmanu_wlanset_name_en; } }
        static bool zh()
        {
            return CurrentLang == (int)LANGUAGE.USA_SIMPLE_CHINESE;
        }

        /// <summary>
        /// Ends with a backslash so a product key name can be appended; regeditExec opens such
        /// paths under HKEY_LOCAL_MACHINE.
        /// </summary>
        public static string reg_uninstall = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\";
        public static string reg_UninstallString = "UninstallString";
        public static string reg_DisplayName = "DisplayName";
        public static string reg_NoRepair = "NoRepair";
        public static string reg_NoModify = "NoModify";
        public static string reg_Publisher = "Publisher";
        public static string reg_DisplayVersion = "DisplayVersion";
        public static string reg_EstimatedSize = "EstimatedSize";
        public static string ins_name = "DP-MP-3025-DNW Driver Manager";
        public static string tool_version = "1.0.0";
        /// <summary>
        /// A number kept as text, which is the form createRegKV converts when the kind is DWord.
        /// </summary>
        public static string tool_estimatedSize = "20480";

        /// <summary>
        /// Models that share the Start-menu folder.
        /// </summary>
        public static string[] PrintersMap = { DP_MP_3025DNW.usb_name, MP3050DN.usb_name, MP3056DN.usb_name, OEM3000DN.usb_name, MP3050DN_M.usb_name, MP3050DNW_M.usb_name };
    }
}
