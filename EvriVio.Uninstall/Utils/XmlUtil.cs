/*
 * Helpers the uninstaller uses during removal: XML object serialization, the BugToWeb report
 * record that Proxy sends, working-set trimming, and registry and shortcut cleanup. Register reads
 * values (the .NET release, the install directory, the Windows machine GUID). It also deletes the
 * uninstall entry, the class key under HKEY_CLASSES_ROOT and the autostart values. Most of its
 * methods catch their own exceptions and return an empty string or log instead of throwing.
 * ShortcutLnk removes desktop and Start menu shortcuts for the current user and for all users. The
 * enums give the levels and categories passed along with reports.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace EvriVio.Uninstall.Utils
{
    public class XmlUtil
    {
        /// <summary>
        /// 直接将 XMl字符串反序列化为对象
        /// </summary>
        /// <param name="type">对象类型</param>
        /// <param name="xml">XMl字符串</param>
        /// <returns></returns>
        public static object Deserialize(Type type, string xml)
        {
            // Any failure, whether malformed XML or a type XmlSerializer cannot handle, returns
            // null instead of throwing.
            try
            {
                using (StringReader sr = new StringReader(xml))
                {
                    XmlSerializer xmldes = new XmlSerializer(type);
                    return xmldes.Deserialize(sr);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 将XML流反序列化为对象
        /// </summary>
        /// <param name="type">对象类型</param>
        /// <param name="stream">XML流</param>
        /// <returns>反序列化产生的对象</returns>
        public static object Deserialize(Type type, Stream stream)
        {
            // Unlike the string overload, errors propagate here, and the stream is left open for
            // the caller to dispose.
            XmlSerializer xmldes = new XmlSerializer(type);
            return xmldes.Deserialize(stream);
        }

        /// <summary>
        /// 将一个对象序列化为XML字符串
        /// </summary>
        /// <param name="type">对象类型</param>
        /// <param name="obj">要序列化的对象</param>
        /// <returns>序列化产生的XML字符串</returns>
        public static string Serializer(Type type, object obj)
        {
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream, System.Text.Encoding.GetEncoding("UTF-8"));
            XmlSerializer xmlser = new XmlSerializer(type);
            try
            {
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding
                // its default xsi and xsd declarations to the root element.
                ns.Add("", "");

                xmlser.Serialize(writer, obj, ns);

            }
            catch (InvalidOperationException)
            {
                throw;
            }

            // Rewinds the memory stream so reading starts at the beginning of the written XML;
            // otherwise ReadToEnd would start at the end and return nothing.
            stream.Position = 0;

            // The writer's UTF-8 encoding emits a byte order mark, and StreamReader detects and
            // drops it, so the returned string does not start with that character.
            StreamReader r = new StreamReader(stream);

            string ret = r.ReadToEnd();

            r.Dispose();
            stream.Dispose();

            return ret;
        }
    }

    /// <summary>
    /// Holds one error report. The constructor fills it, and Proxy.BugFeedback and BugFeedbackSls
    /// read it field by field into their payloads.
    /// </summary>
    public class BugToWeb
    {
        public string Token { get; set; }
        public string ExceptionMessage { get; set; }
        public string ErrorTag { get; set; }
        public string Module { get; set; }
        public ErrorLevel ErrorLevel { get; set; }
        public string RequestContent { get; set; }
        public string ResponseContent { get; set; }
        public string ReplaceSoftName { get; set; }
        public string ReplaceSoftVersion { get; set; }
        public string OtherInfo { get; set; } = "";
        public BugToWeb(string token, string error_info, string error_tag, string module, ErrorLevel errorLevel, string request_content = "", string response_content = "", string replaceSoftName = "", string replaceSoftVersion = "")
        {
            Token = token;
            ExceptionMessage = error_info;
            ErrorTag = error_tag;
            Module = module;
            ErrorLevel = errorLevel;
            RequestContent = request_content;
            ResponseContent = response_content;
            ReplaceSoftName = replaceSoftName;
            ReplaceSoftVersion = replaceSoftVersion;
            // Replaces the empty default, so every report carries total memory and the .NET
            // release text. Each construction queries the hardware and the registry again.
            OtherInfo = "Memory:" + HardwareVersion.GetTotalPhysicalMemory() + "  DonetVersion:" + Register.Get45PlusFromRegistry();
        }
    }
    /// <summary>
    /// 声明内存清理类
    /// </summary>
    class MemoryGC
    {
        /// <summary>
        /// 指定内存清理接口
        /// </summary>
        /// <param name="process"></param>
        /// <param name="minSize"></param>
        /// <param name="maxSize"></param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize")]
        public static extern int SetProcessWorkingSetSize(IntPtr process, IntPtr minSize, IntPtr maxSize);

        /// <summary>
        /// Collects the managed heap and waits for finalizers before trimming, so memory freed by
        /// finalizers is released first.
        /// </summary>
        public static void ClearMemory()
        {
            // 清理托管堆
            GC.Collect();
            // 等待终结器队列清理完毕
            GC.WaitForPendingFinalizers();
            // 压缩工作集，将不常用的内存压缩分页，是工作集降低
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // Passing -1 for both sizes asks Windows to remove as many pages as possible from
                // the working set; the pages move out of physical memory rather than being freed.
                SetProcessWorkingSetSize(System.Diagnostics.Process.GetCurrentProcess().Handle, (IntPtr)(-1), (IntPtr)(-1));
            }
        }
    }

    public class Register
    {
        //store path
        private const string uacpath = @"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers";
        private const string iePath = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
        private const string designSoftwarePath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths";
        private const string donetsubkey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\";
        private const string webpath = @"EvriVio\\shell\\open\\command";
        private const string webbasekey = @"EvriVio";
        private const string installPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\字加";
        /// <summary>
        /// On 64-bit Windows the uninstall entry is read and deleted under this WOW6432Node path,
        /// where the registry redirects 32-bit writes; on 32-bit Windows installPath is used.
        /// </summary>
        private const string installPathFor32 = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\字加";
        private const string bootupPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string bootupPathForWin10 = @"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\Run";
        private const string uniqueCodePath = @"SOFTWARE\Microsoft\Cryptography";


        #region 获取.net版本

        /// <summary>
        /// .net版本信息
        /// </summary>
        /// <returns></returns>
        internal static string Get45PlusFromRegistry()
        {
            try
            {
                // Opens the 32-bit view explicitly, so the same key is read whatever the bitness
                // of the process. Release is a DWORD, so the int cast holds. A missing key or
                // value gives the not-detected text, and any exception gives an empty string.
                using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(donetsubkey))
                {
                    if (ndpKey != null && ndpKey.GetValue("Release") != null)
                    {
                        return ".NET Framework Version: " + CheckFor45PlusVersion((int)ndpKey.GetValue("Release"));
                    }
                    else
                    {
                        return ".NET Framework Version 4.5 or later is not detected.";
                    }
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 检查.net版本
        /// </summary>
        /// <param name="releaseKey"></param>
        /// <returns></returns>
        internal static string CheckFor45PlusVersion(int releaseKey)
        {
            // Thresholds run from newest down and the first match wins: Release 461814 is below
            // 528040 but at least 461808, so it gives 4.7.2.
            if (releaseKey >= 528040)
                return "4.8 or later";
            if (releaseKey >= 461808)
                return "4.7.2";
            if (releaseKey >= 461308)
                return "4.7.1";
            if (releaseKey >= 460798)
                return "4.7";
            if (releaseKey >= 394802)
                return "4.6.2";
            if (releaseKey >= 394254)
                return "4.6.1";
            if (releaseKey >= 393295)
                return "4.6";
            if (releaseKey >= 379893)
                return "4.5.2";
            if (releaseKey >= 378675)
                return "4.5.1";
            if (releaseKey >= 378389)
                return "4.5";
            // This code should never execute. A non-null release key should mean
            // that 4.5 or later is installed.
            return "No 4.5 or later version detected";
        }

        #endregion


        #region 删除字助手注册表

        public Register()
        {
        }

        /// <summary>
        /// 删除注册表信息
        /// </summary>
        internal static void DeleteWebKeyFromRegister()
        {
            try
            {
                // Removes the class key with its whole shell\open\command subtree.
                // DeleteSubKeyTree throws when the key is missing or access is denied, and both
                // cases are ignored.
                Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree(webbasekey);
            }
            catch (Exception) { }

        }

        /// <summary>
        /// 注册表卸载信息删除
        /// </summary>
        internal static void DeleteInstallFromRegister()
        {
            bool is64Windows = Environment.Is64BitOperatingSystem;
            string path = installPath;
            if (is64Windows)
                path = installPathFor32;
            try
            {
                // The existence check is needed because DeleteSubKeyTree throws on a missing key;
                // other failures, such as denied access, are logged instead of thrown.
                RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path);
                if (key == null)
                    return;
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(path);
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "安装注册删除错误", "卸载程序", ErrorLevel.Error, "", "");
            }
        }
        /// <summary>
        /// 获取卸载注册表信息的内容
        /// </summary>
        /// <returns></returns>
        internal static string GetInstalledDirectory()
        {
            bool is64Windows = Environment.Is64BitOperatingSystem;
            string path = installPath;
            if (is64Windows)
                path = installPathFor32;
            try
            {
                RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path);
                if (key == null)
                    return "";
                object obj = key.GetValue("UninstallString");
                if (obj == null)
                    return "";
                return Path.GetDirectoryName(obj.ToString());
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "安装注册查询错误", "卸载程序", ErrorLevel.Error, "", "");
                return "";
            }
        }
        /// <summary>
        /// 删除开机自启注册表内容
        /// </summary>
        internal static void DeleteBootupFromRegister()
        {
            try
            {
                // CreateSubKey opens the key or creates it when absent. A value is deleted only
                // when present, because DeleteValue throws for a missing name.
                RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(bootupPath);
                if (key.GetValue(webbasekey) != null)
                    key.DeleteValue(webbasekey);

                RegistryKey key1 = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(bootupPathForWin10);
                if (key1 != null)
                {
                    if (key1.GetValue(webbasekey) != null)
                        key1.DeleteValue(webbasekey);

                }
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "开机自启删除错误", "卸载程序", ErrorLevel.Warn, "", "");
            }

            // A separate try block, so a failure with the first value name still lets the Electron
            // autostart values be removed.
            try
            {
                RegistryKey electronkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(bootupPath);
                if (electronkey.GetValue("electron.app.字加") != null)
                    electronkey.DeleteValue("electron.app.字加");

                RegistryKey electronkey1 = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(bootupPathForWin10);
                if (electronkey1 != null)
                {
                    if (electronkey1.GetValue("electron.app.字加") != null)
                        electronkey1.DeleteValue("electron.app.字加");

                }

            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(ex.ToString(), "Electron开机自启删除错误", "卸载程序", ErrorLevel.Warn, "", "");
            }

        }
        #endregion

        #region 唯一标识码获取
        /// <summary>
        /// Windows系统的机器唯一标识获取
        /// </summary>
        /// <returns></returns>
        internal static string GetWindowsMachineGuid()
        {
            try
            {
                bool is64Windows = Environment.Is64BitOperatingSystem;
                RegistryKey hklm;
                // On 64-bit Windows the 64-bit view is opened explicitly, so even a 32-bit process
                // reads the real Cryptography key rather than the redirected 32-bit view.
                if (is64Windows)
                    hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                else
                    hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

                // If the key is missing, key is null and GetValue throws; the catch turns that
                // into an empty string.
                RegistryKey key = hklm.OpenSubKey(uniqueCodePath);
                object obj = key.GetValue("MachineGuid");
                if (obj != null)
                    return obj.ToString();

                return "";
            }
            catch
            {
                return "";
            }
        }
        #endregion
    }

    internal class ShortcutLnk
    {
        #region 普通快捷方式操作

        public static void DeleteShortcutOnDesktop(string shortcutName)
        {
            // The .lnk extension is appended unless it is already there in any letter case, so
            // "App" and "App.LNK" both work.
            if (!shortcutName.ToLower().EndsWith(".lnk")) shortcutName += ".lnk";
            string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            if (string.IsNullOrEmpty(desktopPath)) return;
            FileInfo desktopLnk = new FileInfo(Path.Combine(desktopPath, shortcutName));
            // FileInfo.Delete does nothing when the file does not exist, so a missing shortcut is
            // not an error. An empty desktop path returns before the all-users desktop is tried.
            desktopLnk.Delete();
            string commonDesktopPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
            if (string.IsNullOrEmpty(commonDesktopPath)) return;
            FileInfo commonDesktopLnk = new FileInfo(Path.Combine(commonDesktopPath, shortcutName));
            commonDesktopLnk.Delete();
        }

        public static void DeleteShortcutOnStartMenu(string shortcutName)
        {
            if (!shortcutName.ToLower().EndsWith(".lnk")) shortcutName += ".lnk";
            string programsPath = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
            if (string.IsNullOrEmpty(programsPath)) return;
            FileInfo programsLnk = new FileInfo(Path.Combine(programsPath, shortcutName));
            programsLnk.Delete();
            string commonProgramsPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms);
            if (string.IsNullOrEmpty(commonProgramsPath)) return;
            // The product's folder in the all-users Programs menu is deleted recursively with all
            // its contents before the loose shortcut there is removed.
            string ziztPath = Path.Combine(commonProgramsPath, "字加");
            if (Directory.Exists(ziztPath))
            {
                Directory.Delete(ziztPath, true);
            }
            FileInfo commonProgramsLnk = new FileInfo(Path.Combine(commonProgramsPath, shortcutName));
            commonProgramsLnk.Delete();
        }

        #endregion

    }

    public enum ErrorLevel
    {
        /// <summary>
        /// Proxy sends the lowercased name of this value in the clientError lever field (error,
        /// warn or info), not its number.
        /// </summary>
        Error = 0, Warn = 1, Info = 2
    }

    public enum LogType
    {
        Error = 0,
        Behavior = 1
    }

    public enum InfoBehavior
    {
        Default, OpenClient, Login, Logout, CloseClient, FontDownload, FontReplace, FontReplaceBySystem, FontCollect, SearchByKeyword, SearchByCondition, Aggregation
    }
}
