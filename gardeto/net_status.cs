/*
 * Finds a printer's network host address: its name is mapped to a port name, which is compared
 * without regard to case with the Name of each WMI TCP/IP printer port. Any exception, including
 * one from a null port name, is swallowed and gives the empty string.
 */
using System;
using System.Management;

namespace gardeto
{
    class net_status
    {
        /// <summary>
        /// The host address of the printer's TCP/IP port, "" when it has no such port.
        /// </summary>
        public static string get_hostaddress_from_name(string name)
        {
            try
            {
                string portname = printers.get_portname_from_deviceid(name);
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_TCPIPPrinterPort"))
                using (ManagementObjectCollection ports = searcher.Get())
                foreach (ManagementObject port in ports)
                {
                    if (portname.Equals((string)port.GetPropertyValue("Name"), StringComparison.OrdinalIgnoreCase))
                    {
                        // The first matching port wins.
                        return (string)port.GetPropertyValue("HostAddress");
                    }
                }
            }
            catch (Exception)
            {
            }
            return "";
        }
    }
}
