/*
 * Watches chosen printers for print activity and finds supported printers that are installed on
 * the machine or reachable on the local network, clearing the shared AppState.SleepStatus flag
 * whenever activity is seen. Activity comes from two sources: WMI watchers for the creation and
 * deletion of print jobs on one printer, and a UDP listener that accepts an idle report from one
 * resolved host. Discovery filters WMI printer records and mDNS replies through the enabled device
 * list that func reads from dev.ini next to the executable, so both depend on that file's
 * DeviceList section. Other helpers read the Windows registry, check IPv4 text, and look up status
 * texts and per-device options in INI files. The watchers, the UDP client and the mDNS results
 * live in static fields, so a second start replaces the references kept from the first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using new_ui_ins;
namespace gardeto
{
    /// <summary>
    /// Every member is static, so the class is used without creating an instance, and all callers
    /// share the same watchers, UDP client and mDNS buffer.
    /// </summary>
    class printers
    {
        //usb端口
        public static ManagementEventWatcher startWatcher;
        /// <summary>
        /// Both watchers are created by StartMonitoring and are stopped and disposed by
        /// StopMonitoring; they stay null until the first start.
        /// </summary>
        public static ManagementEventWatcher stopWatcher;
        //网络打印机
        public static UdpClient udpClient;
        /// <summary>
        /// Local endpoint the UDP client is bound to: any local address on the port passed to
        /// StartUdpListener.
        /// </summary>
        public static IPEndPoint remoteEndPoint;
        /// <summary>
        /// Background thread that runs the receive loop; StopUdpListener joins it.
        /// </summary>
        public static Thread udpListenThread;
        /// <summary>
        /// Loop condition for the receive thread, cleared by StopUdpListener before the client is
        /// closed.
        /// </summary>
        public static bool isUdpListening = false;

        /// <summary>
        /// Reads a value from an INI-format file; used here for the language resource files.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Auto)]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        // WQL字符串转义
        private static string EscapeWql(string value)
        {
            // null is passed through unchanged, and concatenating or formatting null gives an
            // empty literal in the condition.
            if (value == null)
            {
                return value;
            }
            // Backslashes are doubled first so that the backslashes added before quotes are not
            // doubled again; for example a\b'c becomes a\\b\'c.
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }
        // 启动监视
        public static void StartMonitoringAsync(string printerName, bool isUSBPrinter ,string netPrintIP = null)
        {
            // Runs StartMonitoring on a thread-pool task, because it sleeps five seconds and makes
            // blocking WMI queries.
            Task.Factory.StartNew(() => StartMonitoring(printerName, isUSBPrinter,netPrintIP));
        }
        // 停止监视
        public static void StopMonitoringAsync()
        {
            Task.Factory.StartNew(() => StopMonitoring());
        }
        /// <summary>
        /// Builds one WQL condition for the printer's jobs and starts two watchers on it, one for
        /// jobs that appear and one for jobs that are removed; both event handlers only clear
        /// AppState.SleepStatus.
        /// </summary>
        public static void StartMonitoring(string printerName, bool isUSBPrinter, string netPrintIP = null)
        {
            string printersourcequery;
            if (isUSBPrinter)
                {
                    // Win32_PrintJob names have the form 'printer name, job id', so LIKE 'name, %'
                    // matches only that printer's jobs; for printerName Office it matches 'Office,
                    // 12' but not 'Office2, 3'.
                    printersourcequery = string.Format("TargetInstance ISA 'Win32_PrintJob' AND TargetInstance.Name LIKE '{0}, %'", EscapeWql(printerName));
                }
                else
                {
                    string netPrinterName = string.Empty;
                    // The network printer is found by a port name equal to netPrintIP. When
                    // several printers share that port, the last one returned wins; when none
                    // does, the name stays empty.
                    ManagementObjectSearcher search = new ManagementObjectSearcher("SELECT Name FROM Win32_Printer WHERE PortName = '" + EscapeWql(netPrintIP) + "'");
                    foreach (ManagementObject rs in search.Get())
                    {
                        netPrinterName = (string)rs.GetPropertyValue("Name");
                    }
                    printersourcequery = string.Format("TargetInstance ISA 'Win32_PrintJob' AND TargetInstance.Name LIKE '{0}, %'", EscapeWql(netPrinterName));
                }

                // A 200 ms WITHIN interval makes WMI poll for new jobs five times a second.
                var query = new WqlEventQuery()
                {
                    EventClassName = "__InstanceCreationEvent",
                    WithinInterval = new TimeSpan(0, 0, 0, 0, 200),
                    Condition = printersourcequery
                };
                startWatcher = new ManagementEventWatcher(query);
                startWatcher.EventArrived += OnStartPrint;

                {
                    // Deletions are polled every 500 ms, so the end of a job can be reported up to
                    // half a second late.
                    var stopQuery = new WqlEventQuery()
                    {
                        EventClassName = "__InstanceDeletionEvent",
                        WithinInterval = new TimeSpan(0, 0, 0, 0, 500),
                        Condition = printersourcequery
                    };
                    stopWatcher = new ManagementEventWatcher(stopQuery);
                    stopWatcher.EventArrived += OnStopPrint;
                    //启动监视器监视事件

                    try
                    {
                        // Waits five seconds before starting. If a start fails with a COM error,
                        // it waits another five seconds and tries both watchers once more, and an
                        // error in that retry is not caught here. Other errors are only written to
                        // the console, and the watchers stay unstarted.
                        Thread.Sleep(5000);
                        startWatcher.Start();
                        stopWatcher.Start();
                    }
                    catch (System.Runtime.InteropServices.COMException)
                    {
                        Thread.Sleep(5000);
                        startWatcher.Start();
                        stopWatcher.Start();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
            
        }
        // 停止监视
        public static void StopMonitoring()
        {
            // Each watcher is stopped before it is disposed; a watcher that was never created is
            // skipped.
            if (startWatcher != null)
            {
                startWatcher.Stop();
                startWatcher.Dispose();
            }
            if (stopWatcher != null)
            {
                stopWatcher.Stop();
                stopWatcher.Dispose();
            }
        }
        /// <summary>
        /// Called on a WMI thread when a matching job appears. It writes the flag only when it is
        /// set, and the flag ends up false either way.
        /// </summary>
        public static void OnStartPrint(object sender, EventArrivedEventArgs e)
        {
            if (AppState.SleepStatus)
            {
                AppState.SleepStatus = false;
            }
        }

        /// <summary>
        /// The end of a job is handled like its start: either event clears SleepStatus.
        /// </summary>
        public static void OnStopPrint(object sender, EventArrivedEventArgs e)
        {
            if (AppState.SleepStatus)
            {
                AppState.SleepStatus = false;
            }
        }
        // 启动UDP监听
        public static void StartUdpListenerAsync(string portName ,int port)
        {
            // Runs StartUdpListener on a thread-pool task so that name resolution does not block
            // the caller.
            Task.Factory.StartNew(() => StartUdpListener(portName, port));
        }
        //关闭UDP监听
        public static void StopUdpListenerAsync()
        {
            Task.Factory.StartNew(() => StopUdpListener());
        }
        // 启动UDP监听
        public static void StartUdpListener(string portName, int port)
        {

            // Resolves portName, which may be a host name or IP text, and keeps the first address.
            // On failure or an empty result it logs and returns without opening a socket, so
            // isUdpListening keeps its previous value.
            IPAddress ipAddress = null;
            try
            {
                // 解析域名并获取IP地址
                IPAddress[] addresss = Dns.GetHostAddresses(portName);
                if (addresss.Length > 0)
                {
                    ipAddress = addresss[0];
                }
                else
                {
                    throw new Exception("无法解析域名为IP地址。");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return;
            }
            // The client listens on every local interface at the given port; the resolved address
            // is used only to filter senders.
            remoteEndPoint = new IPEndPoint(IPAddress.Any, port);
            udpClient = new UdpClient(remoteEndPoint);
            isUdpListening = true;

            // The loop blocks in Receive until a datagram arrives or the client is closed, so
            // clearing isUdpListening alone does not end a wait already in progress.
            udpListenThread = new Thread(new ThreadStart(() =>
            {
                IPEndPoint anyEndPoint = new IPEndPoint(IPAddress.Any, 0);
                while (isUdpListening)
                {
                    try
                    {
                        // anyEndPoint is overwritten with each sender's address.
                        byte[] receiveBytes = udpClient.Receive(ref anyEndPoint);
                        //检查字节数组是否以"OK, Idle;"开头
                        if (receiveBytes.Length >= 9 && anyEndPoint.Address.Equals(ipAddress))
                        {
                            // Compares the first nine bytes with ASCII characters one by one. "OK,
                            // Idle;ready" from the resolved host clears SleepStatus, while "OK,
                            // Busy;" or any datagram from another host is ignored.
                            if (receiveBytes[0] == 'O' && receiveBytes[1] == 'K' &&
                                receiveBytes[2] == ',' && receiveBytes[3] == ' ' &&
                                receiveBytes[4] == 'I' && receiveBytes[5] == 'd' &&
                                receiveBytes[6] == 'l' && receiveBytes[7] == 'e' &&
                                receiveBytes[8] == ';')
                            {
                                AppState.SleepStatus = false;
                            }
                        }
                        }
                    catch (SocketException e)
                    {
                        // Socket errors are logged and the loop goes on while the flag is set;
                        // once StopUdpListener has cleared the flag, the loop ends.
                        Console.WriteLine("Socket Exception: " + e.Message);
                    }
                }
            }));

            udpListenThread.Start();
        }

        // 关闭UDP监听
        public static void StopUdpListener()
        {
            // Does nothing when the listener never started or has already been stopped.
            if (isUdpListening && udpClient != null)
            {
                isUdpListening = false; // 添加标志，指示监听已结束
                // Closing the client makes the blocked Receive call fail. Because the flag was
                // cleared first, the thread then leaves its loop.
                udpClient.Close();
                udpListenThread.Join(); // 等待线程结束
            }
        }
        //获取打印机状态
        public static bool get_if_printing(string ipOrDomainOrName)
        {
            // Scans every print job known to WMI and returns true as soon as a job whose
            // DriverName equals the argument reports a status that contains Printing or its
            // Chinese form. A null status leaves the result false without stopping the scan, so a
            // later job can still return true.
            bool result = false;

            try
            {
                result = false;
                //查询打印机当前状态
                string printerStatusQuery = "select * from win32_printjob";
                using (ManagementObjectSearcher psearcher = new ManagementObjectSearcher(printerStatusQuery))
                using (ManagementObjectCollection records = psearcher.Get())
                foreach (ManagementObject record in records)
                {
                    string driverName = (string)record.GetPropertyValue("DriverName");
                    string jobname = (string)record.GetPropertyValue("name");


                    // 在此处对特定打印机状态值进行处理
                    if (driverName.Equals(ipOrDomainOrName) )
                    {
                        string jobStatus = (string)record.GetPropertyValue("JobStatus");
                        if (jobStatus == null)
                        {
                            result = false;
                        }
                        else if (jobStatus.Contains("正在打印")|| jobStatus.Contains("Printing"))
                        {
                            result = true;
                            break;
                        }
                    }
                }
                return result;
            }
            catch (Exception)
            {
                // Any exception from the query or the scan reports the printer as printing.
                result = true;
            }
            return result;
        }
        //获取打印机状态
        public static bool get_if_printing(string ipOrDomainOrName,string devname,string devname2)
        {
            // Same scan as the single-argument overload, but a job's name must also contain
            // devname followed by a comma, compared without case. For devname p1, a job named 'P1,
            // 7' matches and 'P10, 7' does not.
            bool result = false;

            try
            {
                result = false;
                //查询打印机当前状态
                string printerStatusQuery = "select * from win32_printjob";
                using (ManagementObjectSearcher psearcher = new ManagementObjectSearcher(printerStatusQuery))
                using (ManagementObjectCollection records = psearcher.Get())
                foreach (ManagementObject record in records)
                {
                    string driverName = (string)record.GetPropertyValue("DriverName");
                    string jobname = (string)record.GetPropertyValue("name");

                    // 在此处对特定打印机状态值进行处理
                    if (driverName.Equals(ipOrDomainOrName) && jobname.ToUpper().Contains(devname.ToUpper() + ","))
                    {
                        string jobStatus = (string)record.GetPropertyValue("JobStatus");
                        if (jobStatus == null)
                        {
                            result = false;
                        }
                        else if (jobStatus.Contains("正在打印") || jobStatus.Contains("Printing"))
                        {
                            result = true;
                            break;
                        }
                    }
                }
                return result;
            }
            catch (Exception)
            {
                result = true;
            }
            return result;
        }
        //获取打印机状态
        public static bool get_if_printing(string ipOrDomainOrName, string ipnow)
        {
            // Returns true when any job's printer part starts with ipOrDomainOrName and
            // net_status.get_hostaddress_from_name of that part equals ipnow; job status is not
            // checked. Exceptions, including a job without a Name, return true.
            bool result = false;

            try
            {
                result = false;
                //查询打印机当前状态
                string printerStatusQuery = "select * from win32_printjob";
                using (ManagementObjectSearcher psearcher = new ManagementObjectSearcher(printerStatusQuery))
                using (ManagementObjectCollection records = psearcher.Get())
                foreach (ManagementObject record in records)
                {
                    // Job names are 'printer, id', so the text before the first comma is the
                    // printer name.
                    string jobname = record.Properties["Name"].Value.ToString().Split(',')[0];
                    // 在此处对特定打印机状态值进行处理
                    if (jobname.StartsWith(ipOrDomainOrName) && ipnow.Equals(net_status.get_hostaddress_from_name(jobname)))
                    {
                        result = true;
                        break;
                    }
                }
                return result;
            }
            catch (Exception)
            {
                result = true;
            }
            return result;
        }
        //检查IP地址是否有效
        public static bool check_if_ip(string ip)
        {
            try
            {
                
                Regex reg = new Regex(@"^[0-9]\d*$");
                if (!ip.Contains('.'))
                {
                    return false;
                }
                string[] iparr = ip.Split('.');
                if (4 != iparr.Length)
                    return false;
                if (!reg.IsMatch(iparr[0]))
                    return false;
                if (!reg.IsMatch(iparr[1]))
                    return false;
                if (!reg.IsMatch(iparr[2]))
                    return false;
                if (!reg.IsMatch(iparr[3]))
                    return false;
                // Convert.ToInt16 throws for values above 32767, and the catch turns that into
                // false.
                if (Convert.ToInt16(iparr[0]) > 255 || Convert.ToInt16(iparr[0]) < 0)
                    return false;
                if (Convert.ToInt16(iparr[1]) > 255 || Convert.ToInt16(iparr[1]) < 0)
                    return false;
                if (Convert.ToInt16(iparr[2]) > 255 || Convert.ToInt16(iparr[2]) < 0)
                    return false;
                if (Convert.ToInt16(iparr[3]) > 255 || Convert.ToInt16(iparr[3]) < 0)
                    return false;
                return true;
            }
            catch(Exception){
                // Also covers a null ip, which throws at the first Contains.
                return false;
            }
        }
        //根据dev id 获取driver name
        public static string get_drivername_from_deviceid(string deviceid)
        {
            // Returns the DriverName of the first Win32_Printer whose DeviceID equals deviceid, or
            // an empty string when none matches or the query fails.
            try
            {

                var devname = "";
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Printer where deviceid='" + EscapeWql(deviceid) + "'");
                ManagementObjectCollection printerQuery = searcher.Get();
                List<string> devicelist = func.IniGetDeviceList();
                devname = "";
                foreach (ManagementObject printer in printerQuery)
                {
                    devname = (string)printer.GetPropertyValue("DriverName");
                    break;
                }
                return devname;
            }
            catch (Exception)
            {
                return "";
            }
        }
        //根据dev id获取端口名称（USB000/USB999）
        public static string get_portname_from_deviceid(string deviceid)
        {
            // Same lookup as get_drivername_from_deviceid, but it returns the PortName property.
            try
            {

                var portname = "";
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Printer where deviceid='" + EscapeWql(deviceid) + "'");
                ManagementObjectCollection printerQuery = searcher.Get();
                List<string> devicelist = func.IniGetDeviceList();
                portname = "";
                // The searcher and collection are disposed once the first record has been read.
                using (searcher)
                using (printerQuery)
                foreach (ManagementObject printer in printerQuery)
                {
                    portname = (string)printer.GetPropertyValue("PortName");

                    break;
                }
                return portname;
            }
            catch (Exception)
            {
                return "";
            }
        }
        //从注册表获取子目录
        public static string[] getItemsfromReg(string key)
        {
            // Starts empty, so a missing key (OpenSubKey then returns null and the next call
            // throws) or any access error returns no names instead of throwing.
            string[] value = new string[] { };
            try
            {
                using (RegistryKey delKey = Registry.LocalMachine.OpenSubKey(key))
                {
                    value = delKey.GetSubKeyNames();
                }

            }
            catch (Exception)
            {
                return value;
            }
            return value;
        }
        //检查注册表value是否存在
        public static bool ifExistRegKV(string keyall, string key)
        {
            // Looks for a value name under the HKLM key without regard to case; a missing key or
            // any error gives false.
            try
            {
                bool value = false; string[] valueNames;
                using (RegistryKey delKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyall))
                {
                    valueNames = delKey.GetValueNames();
                }
                for (var i = 0; i < valueNames.Length; i++)
                {
                    if (valueNames[i].ToUpper().Equals(key.ToUpper()))
                    {
                        value = true;

                        // Pushing i past the end stops the loop at the first match.
                        i = valueNames.Length + 2;
                    }
                }
                return value;
            }
            catch (Exception)
            {
                return false;
            }
        }
        //根据USB端口获取设备路径
        public static string get_devpath_from_usbport(string usbport)
        {
            // Searches the device subkeys under AppState.reg_usb_printer_folder for the printer on
            // usbport and returns that subkey's DeviceInstance value. An empty string means no
            // match or an error.
            try
            {
                string value = "";
                string[] subkeys = getItemsfromReg(AppState.reg_usb_printer_folder);
                string portname = "";
                if (subkeys.Length > 0)
                {
                    for (var i = 0; i < subkeys.Length; i++)
                    {
                        // Only subkeys whose names contain both "PID_" and "VID_" followed by the
                        // DP_MP_3025DNW values are checked.
                        if (subkeys[i].ToUpper().Contains("PID_" + DP_MP_3025DNW.dev_pid) && subkeys[i].ToUpper().Contains("VID_" + DP_MP_3025DNW.dev_vid))
                        {
                            // The port number value lives in the Device Parameters key below the
                            // '#' child of each device subkey.
                            var uri = AppState.reg_usb_printer_folder + subkeys[i] + "\\#\\Device Parameters";
                            if (ifExistRegKV(uri, AppState.reg_usb_printer_port))
                            {
                                // The stored number is formatted in the USBnnn port style, so 1
                                // becomes USB001 and 12 becomes USB012, and then compared with
                                // usbport without regard to case. A non-numeric or empty value
                                // throws, and the method returns an empty string.
                                portname = string.Format("USB{0:D3}", Convert.ToInt16(getValuefromReg(uri, AppState.reg_usb_printer_port)));
                                if (portname.ToUpper().Equals(usbport.ToUpper()))
                                {
                                    value = getValuefromReg(AppState.reg_usb_printer_folder + subkeys[i], "DeviceInstance");
                                    // Moves i past the end so the first matching port ends the
                                    // search.
                                    i = subkeys.Length + 3;
                                }
                            }
                        }
                    }
                }
                return value;
            }
            catch (Exception)
            {
                return "";
            }
        }
        //获取驱动绑定到的端口
        public static List<string> get_printers_installed()
        {
            // Makes up to two attempts. A COMException waits two seconds and tries again, while
            // any other exception stops at once. Only printers whose DriverName is enabled in the
            // DeviceList section of dev.ini are listed.
            int maxAttempts = 2; // 最大尝试次数
            int attempt = 0;
            List<string> list_printers = new List<string>();
            while (attempt < maxAttempts)
            {
                try
                {
                    var devname = "";
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Printer");
                    ManagementObjectCollection printerQuery = searcher.Get();
                    List<string> devicelist = func.IniGetDeviceList();
                    foreach (ManagementObject printer in printerQuery)
                    {

                        devname = (string)printer.GetPropertyValue("DriverName");

                        var portname = (string)printer.GetPropertyValue("portName");
                        var deviceid = (string)printer.GetPropertyValue("deviceid");
                        string printerName = null;
                        Console.WriteLine("DriverName: {0}", devname);
                        Console.WriteLine("portName: {0}", portname);

                        if (!String.IsNullOrEmpty(devname))
                        {

                            // Printers whose driver name is empty or not enabled are skipped.
                            if (devicelist.Contains(devname))
                            {
                                if (portname.Contains("USB"))
                                {
                                    Console.WriteLine("USB: {0}", portname);
                                    Console.WriteLine("Name: {0}", devname);
                                    printerName = deviceid + "(USB)";
                                }

                                else if (portname.StartsWith("TE") || check_if_ip(portname))
                                {
                                    Console.WriteLine("NET: {0}", portname);
                                    Console.WriteLine("Name: {0}", devname);
                                    // 检查网络打印机
                                    //通过WIFI方式连接同款打印机
                                    printerName = devname + "(" + portname + ")";
                                }

                                else
                                {
                                    Console.WriteLine("WLAN: {0}", portname);
                                    Console.WriteLine("Name: {0}", devname);
                                    printerName = devname + "(" + portname + ")";
                                }
                                Console.WriteLine("printerName: {0}", printerName);
                                list_printers.Add(printerName);
                            }
                        }
                    }
                    // Returns from the first attempt that completes the loop.
                    return list_printers;
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    Thread.Sleep(2000);
                    attempt++;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Exception: " + ex.Message);
                    // 其他异常处理
                    break;
                }
            }
            // Reached after two COM failures or after another exception; the list holds whatever
            // entries were added before the failure.
            return list_printers;
        }
        //从注册表获取子项的值
        public static string getValuefromReg(string key, string subkey)
        {
            // Returns the value's text form. A missing key or value makes the call throw, and the
            // method returns an empty string.
            try
            {
                using (RegistryKey delKey = Registry.LocalMachine.OpenSubKey(key))
                {
                    return delKey.GetValue(subkey).ToString();
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
        //搜寻连接到网络的打印机设备
        public static List<string> get_printers_connected_net()
        {
            try
            {
                // Gives null when no network is available, when no local IPv4 address is found, or
                // when the search fails.
                return dev_search_mDNS();
            }
            catch (Exception ex)
            {
                AppState.show_msg("printers.cs\r\nget_printers_connected_net\r\n" + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Shared result buffer that sendMymDNSFrame fills in pairs: a device name followed by the
        /// IP address that answered. dev_search_mDNS clears it before each search, so two searches
        /// at the same time would mix their results.
        /// </summary>
        public static List<string> mdns = new List<string>();
        //检查本机网络接口发送广播获取局域网内设备
        public static List<string> dev_search_mDNS()
        {
            List<string> list_printers = new List<string> { };
            try
            {
                //检查网络是否连接
                if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
                {
                    return null;
                }
                // A query is sent from each local IPv4 address in turn, and each one waits for its
                // replies before the next starts.
                List<string> local_ips = getMyIPmsgFormDNS();
                // A null list from getMyIPmsgFormDNS throws here and ends in the catch, which also
                // returns null.
                if (local_ips.Count == 0)
                {
                    return null;
                }

                List<string> printers = new List<string> { };
                List<string> printersip = new List<string> { };
                int msgcount = local_ips.Count;
                mdns.Clear();
                for (int i = 0; i < msgcount; i++)
                {
                    sendMymDNSFrame(local_ips[i]);
                }
                for (int i = 0; i < mdns.Count - 1; i = i + 2)
                {
                    list_printers.Add(mdns[i] + "(" + mdns[i + 1] + ")");
                }
                return list_printers;
            }
            catch (Exception ex)
            {
                AppState.show_msg("mdns devsearch error:" + ex.Message);
                return null;
            }
        }
        //发送广播
        public static void sendMymDNSFrame(string ipnow)
        {
            // Sends one mDNS query to the multicast group on port 5353 from the local address
            // ipnow. It then reads replies on the same socket and adds matching device names with
            // their sender addresses to mdns.
            Socket mySender = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            IPEndPoint target = new IPEndPoint(IPAddress.Parse("224.0.0.251"), 5353);

            // Binding to ipnow selects the interface the query leaves from. Because of the fixed
            // source port 52684, two calls for the same address cannot be bound at the same time.
            mySender.Bind(new IPEndPoint(IPAddress.Parse(ipnow), 52684));





            // The message is a twelve-byte header of six two-byte fields, followed by the fixed
            // question bytes below.
            List<byte> msg = new List<byte>();
            //transaction ID
           msg.AddRange(new byte[] { 0x00, 0x00 });
            //双字节的标识  
          msg.AddRange(new byte[] { 0x01, 0x00 });

            msg.AddRange(new byte[] { 0x00, 0x01 });//问题数
            msg.AddRange(new byte[] { 0x00, 0x00 });//资源记录的数量
            msg.AddRange(new byte[] { 0x00, 0x00 });
            msg.AddRange(new byte[] { 0x00, 0x00 });



            //标准内容
            msg.AddRange(new byte[] { 0x0f, 0x5f, 0x70, 0x64, 0x6c, 0x2d, 0x64, 0x61, 0x74, 0x61, 0x73, 0x74, 0x72, 0x65, 0x61, 0x6d, 0x04,
                                                                              0x5f, 0x74, 0x63, 0x70, 0x05, 0x6c, 0x6f, 0x63, 0x61, 0x6c, 0x00, 0x00, 0x0c, 0x80, 0x01 });

            // A reply longer than 2048 bytes does not fit the buffer; ReceiveFrom then throws,
            // which ends collection.
            byte[] data = new byte[2048];
            EndPoint tempRemoteEP = new IPEndPoint(IPAddress.Any, 0);
            // Each receive waits at most one second. A timeout throws a SocketException that
            // leaves the loop, so collection stops at the first second with no reply.
            mySender.ReceiveTimeout = 1000; // 设置超时时间为1000毫秒（1秒）

            //发送数据，发现器接收到的数据，就是这个内容

            mySender.Blocking = true;

            mySender.SendTo(msg.ToArray(), target);
            Console.WriteLine("from " + ipnow + " send mDNS to");
            // At most 30 datagrams are read per call.
            int t = 30;

            int len = 0;
            try
            {
                while (t > 0)
                {
                    Console.WriteLine("start recv " + t.ToString());
                    t--;
                    
                    len = mySender.ReceiveFrom(data, ref tempRemoteEP);
                    // Datagrams of ten bytes or fewer are ignored; longer ones are searched as
                    // ASCII text for the name of any enabled device.
                    if (len > 10)
                    {
                        Console.WriteLine("recv len is "+ len.ToString() + " and 1st is "+ data[0].ToString()+ " 2nd is " + data[1].ToString()+ " 3rd is " + data[2].ToString());

                        // The IPv4 sender endpoint prints as address:port, so the text before the
                        // colon is the address.
                        var ip2 = tempRemoteEP.ToString().Split(':')[0];
                        // The enabled device list is read again from dev.ini for each reply.
                        List<string> dn = func.IniGetDeviceList();
                        string devFromNet = System.Text.Encoding.ASCII.GetString(data, 0, len);
                        foreach (var n in dn)
                        {
                            // Only the first enabled name found in a reply is recorded, so each
                            // reply adds one pair or none.
                            if (devFromNet.Contains(n))
                            {
                                mdns.Add(n);
                                mdns.Add(ip2);
                                break;
                            }
                        }
                    }
                    Thread.Sleep(1);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("recv nothing try-catch: ex is " + ex.Message);
            }
            finally
            {
                // Dispose runs whatever happened in the loop, including a timeout.
                if (mySender.Connected)
                {
                    mySender.Disconnect(true);
                }
                mySender.Dispose();

                Console.WriteLine("recv end");
            }
        }
        /**
         * 获取本机局域网网段
         * **/
        public static List<string> getMyIPmsgFormDNS()
        {
            // Collects the IPv4 unicast addresses of local interfaces that also appear among the
            // addresses DNS returns for this host's name, so addresses not returned for the host
            // name are left out. An error on any interface makes the whole method return null.
            List<string> return_members = new List<string> { };
            IPHostEntry hostInfo = Dns.GetHostEntry(Dns.GetHostName());
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            //获取IPV4地址
            IPAddress[] ipSet = Dns.GetHostAddresses(Dns.GetHostName());


            foreach (NetworkInterface networkInterface in networkInterfaces)
            {
                try
                {
                    IPInterfaceProperties ipInterfaceProperties = networkInterface.GetIPProperties();
                    if (ipInterfaceProperties.UnicastAddresses.Count > 0)
                    {
                        int ni = ipInterfaceProperties.UnicastAddresses.Count;
                        for (int d = 0; d < ni; d++)
                        {
                            UnicastIPAddressInformation ipAddressInformation = ipInterfaceProperties.UnicastAddresses[d];
                            //如果IP在本机地址列表
                            if (ipAddressInformation.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                if (ipSet.Contains(ipAddressInformation.Address))
                                {
                                    return_members.Add(ipAddressInformation.Address.ToString());
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("getMyIPmsgFormDNS error, Exception: " + ex.Message);
                    // 其他异常处理
                    return null;
                }

            }
            return return_members;
        }








        //打印机状态代码
        public static string[] get_status_text(string getmsg, int langind)
        {
            // Reads a status code's text from the language file chosen by langind: 0, 1 and 2
            // select RES_CN.DAT, RES_ENG.DAT and RES_ID.DAT. Any other index leaves the path
            // without a .DAT name, so the method throws and falls to the 4444 fallback.
            string apath = System.Windows.Forms.Application.StartupPath + "\\";

            switch (langind)
            {
                case 0: apath += "RES_CN.DAT"; break;
                case 1: apath += "RES_ENG.DAT"; break;
                case 2: apath += "RES_ID.DAT"; break;
            }
            try
            {
                if (apath.EndsWith(".DAT"))
                {
                    StringBuilder getstr = new StringBuilder(255 * 10);
                    string[] re = new string[3];
                    // STATUS_TITLE returns a single-element array read from the COMMON section.
                    if (getmsg.Equals("STATUS_TITLE"))
                    {

                        GetPrivateProfileString("COMMON", getmsg, "", getstr, 255 * 10, apath);
                        re = new string[] { getstr.ToString() };
                    }
                    else
                    {
                        re = new string[3];
                        // Text after a comma is dropped, so a code such as 1001,extra is looked up
                        // as 1001.
                        if (getmsg.Contains(','))
                        {
                            getmsg = getmsg.Split(',')[0];
                        }
                        GetPrivateProfileString("FW_MSG", getmsg, "", getstr, 255 * 10, apath);

                        // A found entry is split at '-': the value 'Paper out-Load paper' gives
                        // [code, 'Paper out', 'Load paper']. An entry with no '-' throws at the
                        // second part and takes the fallback, and an unknown code gives 9999 with
                        // empty texts.
                        if (getstr.ToString().Length > 0)
                        {
                            re[0] = getmsg;
                            re[1] = getstr.ToString().Split('-')[0];
                            re[2] = getstr.ToString().Split('-')[1];
                        } else
                        {
                            re[0] = "9999";
                            re[1] = "";
                            re[2] = "";
                        }
                    }
                    return re;
                }
                else
                {
                    throw new Exception("Lost DAT File!");
                }
            }
            catch (Exception)
            {
                // Any failure returns the text stored under FW_MSG key 4444, with empty texts
                // when there is no language file to read it from.
                string[] re = new string[3];
                StringBuilder getstr = new StringBuilder(255 * 10);
                GetPrivateProfileString("FW_MSG", "4444", "", getstr, 255 * 10, apath);
                re[0] = "4444";
                re[1] = getstr.ToString().Split('-')[0];
                // Appending '-' guarantees a second part, so a stored value without '-' gives an
                // empty second text instead of throwing.
                re[2] = (getstr.ToString() + "-").Split('-')[1];
                return re;
            }
        }
        //获取客户端语言
        public static string get_Language()
        {
            // Returns the text stored by set_Language, which is the index plus one, or an empty
            // string when it is unset.
            return func.IniReadConfValue("Language", "monitor");
        }
        //设置客户端的语言
        public static void set_Language(int lan)
        {
            // Stores the index plus one, so index 0 is saved as 1.
            string languagenow = (lan + 1).ToString();
            func.IniWriteConfValue("Language", "monitor", languagenow);
        }
        //获取设备sleep mode,sleep模式支持监测状态并设置联动设备睡眠，非sleep模式检测到连接字段则固定打开状态
        public static bool get_sleep_mode_from_name(string name)
        {
            // Only the exact text 1 in the device's section enables sleep mode; a missing key
            // reads as empty and gives false.
            string type1 = func.IniReadConfValue(name, "sleep_mode");
            if (type1.Equals("1"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        //获取设备License内容
        public static bool get_if_lx_from_name(string name)
        {
            // The device_lx key follows the same rule: only 1 gives true.
            string type1 = func.IniReadConfValue(name, "device_lx");
            if (type1.Equals("1"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

    }

    /// <summary>
    /// Static values shared across the program; printers reads and writes them from WMI event, UDP
    /// and task threads without locking.
    /// </summary>
    class AppState
    {
        /// <summary>
        /// Shows msg in a message box only while show_ex_msg is true.
        /// </summary>
        public static void show_msg(string msg)
        {
            if (show_ex_msg)
            {
                MessageBox.Show(msg);
            }
        }
        public static int lanIndex = 0;
        public static string device_Name = "";
        public static string SYDALIA_VID = "356C";
        public static bool show_ex_msg = true;
        public static List<string> vid_pid = new List<string> { };
        /// <summary>
        /// printers clears this whenever it sees print activity or an idle report, and it never
        /// sets it to true.
        /// </summary>
        public static bool SleepStatus = false;
        public static bool usbReset= false;
        public static string status = "";
        public static string status_Code = "";
        public static string drum = "0";

        public static int initeTime = 0;
        public static bool SleepMode = false;
        public static bool deviceLX = false;
        public static string hotspot_ip = "192.167.137.2";

        /// <summary>
        /// Ends with a backslash so a device subkey name can be appended directly to form a full
        /// HKLM path.
        /// </summary>
        public static string reg_usb_printer_folder = "SYSTEM\\CurrentControlSet\\Control\\DeviceClasses\\{28d78fad-5a12-11d1-ae5b-0000f803a8c2}\\";
        /// <summary>
        /// Name of the registry value read under each device's Device Parameters key to get its
        /// port number.
        /// </summary>
        public static string reg_usb_printer_port = "Port Number";
    }

    /// <summary>
    /// INI helpers for dev.ini in the program's startup folder. Every call rebuilds the full path,
    /// so changing confpath redirects later reads and writes.
    /// </summary>
    public class func
    {
        /// <summary>
        /// Relative name, combined with Application.StartupPath on each call.
        /// </summary>
        public static string confpath = "dev.ini";//默认配置文件
        //写INI配置文件
        [DllImport("kernel32")]
        static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        /// <summary>
        /// Byte-buffer form of the same call, used to receive a list of key names separated by zero
        /// bytes.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, byte[] lpReturnedString, uint nSize, string lpFileName);

        // 定义方法，通过路径设置配置文件写入值
        public static void IniWriteConfValue(string Section, string Key, string Value)
        {
            // Writes Value under Key in Section; the Windows call creates the file, section or key
            // when it is absent.
            string confpathnow = System.Windows.Forms.Application.StartupPath + "\\" + confpath;

            //在指定节下指定字段 写入值
            WritePrivateProfileString(Section, Key, Value, confpathnow);
        }
        // 通过路径取值
        public static string IniReadConfValue(string Section, string Key)
        {
            string confpathnow = System.Windows.Forms.Application.StartupPath + "\\" + confpath;

            // Values are cut at the 2550-character buffer, and a missing key returns the empty
            // default.
            StringBuilder temp = new StringBuilder(255 * 10);
            GetPrivateProfileString(Section, Key, "", temp, 255 * 10, confpathnow);
            return temp.ToString();
        }
        // 通过路径获取文件内容
        public static List<string> IniGetDeviceList()
        {

            List<string> devmsg = new List<string> { };
            List<string> devicelist = new List<string> { };

            string confpathnow = System.Windows.Forms.Application.StartupPath + "\\" + confpath;

            byte[] buf = new byte[2550];
            // A null key asks Windows for all key names in the section, returned as
            // zero-terminated strings with an extra zero at the end, and rec counts the bytes
            // copied. Names beyond the 2550-byte buffer are cut off.
            int rec = GetPrivateProfileString("DeviceList", null, null, buf, (uint)buf.Length, confpathnow);

            int nameStart = 0;
            // nameStart marks where the current name starts. A zero with i == nameStart is the empty string that
            // closes the list. For example "A\0B\0\0" gives "A" and "B".
            for (int i = 0; i < rec; i++)
            {
                if (buf[i] == 0)
                {
                    if (i == nameStart)
                    {
                        break;
                    }
                    else
                    {
                        // Names are decoded with the system's default ANSI code page, which
                        // matches the ANSI form of the call.
                        string keyName = System.Text.Encoding.Default.GetString(buf, nameStart, i - nameStart);
                        devmsg.Add(keyName);
                        nameStart = i + 1;
                    }
                }
            }
            foreach (var devname in devmsg)
            {
                StringBuilder temp = new StringBuilder(255);
                GetPrivateProfileString("DeviceList", devname, "", temp, temp.Capacity, confpathnow);
                // Only keys whose value is exactly 1 count as enabled; for DeviceList entries A=1
                // and B=0 the list is just A.
                if (temp.ToString() == "1")
                {
                    devicelist.Add(devname);
                }
            }
            return devicelist;
        }
    }
}
