/*
 * Creates, writes and deletes registry keys under HKEY_LOCAL_MACHINE; each method catches any
 * exception and shows its message through INIFileUtil.show_ex_msg instead of throwing it to the
 * caller.
 */
using System;
using Microsoft.Win32;

namespace new_ui_ins
{
    /// <summary>
    /// Keys under HKEY_LOCAL_MACHINE.
    /// </summary>
    class regeditExec
    {
        public static void createRegFolder(string path)
        {
            try
            {
                // CreateSubKey opens a key that already exists, so an existing key is left as it
                // is.
                Registry.LocalMachine.CreateSubKey(path).Close();
            }
            catch (Exception ex)
            {
                INIFileUtil.show_ex_msg("regeditExec.createRegFolder ex:\n" + ex.Message);
            }
        }
        /// <summary>
        /// A DWord is given as its numeric string.
        /// </summary>
        public static void createRegKV(string path, string name, string value, RegistryValueKind kind)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
                {
                    // Example: "20480" with kind DWord is stored as the number 20480; a
                    // non-numeric string makes Convert.ToInt32 throw, and the catch below handles
                    // it.
                    key.SetValue(name, kind == RegistryValueKind.DWord ? (object)Convert.ToInt32(value) : value, kind);
                }
            }
            catch (Exception ex)
            {
                INIFileUtil.show_ex_msg("regeditExec.createRegKV ex:\n" + ex.Message);
            }
        }
        public static void deleteReg(string path)
        {
            try
            {
                // false makes a missing key no error.
                Registry.LocalMachine.DeleteSubKeyTree(path, false);
            }
            catch (Exception ex)
            {
                INIFileUtil.show_ex_msg("regeditExec.deleteReg ex:\n" + ex.Message);
            }
        }
    }
}
