/*
 * Installs and removes the Windows-side parts of a printer software package. The shortcut methods
 * use Windows Script Host to create Start-menu shortcuts, and optionally a desktop shortcut, for
 * an uninstall manager and for scanner, monitor and WLAN helper programs. They then add firewall
 * rules and launch the helpers. Shortcuts are saved read-only, so every removal path clears that
 * flag before deleting. Removal runs the other way: shutdown_exes stops the helpers, and
 * del_shortcut_autostart removes shortcuts, TWAIN data-source files and the uninstall registry
 * entry according to which print queues remain in WMI. getInstalledPrinters lists queues per
 * driver, and the Clear and Delete methods use such lists to remove queues, drivers, INF packages
 * and USB device instances.
 */
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using IWshRuntimeLibrary;
using File = System.IO.File;
namespace new_ui_ins
{
    /// <summary>
    /// Every member is static and the class keeps no fields, so each call reads its paths, shortcut
    /// names, process names and registry keys from G_para and the other settings classes at the
    /// moment it runs.
    /// </summary>
    class cd_files
    {
        /// <summary>
        /// Sends text to the Windows debug output. CharSet.Auto makes the runtime bind to the
        /// Unicode entry point on current Windows, and OutputDebugStr is the only caller in this
        /// class.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern void OutputDebugString(string lpOutputString);
        /// <summary>
        /// Declared with default marshalling, so the strings are passed as ANSI. start_exe is the
        /// only caller in this class.
        /// </summary>
        [DllImport("shell32.dll")]
        static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);
        /// <summary>
        /// One row of the printer lists built from WMI Win32_Printer. getInstalledPrinters fills
        /// only DeviceID and PortName, while ClearPrinterInstance, ClearPrintersDriver and
        /// ClearPrinterINF read DriverName, so any list passed to them needs DriverName set by
        /// whoever builds it.
        /// </summary>
        public class PrinterInfo
        {
            /// <summary>
            /// Holds the real Win32_Printer DeviceID for network entries, or a made-up
            /// "&lt;driver&gt; (USB)" label that stands for every USB queue of one driver.
            /// ClearPrintersDriver matches entries by this string.
            /// </summary>
            public string DeviceID { get; set; }
            /// <summary>
            /// Holds the single port of a network entry. For the grouped USB entry it holds all
            /// port names joined with '/', e.g. "USB001/USB002".
            /// </summary>
            public string PortName { get; set; }
            /// <summary>
            /// Compared with the model's USB driver name in ClearPrinterInstance and collected for
            /// printui driver removal in ClearPrintersDriver.
            /// </summary>
            public string DriverName { get; set; }
        }

        /// <summary>
        /// Has no body, so a call changes nothing on the control.
        /// </summary>
        public static void SetControls(float nx, float ny, Control cons)
        {
        }

        /// <summary>
        /// Also has no body; calls have no effect.
        /// </summary>
        public static void SetTag(Control cons)
        {
        }
        /// <summary>
        /// 验证IP地址
        /// </summary>
        public static bool check_ip_ok(string ip)
        {
            // Accepts only four dot-separated runs of digits, each 0 to 255. Any exception turns
            // into false through the catch, including null input (Contains throws) or a part too
            // large for Int16.
            try
            {
                // Requires at least one digit and nothing else, so empty parts as in "1..2.3" and
                // signs are rejected. Leading zeros such as "010" still pass.
                Regex r = new Regex(@"^[0-9]\d*$");
                if (!ip.Contains(".")) return false;
                string[] ip_parts = ip.Split('.');
                // Example: "10.0.0" splits into 3 parts and is rejected here, and "1.2.3.4.5"
                // gives 5 parts and is rejected as well.
                if (4 != ip_parts.Length) return false;
                if (!r.IsMatch(ip_parts[0])) return false;
                if (!r.IsMatch(ip_parts[1])) return false;
                if (!r.IsMatch(ip_parts[2])) return false;
                if (!r.IsMatch(ip_parts[3])) return false;
                if (Convert.ToInt16(ip_parts[0]) > 255 || Convert.ToInt16(ip_parts[0]) < 0) return false;
                if (Convert.ToInt16(ip_parts[1]) > 255 || Convert.ToInt16(ip_parts[1]) < 0) return false;
                if (Convert.ToInt16(ip_parts[2]) > 255 || Convert.ToInt16(ip_parts[2]) < 0) return false;
                if (Convert.ToInt16(ip_parts[3]) > 255 || Convert.ToInt16(ip_parts[3]) < 0) return false;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// 终止进程
        /// </summary>
        public static bool shutdown_exes()
        {
            // Scans every running process once and kills those whose name exactly matches,
            // case-sensitively, one of three configured helper process names. It waits for each to
            // exit so their files are released before callers delete or replace them.
            try
            {
                foreach (Process thisproc in Process.GetProcesses())//迭代计算机上的所有进程
                {
                    if (thisproc.ProcessName.Equals(G_para.scanner_exe_process_name))//找到的那个进程是目标进程
                    {
                        thisproc.Kill();//终止进行
                        // WaitForExit has no timeout, so a helper that does not terminate blocks
                        // the caller here.
                        thisproc.WaitForExit();
                    }
                    else if (thisproc.ProcessName.Equals(G_para.status_exe_process_name))//找到的那个进程是目标进程
                    {
                        thisproc.Kill();//终止进行
                        thisproc.WaitForExit();
                    }
                    else if (thisproc.ProcessName.Equals(G_para.wlanset_exe_process_name))//找到的那个进程是目标进程
                    {
                        thisproc.Kill();//终止进行
                        thisproc.WaitForExit();
                    }
                }
                // Returns true even when no matching process was running. An exception from Kill,
                // such as access denied or a process that exited in between, ends the scan early
                // and gives false after the message is shown.
                return true;
            }
            catch (Exception ex)
            {
                INIFileUtil.show_ex_msg("cd_files.shutdown_exes ex:\n" + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// 生成开始菜单快捷方式并启动程序
        /// </summary>
        public static bool create_shortcut_autostart(string selectPrinter_usb_name)
        {
            // Each helper program goes through the same three steps. First the English- and
            // Chinese-named variants left by earlier installs are removed. Then the shortcut under
            // the current name is created only if it does not already exist, and finally it is
            // marked read-only. Deletions clear the read-only flag first because File.Delete fails
            // on read-only files.
            try
            {
                // startmanu_folder_name is appended to the Common Programs path with no separator,
                // so it must carry its own leading separator. The same holds for every shortcut
                // name appended below.
                if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name))//startmanu_folder_name
                {
                    Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name);
                }

                // The old uninstall shortcut names are removed before the current one is checked,
                // so a language switch between installs does not leave two uninstall entries.
                string destPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_uninstall_en;
                if (System.IO.File.Exists(destPath))
                {
                    System.IO.File.SetAttributes(destPath, System.IO.FileAttributes.Normal);
                    System.IO.File.Delete(destPath);
                }
                destPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_uninstall_zh;
                if (System.IO.File.Exists(destPath))
                {
                    System.IO.File.SetAttributes(destPath, System.IO.FileAttributes.Normal);
                    System.IO.File.Delete(destPath);
                }
                //创建启动菜单：卸载
                if (!System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_uninstall))//uninstall
                {
                    // A new WSH shell object is made for each shortcut. CreateShortcut only builds
                    // the shortcut in memory; nothing is written to disk until Save.
                    IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
                    IWshRuntimeLibrary.IWshShortcut shortcut =
                        (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_uninstall);
                    // The uninstall entry launches the driver manager executable in files_folder,
                    // not this installer.
                    shortcut.TargetPath = G_para.files_folder + "DP-MP-3025-DNW Driver Manager.exe";
                    shortcut.IconLocation = G_para.ico_destfolderpath;
                    // WindowStyle 1 is the WSH value for a normal window.
                    shortcut.WindowStyle = 1;
                    shortcut.Save();
                    if (System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_uninstall))
                    {
                        // Read-only is set only after Save succeeded. A shortcut that already
                        // exists under the current name is left as it is rather than refreshed, so
                        // a changed target or icon is not applied to it.
                        System.IO.File.SetAttributes(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_uninstall, System.IO.FileAttributes.ReadOnly);
                    }
                }

                //scanner
                destPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_scanner_name_en;
                // Same cleanup for the scanner shortcut: both language variants go before the
                // current name is checked.
                if (System.IO.File.Exists(destPath))
                {
                    System.IO.File.SetAttributes(destPath, System.IO.FileAttributes.Normal);
                    System.IO.File.Delete(destPath);
                }
                destPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_scanner_name_zh;
                if (System.IO.File.Exists(destPath))
                {
                    System.IO.File.SetAttributes(destPath, System.IO.FileAttributes.Normal);
                    System.IO.File.Delete(destPath);
                }
                if (!System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_scanner_name))//scanner
                {
                    IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
                    IWshRuntimeLibrary.IWshShortcut shortcut =
                        (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_scanner_name);
                    shortcut.TargetPath = G_para.scan_destfolder + "DP-MP-3025-DNW_Scanner.exe";
                    shortcut.WindowStyle = 1;
                    shortcut.IconLocation = G_para.ico_destfolderpath;
                    shortcut.Save();
                    if (System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_scanner_name))
                    {
                        System.IO.File.SetAttributes(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_scanner_name, System.IO.FileAttributes.ReadOnly);
                    }
                }
                //monitor
                destPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_monitor_status_en;
                if (System.IO.File.Exists(destPath))
                {
                    System.IO.File.SetAttributes(destPath, System.IO.FileAttributes.Normal);
                    System.IO.File.Delete(destPath);
                }
                destPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_monitor_status_zh;
                if (System.IO.File.Exists(destPath))
                {
                    System.IO.File.SetAttributes(destPath, System.IO.FileAttributes.Normal);
                    System.IO.File.Delete(destPath);
                }
                // The monitor shortcut follows the same create-if-missing rule, so an existing one
                // keeps its old target.
                if (!System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_monitor_status))//monitor
                {
                    IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
                    IWshRuntimeLibrary.IWshShortcut shortcut =
                        (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_monitor_status);
                    shortcut.TargetPath = G_para.monitor_destfolder + "DP-MP-3025-DNW_Monitor.exe";
                    shortcut.WindowStyle = 1;
                    shortcut.IconLocation = G_para.ico_destfolderpath;
                    shortcut.Save();
                    if (System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_monitor_status))
                    {
                        System.IO.File.SetAttributes(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_monitor_status, System.IO.FileAttributes.ReadOnly);
                    }
                }
                // Only the model whose USB driver name equals selectPrinter_usb_name gets the WLAN
                // settings shortcut. For other models this block is skipped, and any WLAN shortcut
                // already present stays.
                if (selectPrinter_usb_name == DP_MP_3025DNW.usb_name)
                {
                    //wlanSet
                    destPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_wlanset_name_en;
                    if (System.IO.File.Exists(destPath))
                    {
                        System.IO.File.SetAttributes(destPath, System.IO.FileAttributes.Normal);
                        System.IO.File.Delete(destPath);
                    }
                    destPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_wlanset_name_zh;
                    if (System.IO.File.Exists(destPath))
                    {
                        System.IO.File.SetAttributes(destPath, System.IO.FileAttributes.Normal);
                        System.IO.File.Delete(destPath);
                    }
                    if (!System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_wlanset_name))//wlanset
                    {
                        IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
                        IWshRuntimeLibrary.IWshShortcut shortcut =
                            (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_wlanset_name);
                        shortcut.TargetPath = G_para.wlanSet_destfolder + "DP-MP-3025-DNW_WlanSet.exe";
                        shortcut.IconLocation = G_para.ico_destfolderpath;
                        shortcut.WindowStyle = 1;
                        shortcut.Save();
                        if (System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_wlanset_name))
                        {
                            System.IO.File.SetAttributes(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_wlanset_name, System.IO.FileAttributes.ReadOnly);
                        }
                    }
                }
                // Firewall entries are added only for the scanner and the monitor. start_exe then
                // launches whichever of those two is not already running.
                LANprinter.addFirewallExe(G_para.scan_destfolder + "DP-MP-3025-DNW_Scanner.exe");
                LANprinter.addFirewallExe(G_para.monitor_destfolder + "DP-MP-3025-DNW_Monitor.exe");
                start_exe();
                // A true result means every step before this line finished without throwing;
                // start_exe reports its own errors and does not affect the result.
                return true;
            }
            catch (Exception ee)
            {
                // Any file, COM or firewall error skips the remaining steps. Shortcuts created
                // before the failure stay, and the helpers are not started.
                INIFileUtil.show_ex_msg("cd_files.create_shortcut_autostart ex:\n" + ee.Message);
                return false;
            }
        }
        /// <summary>
        /// 通过快捷方式目标路径删除快捷方式
        /// 并按需重新创建快捷方式
        /// </summary>
        public static void FindShortCutAndDeleteAndReCreate(string dirlnk, string targetexe, string lnkname, string iconstr, bool ifcreate)
        {
            // Finds shortcuts by their target, not by their file name. Every .lnk in dirlnk that
            // points at targetexe is removed, whatever name or language it was saved under, and
            // then one shortcut named lnkname is written if ifcreate is set.
            try
            {
                List<string> shortcutfile = new List<string>();

                // Only the top level of dirlnk is searched. A missing directory throws, the catch
                // shows the error, and no shortcut is created.
                string[] names = Directory.GetFiles(dirlnk, "*.lnk");
                foreach (string name in names)
                {
                    WshShell shell = new WshShell();
                    IWshShortcut link = (IWshShortcut)shell.CreateShortcut(name);
                    // OrdinalIgnoreCase follows Windows' case-insensitive paths, but apart from
                    // letter case the two paths must be spelled identically to match.
                    if (link.TargetPath.Equals(targetexe, StringComparison.OrdinalIgnoreCase))
                    {
                        shortcutfile.Add(name);
                    }
                }
                // The condition is true for any list built above, so the loop simply runs over all
                // collected files, zero or more.
                if (shortcutfile != null || shortcutfile.Count > 0)
                {
                    for (int i = 0; i < shortcutfile.Count; i++)
                    {
                        if (System.IO.File.Exists(shortcutfile[i]))
                        {
                            // Shortcuts written by this class are read-only, so the flag is
                            // cleared first; otherwise Delete would throw
                            // UnauthorizedAccessException.
                            System.IO.File.SetAttributes(shortcutfile[i], System.IO.FileAttributes.Normal);
                            System.IO.File.Delete(shortcutfile[i]);
                        }
                    }
                }
                // When ifcreate is false, lnkname and iconstr are never read.
                // del_shortcut_autostart relies on this by passing empty strings.
                if (ifcreate)
                {
                    WshShell shell = new IWshRuntimeLibrary.WshShell();
                    IWshRuntimeLibrary.IWshShortcut shortcut =
                        (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(lnkname);
                    shortcut.TargetPath = targetexe;
                    shortcut.IconLocation = iconstr;
                    shortcut.WindowStyle = 1;
                    shortcut.Save();
                    if (System.IO.File.Exists(lnkname))
                    {
                        // The shortcut is marked read-only, which is why every deletion path in
                        // this class resets attributes before deleting.
                        System.IO.File.SetAttributes(lnkname, System.IO.FileAttributes.ReadOnly);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are reported but not returned, so callers cannot tell a failed recreation
                // from a successful one.
                INIFileUtil.show_ex_msg("FindShortCutAndDeleteAndReCreate ex=" + ex.Message);
            }
        }
        public static void FindShortCutAndDelete(string dirlnk, string targetexe)
        {
            // Delete-only counterpart of FindShortCutAndDeleteAndReCreate, with the same top-level
            // search, case-insensitive target match and attribute reset; its error message carries
            // a different label.
            try
            {
                List<string> delfile = new List<string>();

                string[] names = Directory.GetFiles(dirlnk, "*.lnk");
                foreach (string name in names)
                {
                    WshShell shell = new WshShell();
                    IWshShortcut link = (IWshShortcut)shell.CreateShortcut(name);
                    if (link.TargetPath.Equals(targetexe, StringComparison.OrdinalIgnoreCase))
                    {
                        delfile.Add(name);
                    }
                }
                if (delfile != null || delfile.Count > 0)
                {
                    for (int i = 0; i < delfile.Count; i++)
                    {
                        if (System.IO.File.Exists(delfile[i]))
                        {
                            System.IO.File.SetAttributes(delfile[i], System.IO.FileAttributes.Normal);
                            System.IO.File.Delete(delfile[i]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                INIFileUtil.show_ex_msg("FindShortCutByTargetPath ex=" + ex.Message);
            }
        }
        /// <summary>
        /// 生成开始菜单和桌面快捷方式并启动程序
        /// </summary>
        public static bool create_shortcut_autostartold(string selectPrinter_usb_name, bool ifcreatedesktopshortcut)
        {
            // Runs the same sequence as the single-argument create_shortcut_autostart, with one
            // extra step: when ifcreatedesktopshortcut is set, the scanner shortcut is also
            // replaced on the desktop.
            try
            {
                if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name))//startmanu_folder_name
                {
                    Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name);
                }

                string destPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_uninstall_en;
                if (System.IO.File.Exists(destPath))
                {
                    System.IO.File.SetAttributes(destPath, System.IO.FileAttributes.Normal);
                    System.IO.File.Delete(destPath);
                }
                destPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_uninstall_zh;
                if (System.IO.File.Exists(destPath))
                {
                    System.IO.File.SetAttributes(destPath, System.IO.FileAttributes.Normal);
                    System.IO.File.Delete(destPath);
                }
                //创建启动菜单：卸载
                if (!System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_uninstall))//uninstall
                {
                    IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
                    IWshRuntimeLibrary.IWshShortcut shortcut =
                        (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_uninstall);
                    shortcut.TargetPath = G_para.files_folder + "DP-MP-3025-DNW Driver Manager.exe";
                    shortcut.IconLocation = G_para.ico_destfolderpath;
                    shortcut.WindowStyle = 1;
                    shortcut.Save();
                    if (System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_uninstall))
                    {
                        System.IO.File.SetAttributes(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_uninstall, System.IO.FileAttributes.ReadOnly);
                    }
                }

                //scanner
                destPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_scanner_name_en;
                if (System.IO.File.Exists(destPath))
                {
                    System.IO.File.SetAttributes(destPath, System.IO.FileAttributes.Normal);
                    System.IO.File.Delete(destPath);
                }
                destPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_scanner_name_zh;
                if (System.IO.File.Exists(destPath))
                {
                    System.IO.File.SetAttributes(destPath, System.IO.FileAttributes.Normal);
                    System.IO.File.Delete(destPath);
                }
                if (!System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_scanner_name))//scanner
                {
                    IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
                    IWshRuntimeLibrary.IWshShortcut shortcut =
                        (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_scanner_name);
                    shortcut.TargetPath = G_para.scan_destfolder + "DP-MP-3025-DNW_Scanner.exe";
                    shortcut.WindowStyle = 1;
                    shortcut.IconLocation = G_para.ico_destfolderpath;
                    shortcut.Save();
                    if (System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_scanner_name))
                    {
                        System.IO.File.SetAttributes(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_scanner_name, System.IO.FileAttributes.ReadOnly);
                    }
                }
                // SpecialFolder.Desktop is the per-user desktop, so only the account running the
                // installer gets this shortcut, not all users.
                if (ifcreatedesktopshortcut)
                {
                    //scanner桌面快捷方式
                    destPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + G_para.startmanu_scanner_name_en;
                    if (System.IO.File.Exists(destPath))
                    {
                        System.IO.File.SetAttributes(destPath, System.IO.FileAttributes.Normal);
                        System.IO.File.Delete(destPath);
                    }
                    destPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + G_para.startmanu_scanner_name_zh;
                    if (System.IO.File.Exists(destPath))
                    {
                        System.IO.File.SetAttributes(destPath, System.IO.FileAttributes.Normal);
                        System.IO.File.Delete(destPath);
                    }
                    if (!System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + G_para.startmanu_scanner_name))//scanner
                    {
                        IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
                        IWshRuntimeLibrary.IWshShortcut shortcut =
                            (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + G_para.startmanu_scanner_name);
                        shortcut.TargetPath = G_para.scan_destfolder + "DP-MP-3025-DNW_Scanner.exe";
                        shortcut.WindowStyle = 1;
                        shortcut.IconLocation = G_para.ico_destfolderpath;
                        shortcut.Save();
                        if (System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + G_para.startmanu_scanner_name))
                        {
                            System.IO.File.SetAttributes(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + G_para.startmanu_scanner_name, System.IO.FileAttributes.ReadOnly);
                        }
                    }
                }

                //monitor
                destPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_monitor_status_en;
                if (System.IO.File.Exists(destPath))
                {
                    System.IO.File.SetAttributes(destPath, System.IO.FileAttributes.Normal);
                    System.IO.File.Delete(destPath);
                }
                destPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_monitor_status_zh;
                if (System.IO.File.Exists(destPath))
                {
                    System.IO.File.SetAttributes(destPath, System.IO.FileAttributes.Normal);
                    System.IO.File.Delete(destPath);
                }
                if (!System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_monitor_status))//monitor
                {
                    IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
                    IWshRuntimeLibrary.IWshShortcut shortcut =
                        (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_monitor_status);
                    shortcut.TargetPath = G_para.monitor_destfolder + "DP-MP-3025-DNW_Monitor.exe";
                    shortcut.WindowStyle = 1;
                    shortcut.IconLocation = G_para.ico_destfolderpath;
                    shortcut.Save();
                    if (System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_monitor_status))
                    {
                        System.IO.File.SetAttributes(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_monitor_status, System.IO.FileAttributes.ReadOnly);
                    }
                }
                // WLAN shortcut handling is gated by the model's USB driver name, the same as in
                // the single-argument variant.
                if (selectPrinter_usb_name == DP_MP_3025DNW.usb_name)
                {
                    //wlanSet
                    destPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_wlanset_name_en;
                    if (System.IO.File.Exists(destPath))
                    {
                        System.IO.File.SetAttributes(destPath, System.IO.FileAttributes.Normal);
                        System.IO.File.Delete(destPath);
                    }
                    destPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_wlanset_name_zh;
                    if (System.IO.File.Exists(destPath))
                    {
                        System.IO.File.SetAttributes(destPath, System.IO.FileAttributes.Normal);
                        System.IO.File.Delete(destPath);
                    }
                    if (!System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_wlanset_name))//wlanset
                    {
                        IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShell();
                        IWshRuntimeLibrary.IWshShortcut shortcut =
                            (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_wlanset_name);
                        shortcut.TargetPath = G_para.wlanSet_destfolder + "DP-MP-3025-DNW_WlanSet.exe";
                        shortcut.IconLocation = G_para.ico_destfolderpath;
                        shortcut.WindowStyle = 1;
                        shortcut.Save();
                        if (System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_wlanset_name))
                        {
                            System.IO.File.SetAttributes(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name + G_para.startmanu_wlanset_name, System.IO.FileAttributes.ReadOnly);
                        }
                    }
                }
                LANprinter.addFirewallExe(G_para.scan_destfolder + "DP-MP-3025-DNW_Scanner.exe");
                LANprinter.addFirewallExe(G_para.monitor_destfolder + "DP-MP-3025-DNW_Monitor.exe");
                start_exe();
                return true;
            }
            catch (Exception ee)
            {
                // Uses the same label as create_shortcut_autostart, so the message does not tell
                // which variant failed.
                INIFileUtil.show_ex_msg("cd_files.create_shortcut_autostart ex:\n" + ee.Message);
                return false;
            }
        }
        /// <summary>
        /// 按目标程序重新生成开始菜单和桌面快捷方式并启动程序
        /// </summary>
        public static bool create_shortcut_autostart(string selectPrinter_usb_name, bool ifcreatedesktopshortcut)
        {
            // Uses target-based cleanup instead of the name-based cleanup of the other variants.
            // Each FindShortCutAndDeleteAndReCreate call removes any shortcut in the folder that
            // points at that executable and writes a fresh read-only one, so an existing shortcut
            // is refreshed rather than kept.
            try
            {
                // Both folder paths are later joined to shortcut names by plain concatenation, so
                // the names must supply the separator.
                string startmanuFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name;
                string desktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                if (!Directory.Exists(startmanuFolder))
                {
                    // The folder must exist before FindShortCutAndDeleteAndReCreate runs, because
                    // its Directory.GetFiles call throws on a missing directory.
                    Directory.CreateDirectory(startmanuFolder);
                }
                //uninstall
                FindShortCutAndDeleteAndReCreate(startmanuFolder, G_para.files_folder + "DP-MP-3025-DNW Driver Manager.exe", startmanuFolder + G_para.startmanu_uninstall, G_para.ico_destfolderpath, true);
                //scanner
                FindShortCutAndDeleteAndReCreate(startmanuFolder, G_para.scan_destfolder + "DP-MP-3025-DNW_Scanner.exe", startmanuFolder + G_para.startmanu_scanner_name, G_para.ico_destfolderpath, true);
                if (ifcreatedesktopshortcut)
                {
                    //scanner桌面快捷方式
                    FindShortCutAndDeleteAndReCreate(desktopFolder, G_para.scan_destfolder + "DP-MP-3025-DNW_Scanner.exe", desktopFolder + G_para.startmanu_scanner_name, G_para.ico_destfolderpath, true);
                }
                //monitor
                FindShortCutAndDeleteAndReCreate(startmanuFolder, G_para.monitor_destfolder + "DP-MP-3025-DNW_Monitor.exe", startmanuFolder + G_para.startmanu_monitor_status, G_para.ico_destfolderpath, true);
                // Only the matching model gets a WLAN settings shortcut. For other models an
                // existing one is neither refreshed nor removed here.
                if (selectPrinter_usb_name == DP_MP_3025DNW.usb_name)
                {
                    //wlanSet
                    FindShortCutAndDeleteAndReCreate(startmanuFolder, G_para.wlanSet_destfolder + "DP-MP-3025-DNW_WlanSet.exe", startmanuFolder + G_para.startmanu_wlanset_name, G_para.ico_destfolderpath, true);
                }
                LANprinter.addFirewallExe(G_para.scan_destfolder + "DP-MP-3025-DNW_Scanner.exe");
                LANprinter.addFirewallExe(G_para.monitor_destfolder + "DP-MP-3025-DNW_Monitor.exe");
                // FindShortCutAndDeleteAndReCreate swallows its own errors, so this method can
                // return true even if some shortcut was not written. False comes only from
                // exceptions thrown directly here, such as folder creation or the firewall calls.
                start_exe();
                return true;
            }
            catch (Exception ee)
            {
                INIFileUtil.show_ex_msg("cd_files.create_shortcut_autostart ex:\n" + ee.Message);
                return false;
            }
        }
        public static void addOCRreg()
        {
        }
        /// <summary>
        /// 注册软件名称到注册表
        /// </summary>
        public static void reg_install()
        {
            // Creates the key reg_uninstall\ins_name and fills in its values. UninstallString is
            // files_folder plus the file name of the running executable, so uninstalling relies on
            // a copy of this program under that name in files_folder.
            regeditExec.createRegFolder(G_para.reg_uninstall + "\\" + G_para.ins_name);
            regeditExec.createRegKV(G_para.reg_uninstall + "\\" + G_para.ins_name, G_para.reg_UninstallString, G_para.files_folder + Path.GetFileName(Application.ExecutablePath), RegistryValueKind.String);
            regeditExec.createRegKV(G_para.reg_uninstall + "\\" + G_para.ins_name, G_para.reg_DisplayName, G_para.ins_name, RegistryValueKind.String);
            // NoRepair, NoModify and the estimated size are passed as text together with
            // RegistryValueKind.DWord, so regeditExec.createRegKV has to turn them into numbers.
            regeditExec.createRegKV(G_para.reg_uninstall + "\\" + G_para.ins_name, G_para.reg_NoRepair, "0", RegistryValueKind.DWord);
            regeditExec.createRegKV(G_para.reg_uninstall + "\\" + G_para.ins_name, G_para.reg_NoModify, "0", RegistryValueKind.DWord);
            regeditExec.createRegKV(G_para.reg_uninstall + "\\" + G_para.ins_name, G_para.reg_Publisher, "CalroDor", RegistryValueKind.String);
            regeditExec.createRegKV(G_para.reg_uninstall + "\\" + G_para.ins_name, G_para.reg_DisplayVersion, G_para.tool_version, RegistryValueKind.String);
            regeditExec.createRegKV(G_para.reg_uninstall + "\\" + G_para.ins_name, G_para.reg_EstimatedSize, G_para.tool_estimatedSize, RegistryValueKind.DWord);
        }
        /// <summary>
        /// 删除快捷方式并关闭DNW程序
        /// </summary>
        public static bool del_shortcut_autostart(string selectPrinter_usb_name)
        {
            // Tears down in stages, each decided by which print queues WMI still reports. Helper
            // shortcuts go only when no queue uses any driver in PrintersMap, plain or with
            // "_NET". Each TWAIN data-source file goes when its connection type is unused, and the
            // uninstall shortcut goes when neither the model's USB nor its network driver remains.
            // The folder, registry entry and data file go only once the Start-menu folder is
            // empty.
            try
            {
                // Helpers are stopped first so their files and shortcuts are not in use while they
                // are removed.
                shutdown_exes();
                string[] mapFileName = G_para.PrintersMap;
                // All print queues on the machine are queried once, and the same collection is
                // walked twice below.
                System.Management.ManagementObjectCollection moc = new System.Management.ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Printer").Get();
                bool findflag = false;
                foreach (System.Management.ManagementObject mo in moc)
                {
                    string drivername = (string)mo.GetPropertyValue("DriverName");
                    foreach (string name in mapFileName)
                    {
                        // A queue counts if its driver equals a mapped name or that name plus
                        // "_NET". For a mapped name "M", drivers "M" and "M_NET" match, but
                        // "M_WLAN" does not.
                        if (drivername.Equals(name) || drivername.Equals(name + "_NET"))
                        {
                            findflag = true;
                        }
                    }
                }
                if (!findflag)
                {
                    //删除快捷方式
                    FindShortCutAndDeleteAndReCreate(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name, G_para.scan_destfolder + "DP-MP-3025-DNW_Scanner.exe", "", "", false);
                    FindShortCutAndDeleteAndReCreate(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name, G_para.monitor_destfolder + "DP-MP-3025-DNW_Monitor.exe", "", "", false);
                    FindShortCutAndDeleteAndReCreate(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name, G_para.wlanSet_destfolder + "DP-MP-3025-DNW_WlanSet.exe", "", "", false);
                    FindShortCutAndDeleteAndReCreate(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), G_para.scan_destfolder + "DP-MP-3025-DNW_Scanner.exe", "", "", false);
                }
                var find_usb = false;
                var find_net = false;
                foreach (System.Management.ManagementObject mo in moc)
                {
                    string drivername = (string)mo.GetPropertyValue("DriverName");
                    // Only the model's own USB driver name and its "_NET" form are checked here,
                    // separately from the PrintersMap result above.
                    if (drivername.Equals(DP_MP_3025DNW.usb_name))
                    {
                        find_usb = true;
                    }
                    if (drivername.Equals(DP_MP_3025DNW.usb_name + "_NET"))
                    {
                        find_net = true;
                    }
                }
                try
                {
                    // The USB data-source file is removed only if no queue uses the USB driver,
                    // and the network one only if no queue uses the "_NET" driver. Failures in
                    // this block are ignored so the rest of the teardown continues.
                    if (System.IO.File.Exists(DP_MP_3025DNW.scan_twain_folder + "eFax_USB.ds") && !find_usb)
                    {
                        System.IO.File.SetAttributes(DP_MP_3025DNW.scan_twain_folder + "eFax_USB.ds", System.IO.FileAttributes.Normal);
                        System.IO.File.Delete(DP_MP_3025DNW.scan_twain_folder + "eFax_USB.ds");
                    }
                    if (System.IO.File.Exists(DP_MP_3025DNW.scan_twain_folder + "eFax_net.ds") && !find_net)
                    {
                        System.IO.File.SetAttributes(DP_MP_3025DNW.scan_twain_folder + "eFax_net.ds", System.IO.FileAttributes.Normal);
                        System.IO.File.Delete(DP_MP_3025DNW.scan_twain_folder + "eFax_net.ds");
                    }
                }
                catch (Exception)
                {

                }
                // Example: with only a "_NET" queue left, find_net is true, so the uninstall
                // shortcut stays and the folder cannot become empty through this step.
                if (!(find_usb || find_net))
                {
                    //删除卸载快捷方式
                    FindShortCutAndDeleteAndReCreate(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name, G_para.files_folder + "DP-MP-3025-DNW Driver Manager.exe", "", "", false);
                }
                // The folder is removed only when it has no files and no subfolders. Any other
                // file the folder holds therefore keeps the registry entry and data file in place
                // as well.
                if (Directory.GetDirectories(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name).Length == 0
                    && Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name).Length == 0)
                {
                    Directory.Delete(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms) + G_para.startmanu_folder_name);
                    regeditExec.deleteReg(G_para.reg_uninstall + G_para.ins_name);
                    // del_exe_files only stops the helper processes again; it deletes no files.
                    del_exe_files(selectPrinter_usb_name);
                    if (System.IO.File.Exists(G_para.files_folder + G_para.SMDDAT))
                    {
                        System.IO.File.SetAttributes(G_para.files_folder + G_para.SMDDAT, System.IO.FileAttributes.Normal);
                        System.IO.File.Delete(G_para.files_folder + G_para.SMDDAT);
                    }
                }
                return true;
            }
            catch (Exception ee)
            {
                // Reports under the create_shortcut_autostart label.
                INIFileUtil.show_ex_msg("cd_files.create_shortcut_autostart ex:\n" + ee.Message);
                return false;
            }
        }
        /// <summary>
        /// 关闭相关程序
        /// </summary>
        public static bool del_exe_files(string selectPrinter_usb_name)
        {
            try
            {
                // Calls shutdown_exes and returns true. shutdown_exes reports its own failures,
                // and its false result is not passed on, so the catch here is reached only if
                // shutdown_exes itself throws.
                shutdown_exes();
                return true;
            }
            catch (Exception ee)
            {
                INIFileUtil.show_ex_msg("cd_files.del_exe_files ex:\n" + ee.Message);
                return false;
            }
        }
        /// <summary>
        /// 删除软件驱动文件
        /// </summary>
        /// <param name="port_type">0.USB; 1.Net; 2.WLAN</param>
        public static bool del_driver_files(byte port_type, string selectPrinter_usb_name)
        {
            // Each case walks the top level of every directory in G_para.path_uni and deletes
            // files that fit one connection type's name pattern. A file that cannot be deleted is
            // skipped so the rest still go, but a missing directory throws to the outer catch,
            // which stops the remaining directories and returns false.
            try
            {
                switch (port_type)
                {
                    case 0:
                        for (int j = 0; j < G_para.path_uni.Length; j++)
                        {
                            string path = G_para.path_uni[j];
                            DirectoryInfo dirinfo = new DirectoryInfo(path);//定义一个DirectoryInfo对象
                            // This resets the directory's own attributes, not those of the files
                            // inside it; the SetAttributes call below does the same through File.
                            dirinfo.Attributes = 0;//把目标文件夹下的文件属性设置为normal.
                            System.IO.File.SetAttributes(path, System.IO.FileAttributes.Normal);
                            FileSystemInfo[] fsinfos = dirinfo.GetFileSystemInfos();//定义一个数组 用来存储 ‘指定目标文件夹’下面的 文件和文件夹集合
                            foreach (FileSystemInfo fsinfo in fsinfos)
                            {
                                if (!(fsinfo is DirectoryInfo))//判断fsinfo是否是文件夹类型
                                {
                                    try
                                    {
                                        // USB pattern: for usb name "P", "P_x.dll" is deleted.
                                        // "P_WLAN.dll" and "PN_x.dll" are kept. The WLAN test
                                        // looks at the whole path, so a directory whose path
                                        // contains "_WLAN" keeps every file.
                                        if (fsinfo.Name.StartsWith(selectPrinter_usb_name + "_") && !fsinfo.FullName.Contains("_WLAN"))
                                        {
                                            System.IO.File.Delete(fsinfo.FullName);
                                            //删除文件名称前缀是打印机名称加"_"的文件
                                        }
                                    }
                                    catch (Exception)
                                    {

                                    }
                                }
                            }
                        }
                        break;
                    case 1:
                        for (int j = 0; j < G_para.path_uni.Length; j++)
                        {
                            string path = G_para.path_uni[j];
                            DirectoryInfo dirinfo = new DirectoryInfo(path);//定义一个DirectoryInfo对象
                            dirinfo.Attributes = 0;//把目标文件夹下的文件属性设置为normal.
                            System.IO.File.SetAttributes(path, System.IO.FileAttributes.Normal);
                            FileSystemInfo[] fsinfos = dirinfo.GetFileSystemInfos();//定义一个数组 用来存储 ‘指定目标文件夹’下面的 文件和文件夹集合
                            foreach (FileSystemInfo fsinfo in fsinfos)
                            {
                                if (!(fsinfo is DirectoryInfo))//判断fsinfo是否是文件夹类型
                                {
                                    try
                                    {
                                        // Network files carry an extra "N" before the underscore,
                                        // e.g. "PN_x.dll" for usb name "P"; USB and WLAN files
                                        // never match this prefix.
                                        if (fsinfo.Name.StartsWith(selectPrinter_usb_name + "N_"))
                                        {
                                            System.IO.File.Delete(fsinfo.FullName);
                                        }
                                    }
                                    catch (Exception)
                                    {

                                    }
                                }
                            }
                        }
                        break;
                    case 2:
                        for (int j = 0; j < G_para.path_uni.Length; j++)
                        {
                            string path = G_para.path_uni[j];
                            DirectoryInfo dirinfo = new DirectoryInfo(path);//定义一个DirectoryInfo对象
                            dirinfo.Attributes = 0;//把目标文件夹下的文件属性设置为normal.
                            System.IO.File.SetAttributes(path, System.IO.FileAttributes.Normal);
                            FileSystemInfo[] fsinfos = dirinfo.GetFileSystemInfos();//定义一个数组 用来存储 ‘指定目标文件夹’下面的 文件和文件夹集合
                            foreach (FileSystemInfo fsinfo in fsinfos)
                            {
                                if (!(fsinfo is DirectoryInfo))//判断fsinfo是否是文件夹类型
                                {
                                    // Unlike the other cases, this tests the full path for both
                                    // strings. "P_WLAN.dll" matches, and so would every file in a
                                    // directory whose path already contains both strings.
                                    if (fsinfo.FullName.Contains(selectPrinter_usb_name + "_") && fsinfo.FullName.Contains("_WLAN"))
                                    {
                                        try
                                        {
                                            System.IO.File.Delete(fsinfo.FullName);
                                        }
                                        catch (Exception)
                                        {

                                        }
                                    }
                                }
                            }
                        }
                        // Any other port_type value deletes nothing and still returns true.
                        break;
                }
                return true;
            }
            catch (Exception ee)
            {
                INIFileUtil.show_ex_msg("cd_files.del_driver_files ex:\n" + ee.Message);
                return false;
            }
        }
        /// <summary>
        /// Runs three full cycles of stop-if-running, then start. The waits have no timeout, so a
        /// service that never reaches the state blocks the caller. Nothing is caught, so an unknown
        /// service name or a failed start throws to the caller.
        /// </summary>
        public static void restart_serv(string srname)
        {
            ServiceController sc = new ServiceController(srname);
            for (int i = 0; i < 3; i++)
            {
                if (ServiceControllerStatus.Running == sc.Status)
                {
                    sc.Stop();//停止服务
                    //等待服务停止
                    sc.WaitForStatus(ServiceControllerStatus.Stopped);
                }
                // Start throws InvalidOperationException if the service is already running; the
                // stop step above keeps the service stopped before each start.
                sc.Start();//启动服务
                sc.WaitForStatus(ServiceControllerStatus.Running);//等待服务启动
            }
        }
        public static void start_exe()
        {
            try
            {
                // Which helpers to launch is decided from one scan of running processes by exact
                // name, so a helper that is already running is not started a second time.
                bool start_scan = false, start_monitor = false;
                foreach (Process thisproc in Process.GetProcesses())//迭代计算机上的所有进程
                {
                    if (thisproc.ProcessName.Equals(G_para.scanner_exe_process_name))//找到的那个进程是目标进程
                    {
                        start_scan = true;
                    }
                    else if (thisproc.ProcessName.Equals(G_para.status_exe_process_name))//找到的那个进程是目标进程
                    {
                        start_monitor = true;
                    }
                }
                if (!start_scan)
                {
                    //启动扫描
                    // ShellExecute opens the program with C:/ as its working directory and show
                    // mode 1, a normal window. Its return value is not checked, so a missing
                    // executable fails silently.
                    ShellExecute(IntPtr.Zero, "open", G_para.scan_destfolder + "DP-MP-3025-DNW_Scanner.exe", null, "C:/", 1);
                }
                if (!start_monitor)
                {
                    //启动监控
                    ShellExecute(IntPtr.Zero, "open", G_para.monitor_destfolder + "DP-MP-3025-DNW_monitor.exe", null, "C:/", 1);
                }
            }
            catch (Exception ee)
            {
                INIFileUtil.show_ex_msg("cd_files.start_exe ex:\n" + ee.Message);
            }
        }

        public static List<PrinterInfo> getInstalledPrinters(string selectedPrinterName)
        {
            // Lists the selected model's queues first, then those of every other name in
            // G_para.PrintersMap. Queues using the plain driver name count as USB and are folded
            // into one entry per driver. Queues using the driver name plus "_NET" each become
            // their own entry with their real DeviceID and port.
            List<PrinterInfo> printers = new List<PrinterInfo>();
            ManagementObjectSearcher search = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Printer");
            string usb_ports = "";
            foreach (ManagementObject printer in search.Get())
            {
                var driver = printer["DriverName"].ToString();
                if (driver.Equals(selectedPrinterName))
                {
                    // Ports are collected with a trailing '/' that is trimmed when the entry is
                    // built. Queues on USB001 and USB002 give "USB001/USB002".
                    usb_ports = usb_ports + printer["PortName"].ToString() + "/";
                }else if (driver.Equals(selectedPrinterName + "_NET"))
                {
                    PrinterInfo info = new PrinterInfo
                    {
                        DeviceID = printer["DeviceID"].ToString(),
                        PortName = printer["PortName"].ToString(),
                    };
                    printers.Add(info);
                }
            }
            // No USB entry is added when no queue uses the plain driver, so an empty result means
            // no USB or network queue exists for any mapped name.
            if (usb_ports.Length > 0)
            {
                PrinterInfo info = new PrinterInfo
                {
                    DeviceID = selectedPrinterName + " (USB)",
                    PortName = usb_ports.Substring(0, usb_ports.Length - 1),
                };
                printers.Add(info);
            }
            List<string> tempArr = new List<string>(G_para.PrintersMap);
            // Removing the selected name from the copy keeps its queues from being listed twice;
            // repeated other names in PrintersMap are not removed.
            tempArr.RemoveAll(str_eq => str_eq == selectedPrinterName);
            foreach (string name in tempArr)
            {
                string model_usb_ports = "";
                // search.Get() runs the WMI query again for each mapped name.
                foreach (ManagementObject printer in search.Get())
                {
                    var driver = printer["DriverName"].ToString();
                    if (driver.Equals(name))
                    {
                        model_usb_ports = model_usb_ports + printer["PortName"].ToString() + "/";
                    }else if (driver.Equals(name + "_NET"))
                    {
                        PrinterInfo info = new PrinterInfo
                        {
                            DeviceID = printer["DeviceID"].ToString(),
                            PortName = printer["PortName"].ToString(),
                        };
                        printers.Add(info);
                    }
                }
                if (model_usb_ports.Length > 0)
                {
                    PrinterInfo info = new PrinterInfo
                    {
                        DeviceID = name + " (USB)",
                        PortName = model_usb_ports.Substring(0, model_usb_ports.Length - 1),
                    };
                    printers.Add(info);
                }
            }
            return printers;
        }

        //删除没用的打印机设备图标
        public static List<string> DeletePrintersIcon(List<PrinterInfo> printers)
        {
            // Works all-or-nothing. Every given printer is first checked for pending print jobs.
            // If any has one, nothing is deleted and the busy DeviceIDs are returned. Otherwise
            // each printer's Win32_Printer object is deleted and an empty list is returned.
            List<string> printersIconInUsing = new List<string>();
            foreach (var p in printers)
            {
                try
                {
                    var deviceId = p.DeviceID;
                     // WQL string literals need backslashes and single quotes escaped. The LIKE
                     // pattern matches job names made of the device ID followed by a comma, the
                     // form Win32_PrintJob uses for printer name and job number.
                     var printerStatus = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PrintJob WHERE Name LIKE '" + deviceId.Replace("\\", "\\\\").Replace("'", "\\'") + ",%'");

                    if (printerStatus.Get().Count > 0)
                    {
                        printersIconInUsing.Add(deviceId);   
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    // A failed job query is reported and that printer is treated as idle, so it
                    // can still be deleted below.
                    INIFileUtil.show_ex_msg("Select PrintJob Err:" + ex.Message);
                }

            }

            if (printersIconInUsing.Count <= 0)
            {
                foreach (var p in printers)
                {
                    try
                    {
                        var deviceId = p.DeviceID;
                        // Queue names are unique on a machine, so at most one object is expected,
                        // and the loop stops after the first.
                        var printerSearcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Printer WHERE Name = '" + deviceId.Replace("\\", "\\\\").Replace("'", "\\'") + "'");
                        foreach (ManagementObject winPrinter in printerSearcher.Get())
                        {
                            // Deleting the Win32_Printer object removes the print queue itself,
                            // not its driver; ClearPrintersDriver handles drivers.
                            winPrinter.Delete();//delete printer icon
                            break;
                        }

                    }
                    catch (Exception ex)
                    {
                        INIFileUtil.show_ex_msg("Delete Printer Icon Err:" + ex.Message);
                    }
                }
            }
            return printersIconInUsing;
        }

        /// <summary>
        /// 根据打印机驱动名卸载对应的USB打印设备
        /// </summary>
        public static void ClearPrinterInstance(List<PrinterInfo> printers)
        {
            // Each entry whose DriverName is the model's USB driver uninstalls the Plug and Play
            // device by vendor/product and hardware ID. Two such entries run the same uninstall
            // twice. DriverName must be non-null on every entry.
            foreach (var p in printers)
            {
                if (p.DriverName.Equals(DP_MP_3025DNW.usb_name))//（vid_pid,hardwareId）
                {
                    USBprinter.unInstallPrinter_pnp(DP_MP_3025DNW.vid_pid, DP_MP_3025DNW.print_hardwareId);                   
                }
            }
        }
        /// <summary>
        /// 获取instanceId，targetId
        /// </summary>
        public static List<string> GetInstanceIdItem(string usbVidPid)
        {
            // Lists device instance IDs for USB devices whose enum key name starts with usbVidPid,
            // read from ControlSet001 rather than CurrentControlSet. A key "VID_AAAA&PID_BBBB"
            // with instance subkey "S1" yields "USB\VID_AAAA&PID_BBBB\S1".
            List<string> ids = new List<string>();
            string keyPath = @"SYSTEM\ControlSet001\Enum\USB";

            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
                {
                    if (key != null)
                    {
                        foreach (String keyName in key.GetSubKeyNames())
                        {
                            // This is a prefix match, so interface keys such as
                            // "<usbVidPid>&MI_00" are included as well.
                            if (keyName.StartsWith(usbVidPid, StringComparison.OrdinalIgnoreCase))
                            {
                               
                                // Each subkey is disposed in the finally block, so a failure while
                                // listing its instances does not leave the handle open.
                                RegistryKey subkey = key.OpenSubKey(keyName);
                                try
                                {
                                    if (subkey != null)
                                    {
                                        foreach (string idName in subkey.GetSubKeyNames())
                                        {
                                            string id = @"USB\" + keyName + @"\" + idName;
                                            ids.Add(id);
                                        }
                                    }
                                }
                                finally
                                {
                                    if (subkey != null)
                                    {
                                        subkey.Dispose();
                                    }
                                }

                               
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Any registry error, such as missing access rights, is swallowed, and the IDs
            // gathered so far are returned, possibly none.
            return ids;
        }

        public static List<string> GetHardwareIdItem(string hardwareID)
        {
            // Walks Enum\USBPRINT the same way, but the key name must equal hardwareID exactly,
            // ignoring case. The IDs take the form "USBPRINT\<hardwareID>\<instance>".
            List<string> ids = new List<string>();
            string keyPath = @"SYSTEM\ControlSet001\Enum\USBPRINT";

            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
                {
                    if (key != null)
                    {
                        foreach (String keyName in key.GetSubKeyNames())
                        {
                            if (keyName.Equals(hardwareID, StringComparison.OrdinalIgnoreCase))
                            {

                                RegistryKey subkey = key.OpenSubKey(keyName);
                                try
                                {
                                    if (subkey != null)
                                    {
                                        foreach (string idName in subkey.GetSubKeyNames())
                                        {
                                            string id = @"USBPRINT\" + keyName + @"\" + idName;
                                            ids.Add(id);
                                        }
                                    }
                                }
                                finally
                                {
                                    if (subkey != null)
                                    {
                                        subkey.Dispose();
                                    }
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return ids;
        }

        //删除DriverName对应的Driver
        public static void ClearPrintersDriver(List<PrinterInfo> printers, List<PrinterInfo> installedPrinters)
        {
            // printers are the entries being removed and installedPrinters are all current ones. A
            // driver is deleted only if no remaining entry still uses it. Example: removing A
            // (driver D) while B also uses D leaves D installed; removing both A and B deletes D.
            List<string> drivers = new List<string>();
            foreach (var p in printers)
            {
                drivers.Add(p.DriverName);
            }
            // Distinct ensures each driver is deleted once even when several removed queues share
            // it.
            drivers = drivers.Distinct().ToList();
            List<PrinterInfo> temp = new List<PrinterInfo>(installedPrinters);
            foreach (var p in installedPrinters)
            {  
                var device = p.DeviceID;
                foreach (var p2 in printers)
                {
                    // Entries are matched by DeviceID. A removal entry whose DeviceID is not in
                    // installedPrinters keeps no installed entry off the remaining list.
                    if (p2.DeviceID.Equals(device))
                    {                       
                        temp.Remove(p);
                    }
                }
            }
            // copyDrivers is an unchanged snapshot. The drivers.Contains test lets a driver shared
            // by several remaining printers be taken off the delete list once, without repeated
            // Remove calls.
            List<string> copyDrivers = new List<string>(drivers);
            if (temp.Count > 0)
            {
                foreach (var p in temp)
                {
                    var dname = p.DriverName;
                    if (copyDrivers.Contains(dname) && drivers.Contains(dname))
                    {
                        drivers.Remove(dname);
                    }
                }
            }

            // 确保打印服务已启动
            ControlService("Spooler", ServiceControllerStatus.Running);

            // 删除驱动
            if (drivers.Count > 0)
            {
                // printui deletes the driver quietly: /dd deletes, /m names the model, /h gives
                // the architecture and /v the version. Double quotes are stripped from the name so
                // it stays one quoted argument.
                foreach (var d in drivers)
                {
                    //删除32驱动
                    var rundll32_del_driver = "printui.dll,PrintUIEntry /q /dd /m \"" + d.Replace("\"", "") + "\" /K /h \"Windows NT x86\" /v 3";
                    // The 32-bit driver is removed first. WaitForExit has no timeout, so a hung
                    // rundll32 blocks here.
                    Process.Start("rundll32", rundll32_del_driver).WaitForExit();

                    //删除64驱动
                    rundll32_del_driver = "printui.dll,PrintUIEntry /q /dd /m \"" + d.Replace("\"", "") + "\" /K /h \"Windows x64\" /v 3";
                    // The x64 pass runs for every driver, whatever the machine's own architecture.
                    Process.Start("rundll32", rundll32_del_driver).WaitForExit();
                    // For network drivers, the NetScanIP value in the scanner INI section named
                    // after the driver is also cleared.
                    if(d.EndsWith("_NET"))
                    {
                        INIFileUtil.IniWriteConfValue(d, "NetScanIP", "", G_para.scan_twain_ini);
                    }
                }
            }
        }

        //删除相应的INF
        public static void ClearPrinterINF(List<PrinterInfo> printers, List<PrinterInfo> installedPrinters)
        {
            // 判断USB通过数量，不等于0
            bool isDeleteINF = false;
            // The flag is true when fewer entries are removed than are installed, meaning some
            // printer remains. Only when the removal covers the whole installed count does the
            // uninstall run, using the first entry's DriverName. Example: removing 2 of 3 keeps
            // the INF, while removing 3 of 3 uninstalls it.
            if (printers.Count < installedPrinters.Count)
            {
                isDeleteINF = true;
            }
            // printers.Count > 0 guards the [0] access, so an empty removal list with an empty
            // installed list does nothing.
            if (!isDeleteINF && printers.Count > 0)
                USBprinter.uninstallPrinter(printers[0].DriverName);
        }
        //删除相应的INF
        public static void ClearScannerINF(List<PrinterInfo> printers, List<PrinterInfo> installedPrinters,string pname)
        {
            // 判断USB通过数量，不等于0
            bool isDeleteINF = false;
            // Applies the same count rule to the scanner, keyed by pname. Here an empty list with
            // an empty installed list still calls uninstallScanner.
            if (printers.Count < installedPrinters.Count)
            {
                isDeleteINF = true;
            }
            if (!isDeleteINF)
                usbScanner.uninstallScanner(pname);

        }

        /// <summary>
        /// Acts only on Stopped and Running; any other desiredStatus does nothing. Each change
        /// waits at most 30 seconds. A timeout, an unknown service or missing rights is caught and
        /// only written to debug output, so callers go on as if the call succeeded.
        /// </summary>
        public static void ControlService(string serviceName, ServiceControllerStatus desiredStatus)
        {
            OutputDebugStr("ControlService:");
            try
            {
                using (ServiceController controller = new ServiceController(serviceName))
                {
                    if (desiredStatus == ServiceControllerStatus.Stopped)
                    {
                        if (controller.Status != ServiceControllerStatus.Stopped)
                        {
                            controller.Stop();
                            controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                            // Written only after the wait returns without throwing.
                            OutputDebugStr("ControlService:" + serviceName + "stopped success");
                        }
                    }
                    else if (desiredStatus == ServiceControllerStatus.Running)
                    {
                        // A service that is already running is left alone, so ClearPrintersDriver
                        // can call this every time without restarting the spooler.
                        if (controller.Status != ServiceControllerStatus.Running)
                        {
                            controller.Start();
                            controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                            OutputDebugStr("ControlService:" + serviceName + "start success");
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                OutputDebugStr("ControlService Error:"+serviceName+ ex.Message);
            }
        }

        public static void OutputDebugStr(string msg)
        {
            // Prefixes a fixed marker so these lines can be filtered in a debug output viewer.
            string str = "********SetUp********" + msg;
            OutputDebugString(str);
        }
    }
}
