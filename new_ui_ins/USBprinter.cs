/*
 * Removes a model's devices and driver packages by running pnputil hidden through
 * LANprinter.run_hidden. Device instances come from cd_files' instance-ID and hardware-ID lookups.
 * Packages are the oem*.inf files in the Windows INF folder that have the given setup class and
 * whose text contains the name; usbScanner uses the Image class.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace new_ui_ins
{
    class USBprinter
    {
        /// <summary>
        /// Removes the USB and USBPRINT device instances of a model.
        /// </summary>
        public static void unInstallPrinter_pnp(string vidPid, string hardwareId)
        {
            foreach (string id in cd_files.GetInstanceIdItem(vidPid).Concat(cd_files.GetHardwareIdItem(hardwareId)))
            {
                LANprinter.run_hidden("pnputil", "/remove-device \"" + id + "\"");
            }
        }
        public static void uninstallPrinter(string driverName)
        {
            delete_driver_package(driverName, "Printer");
        }
        /// <summary>
        /// Deletes from the driver store each oem*.inf of the given class whose text names the
        /// driver.
        /// </summary>
        public static void delete_driver_package(string name, string infClass)
        {
            try
            {
                string infFolder = Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\INF";
                foreach (string inf in Directory.GetFiles(infFolder, "oem*.inf"))
                {
                    string text = File.ReadAllText(inf);
                    // Example: "Class = Image" matches for Image because blanks around = are
                    // allowed, but "ClassGuid=" does not, as the whole line must be the Class
                    // entry; the name is a case-insensitive substring test.
                    if (Regex.IsMatch(text, @"^\s*Class\s*=\s*" + infClass + @"\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase)
                        && text.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        LANprinter.run_hidden("pnputil", "/delete-driver " + Path.GetFileName(inf) + " /uninstall /force");
                    }
                }
            }
            catch (Exception ex)
            {
                // One exception, such as from an unreadable INF, ends the whole scan after the
                // deletes already started for earlier matches.
                INIFileUtil.show_ex_msg("USBprinter.delete_driver_package ex:\n" + ex.Message);
            }
        }
    }

    class usbScanner
    {
        public static void uninstallScanner(string name)
        {
            USBprinter.delete_driver_package(name, "Image");
        }
    }
}
