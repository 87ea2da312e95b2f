using System;
using System.Diagnostics;
using System.IO;

namespace new_ui_ins
{
    class LANprinter
    {
        /// <summary>
        /// Allows a program through the Windows firewall. Its old rule is deleted first, so
        /// repeated calls leave one rule per program.
        /// </summary>
        public static void addFirewallExe(string path)
        {
            string rule = "name=\"" + Path.GetFileNameWithoutExtension(path) + "\" program=\"" + path + "\"";
            run_hidden("netsh", "advfirewall firewall delete rule " + rule);
            run_hidden("netsh", "advfirewall firewall add rule " + rule + " dir=in action=allow enable=yes");
        }
        /// <summary>
        /// Runs a program without a window and waits for it to end.
        /// </summary>
        public static void run_hidden(string exe, string args)
        {
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo(exe, args);
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                using (Process p = Process.Start(psi))
                {
                    p.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                INIFileUtil.show_ex_msg("LANprinter.run_hidden " + exe + " ex:\n" + ex.Message);
            }
        }
    }
}
