/*
 * Starts the installer window. It picks a display language from the config file, or from the OS
 * when the config gives 0, and keeps it in shared G_para state. It stops with a localized message
 * box if another process of the same name is running or the driver folder check fails. Otherwise
 * it registers this executable with the firewall, stores an optional command-line type in
 * G_para.exe_type and opens Form_1button_ins.
 */
using System;
using System.Windows.Forms;

namespace new_ui_ins
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            int lang = INIFileUtil.getConfigFileLang();

            // A config language of 0 falls back to the OS language, so lang is settled before any
            // message below is localized.
            if (lang == 0)
            {
                lang = INIFileUtil.get_os_lang();
            }
            G_para.CurrentLang = lang;

            // The current process is counted too, so two running copies give a length of 2 and
            // this copy quits.
            if (System.Diagnostics.Process.GetProcessesByName(System.Diagnostics.Process.GetCurrentProcess().ProcessName).Length > 1)
            {
                string str_port_same = "DP-MP-3025-DNW Driver Manager is Opening!";
                if ((int)LANGUAGE.USA_SIMPLE_CHINESE == lang)
                {
                    str_port_same = "DP-MP-3025-DNW 驱动管理软件已打开！";
                    MessageBox.Show(str_port_same, "警告");
                }
                else if ((int)LANGUAGE.USA_ENGLISH == lang)
                {
                    MessageBox.Show(str_port_same, "WARNING");
                }
                else if ((int)LANGUAGE.USA_INDONESIA == lang)
                {
                    str_port_same = "DP-MP-3025-DNW Membuka Manajer Driver!";
                    MessageBox.Show(str_port_same, "Peringatan");
                }
                else
                {
                    // Any language other than the three handled uses the English text.
                    MessageBox.Show(str_port_same, "WARNING");
                }
                return;
            }

            if (!INIFileUtil.check_folder_ok())
            {
                string str_folder_error = "Some of DP-MP-3025-DNW Driver Files are missing!";
                if ((int)LANGUAGE.USA_SIMPLE_CHINESE == lang)
                {
                    str_folder_error = "DP-MP-3025-DNW的驱动文件缺失！";
                    MessageBox.Show(str_folder_error, "警告");
                }
                else if ((int)LANGUAGE.USA_ENGLISH == lang)
                {
                    MessageBox.Show(str_folder_error, "WARNING");
                }
                else if ((int)LANGUAGE.USA_INDONESIA == lang)
                {
                    str_folder_error = "DP-MP-3025-DNW File driver hilang!";
                    MessageBox.Show(str_folder_error, "Peringatan");
                }
                else
                {
                    MessageBox.Show(str_folder_error, "WARNING");
                }
                return;
            }

            //表示添加防火墙白名单
            string proPath = System.Windows.Forms.Application.StartupPath + "\\" + System.IO.Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            // The path joins the startup folder with the running assembly's file name.
            LANprinter.addFirewallExe(proPath);

            // These calls must come before the first window is created, so they precede
            // Application.Run.
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            //判断命令行参数个数
            if (args.Length == 1)
            {
                G_para.exe_type = args[0];   //存储exe_type
                // The MODIFY type exits here without opening any form.
                if (G_para.exe_type.Equals(G_para.exe_types[(int)EXE_TYPE_INDEX.DP_MP_3025_DNW_MODIFY]))
                {
                    return;
                }
                System.Windows.Forms.Application.Run(new Form_1button_ins());
                return;
            }
            else if (args.Length == 0)
            {
                // With no arguments exe_type is empty. With two or more arguments neither branch
                // runs and no form opens.
                G_para.exe_type = "";   //存储exe_type

                System.Windows.Forms.Application.Run(new Form_1button_ins());
            }

        }
    }
}
