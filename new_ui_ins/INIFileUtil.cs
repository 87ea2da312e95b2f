/*
 * Static start-up helpers: they read the saved language and map the system UI language to a
 * LANGUAGE value. They also check that the config file and the three resource files sit beside the
 * exe, pass error text to AppState.show_msg, and write INI values through the Win32
 * WritePrivateProfileString call.
 */
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using gardeto;

namespace new_ui_ins
{
    class INIFileUtil
    {
        [DllImport("kernel32")]
        static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// The saved language from dev.ini, 0 when none is saved or it is not a number.
        /// </summary>
        public static int getConfigFileLang()
        {
            int lang = 0;
            int.TryParse(printers.get_Language(), out lang);
            return lang;
        }
        public static int get_os_lang()
        {
            // Only the language part of the culture counts: zh-CN and zh-TW both give Chinese,
            // id-ID gives Indonesian, and anything else, such as en-GB, gives English.
            switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
            {
                case "zh": return (int)LANGUAGE.USA_SIMPLE_CHINESE;
                case "id": return (int)LANGUAGE.USA_INDONESIA;
                default: return (int)LANGUAGE.USA_ENGLISH;
            }
        }
        /// <summary>
        /// True when every file the program reads beside its exe is there.
        /// </summary>
        public static bool check_folder_ok()
        {
            // Stops at the first missing file, so false says that some file is absent but not
            // which one.
            foreach (string name in new string[] { func.confpath, "RES_CN.DAT", "RES_ENG.DAT", "RES_ID.DAT" })
            {
                if (!File.Exists(System.Windows.Forms.Application.StartupPath + "\\" + name))
                {
                    return false;
                }
            }
            return true;
        }
        public static void show_ex_msg(string msg)
        {
            AppState.show_msg(msg);
        }
        public static void IniWriteConfValue(string section, string key, string value, string path)
        {
            WritePrivateProfileString(section, key, value, path);
        }
    }
}
