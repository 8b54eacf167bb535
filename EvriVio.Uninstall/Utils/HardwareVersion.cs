/*
 * Gathers machine details, mostly through one WMI helper that reads the first instance of a class
 * and turns every failure into an empty string; the MAC comes from the network adapter list and
 * the OS version from the runtime.
 */
using System;
using System.Management;
using System.Net.NetworkInformation;

namespace EvriVio.Uninstall.Utils
{
    /// <summary>
    /// 机器信息，用于机器码和错误上报。没有 WMI 的机器得到空值。
    /// </summary>
    public static class HardwareVersion
    {
        /// <summary>
        /// 第一块硬盘的 PNPDeviceID，读不到时为 "unknow"
        /// </summary>
        public static string GetDiskDrivePNPDeviceID()
        {
            string id = GetWmiValue("Win32_DiskDrive", "PNPDeviceID");
            // Only the disk ID swaps an empty result for "unknow"; the other WMI getters pass ""
            // straight through.
            return string.IsNullOrEmpty(id) ? "unknow" : id;
        }

        /// <summary>
        /// 主板序列号
        /// </summary>
        public static string GetMotherboardNumber()
        {
            return GetWmiValue("Win32_BaseBoard", "SerialNumber");
        }

        public static string GetUUID()
        {
            return GetWmiValue("Win32_ComputerSystemProduct", "UUID");
        }

        public static string GetTotalPhysicalMemory()
        {
            return GetWmiValue("Win32_ComputerSystem", "TotalPhysicalMemory");
        }

        /// <summary>
        /// 第一块已启用的非回环网卡的 mac 地址
        /// </summary>
        public static string GetMacByNetworkInterface()
        {
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Adapters are checked in the order the system lists them; the first that is up
                // and not loopback wins, and its address comes back as hex digits with no
                // separators.
                if (adapter.OperationalStatus == OperationalStatus.Up && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    return adapter.GetPhysicalAddress().ToString();
            }
            return "";
        }

        public static string GetSystemVersion()
        {
            return Environment.OSVersion.ToString();
        }

        /// <summary>
        /// WMI 类第一个实例的属性值，读不到时为 ""
        /// </summary>
        private static string GetWmiValue(string wmiClass, string property)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT " + property + " FROM " + wmiClass))
                {
                    // The loop returns on the first instance, so only one is ever read; no
                    // instances, a null property or any exception from WMI all end in "".
                    foreach (ManagementObject item in searcher.Get())
                    {
                        object value = item[property];
                        return value == null ? "" : value.ToString().Trim();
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
