/*
 * A fixed-size window that either installs or uninstalls, chosen once when it is built by
 * comparing G_para.exe_type with the install entry of G_para.exe_types. Install mode shows a
 * desktop-shortcut check box, runs cd_files.reg_install and then creates the shortcuts. Uninstall
 * mode lists the model's installed printers, all checked, and removes the checked ones in a fixed
 * order: icons, device instances, drivers, printer and scanner INF packages, driver files and
 * shortcuts, then reloads the list. Every text goes through lang_text, so G_para.CurrentLang must
 * be set before the form is made.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using gardeto;

namespace new_ui_ins
{
    /// <summary>
    /// The one-button window: installs when started with the install argument, otherwise
    /// uninstalls the checked printers.
    /// </summary>
    class Form_1button_ins : Form
    {
        CheckBox chk_desktop = new CheckBox();
        CheckedListBox lst_printers = new CheckedListBox();
        Button btn_go = new Button();
        Label lbl_msg = new Label();
        List<cd_files.PrinterInfo> installed = new List<cd_files.PrinterInfo>();
        /// <summary>
        /// Evaluated with the other field initializers, before the constructor body runs; any
        /// exe_type but the install entry, including an empty one, means uninstall.
        /// </summary>
        bool install_mode = G_para.exe_type.Equals(G_para.exe_types[(int)EXE_TYPE_INDEX.DP_MP_3025_DNW_INSTALL]);

        public Form_1button_ins()
        {
            Text = G_para.ins_name;
            ClientSize = new Size(460, 300);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            lbl_msg.SetBounds(12, 225, 436, 30);
            btn_go.SetBounds(340, 262, 108, 28);
            if (install_mode)
            {
                chk_desktop.SetBounds(12, 20, 436, 24);
                chk_desktop.Text = lang_text("创建桌面快捷方式", "Create a desktop shortcut", "Buat pintasan desktop");
                chk_desktop.Checked = true;
                Controls.Add(chk_desktop);
                btn_go.Text = lang_text("安装", "Install", "Instal");
                btn_go.Click += btn_install_Click;
            }
            else
            {
                lst_printers.SetBounds(12, 12, 436, 205);
                lst_printers.CheckOnClick = true;
                Controls.Add(lst_printers);
                btn_go.Text = lang_text("卸载", "Uninstall", "Copot");
                btn_go.Click += btn_uninstall_Click;
                load_printers();
            }
            Controls.Add(lbl_msg);
            Controls.Add(btn_go);
        }
        /// <summary>
        /// Any value other than Chinese or Indonesian, including 0, gives English.
        /// </summary>
        static string lang_text(string zh, string en, string id)
        {
            if ((int)LANGUAGE.USA_SIMPLE_CHINESE == G_para.CurrentLang) return zh;
            if ((int)LANGUAGE.USA_INDONESIA == G_para.CurrentLang) return id;
            return en;
        }
        void load_printers()
        {
            // installed keeps the order of the list items, so a checked index maps straight back
            // to its PrinterInfo.
            installed = cd_files.getInstalledPrinters(DP_MP_3025DNW.usb_name);
            lst_printers.Items.Clear();
            foreach (var p in installed)
            {
                lst_printers.Items.Add(p.DeviceID + " (" + p.PortName + ")", true);
            }
        }
        void btn_install_Click(object sender, EventArgs e)
        {
            cd_files.reg_install();
            if (cd_files.create_shortcut_autostart(DP_MP_3025DNW.usb_name, chk_desktop.Checked))
            {
                lbl_msg.Text = lang_text("安装成功。", "Installation succeeded.", "Instalasi berhasil.");
            }
            else
            {
                lbl_msg.Text = lang_text("安装失败。", "Installation failed.", "Instalasi gagal.");
            }
        }
        void btn_uninstall_Click(object sender, EventArgs e)
        {
            // The Clear* calls read DriverName, which getInstalledPrinters leaves empty. A merged
            // USB entry "<model> (USB)" has its model's name.
            foreach (var p in installed)
            {
                // Example: "Model (USB)" has 11 characters; cutting the 6 of " (USB)" leaves
                // "Model".
                p.DriverName = p.DeviceID.EndsWith(" (USB)") ? p.DeviceID.Substring(0, p.DeviceID.Length - 6) : printers.get_drivername_from_deviceid(p.DeviceID);
            }
            List<cd_files.PrinterInfo> checkedPrinters = lst_printers.CheckedIndices.Cast<int>().Select(i => installed[i]).ToList();
            // If any checked printer still has jobs, every later step is skipped and the list is
            // not reloaded.
            List<string> inUse = cd_files.DeletePrintersIcon(checkedPrinters);
            if (inUse.Count > 0)
            {
                lbl_msg.Text = lang_text("打印机正在打印：", "Printers still have print jobs: ", "Printer masih mencetak: ") + string.Join(", ", inUse);
                return;
            }
            cd_files.ClearPrinterInstance(checkedPrinters);
            cd_files.ClearPrintersDriver(checkedPrinters, installed);
            cd_files.ClearPrinterINF(checkedPrinters, installed);
            cd_files.ClearScannerINF(checkedPrinters, installed, DP_MP_3025DNW.usb_name);
            // Driver files are deleted once for each model and kind of printer removed (0 USB,
            // 1 network, 2 WLAN, read from the port as printers.get_printers_installed reads it)
            // that no printer left installed still has.
            Func<cd_files.PrinterInfo, Tuple<byte, string>> files_of = p => Tuple.Create((byte)(p.PortName.Contains("USB") ? 0 : p.PortName.StartsWith("TE") || printers.check_if_ip(p.PortName) ? 1 : 2), p.DriverName.Replace("_NET", ""));
            // Tuples compare by value, so Contains and Distinct match pairs with equal kind and
            // name.
            List<Tuple<byte, string>> kept = installed.Except(checkedPrinters).Select(files_of).ToList();
            foreach (var files in checkedPrinters.Select(files_of).Distinct().Where(f => !kept.Contains(f)))
            {
                cd_files.del_driver_files(files.Item1, files.Item2);
            }
            cd_files.del_shortcut_autostart(DP_MP_3025DNW.usb_name);
            // Reloaded so the list indexes match installed again.
            load_printers();
            lbl_msg.Text = lang_text("卸载完成。", "Uninstallation completed.", "Pencopotan selesai.");
        }
    }
}
