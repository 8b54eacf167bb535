/*
 * Bootstraps the setup program. The constructor lets dependent DLLs load from resources embedded
 * in this assembly. The startup handler then does three things: it installs a last-chance error
 * handler, hands off to an already running copy, and asks for .NET 4.5 when the registry check
 * fails. Static members hold shared settings and the download links that other windows read. When
 * a second copy starts, HandleRunningInstance walks top-level windows with a known title through
 * the private FindWindow helper until one belongs to the running process, then restores that
 * window and brings it to the front.
 */
using EvriVio.Uninstall.Service;
using EvriVio.Uninstall.Utils;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace EvriVio.Setup
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            // Hooked in the constructor so it is in place before any code touches a type from an
            // assembly the runtime cannot locate on its own.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
        }

        /// <summary>
        /// Owner for the custom dialogs; they open unowned while this is null.
        /// </summary>
        public static Window ActiveWindow { get; set; }

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Only the simple name is used, so "Newtonsoft.Json, Version=..." maps to the resource
            // "EvriVio.Setup.Newtonsoft.Json.dll".
            string assemblyFile = "EvriVio.Setup." + new AssemblyName(args.Name).Name + ".dll";
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(assemblyFile))
            {
                // A null stream means there is no such embedded resource; returning null lets the
                // runtime report the load failure as usual.
                if (stream == null)
                    return null;
                byte[] data = new byte[stream.Length];
                stream.Read(data, 0, data.Length);
                return Assembly.Load(data);
            }
        }

        /// <summary>
        /// 统一的域名声明位置
        /// </summary>
        internal static string BaseUrl = "https://nzk.fontvendor.example";
        internal static readonly string SourceType = "zentelin";

        /// <summary>
        /// 是否为electron版本，会影响到很多数据和统计的基础
        /// </summary>
        internal static bool IsElectronVersion = true;

        /// <summary>
        /// 是否为3.0以前的.NET版本字加
        /// </summary>
        internal static bool HasEvriVioProgram => !IsElectronVersion;

        /// <summary>
        /// 字加桌面版各种下载链接
        /// </summary>
        internal static ServiceURL DownLoadURLs { get; set; } = new ServiceURL();

        /// <summary>
        /// Shape of the download-link JSON; the JsonProperty names are the keys read from it, e.g.
        /// the value under net45_download becomes Net45Url. DownLoadURLs starts as an empty
        /// instance, so every link is null until a populated one is assigned.
        /// </summary>
        public class ServiceURL
        {
            /// <summary>
            /// 字加桌面版最新解压版安装包
            /// </summary>
            [JsonProperty(PropertyName = "x86_download")]
            public string Win32ZipUrl { get; set; }

            /// <summary>
            /// 字加桌面版最新 .NET 版本下载
            /// </summary>
            [JsonProperty(PropertyName = "net45_download")]
            public string Net45Url { get; set; }

            [JsonProperty(PropertyName = "web_download")]
            public string ZijiaHTML { get; set; }

        }

        #region 全局错误处理

        /// <summary>
        /// 未被处理的全局异常处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Logging runs on a thread-pool thread so the error dialog can appear without waiting
            // for the write; a failure while logging is swallowed so it cannot raise a second
            // crash.
            WaitCallback callback = (state) =>
            {
                try
                {
                    //写错误日志的路径 
                    LoggerHelper.WriteError(e.Exception.Message + "\r\n" + e.Exception.ToString() + "\r\n" + e.Exception.Source + "\r\n", "程序崩溃", "安装程序");
                }
                catch
                {
                }
            };
            ThreadPool.UnsafeQueueUserWorkItem(callback, null);

            // Blocks on the modal error dialog until the user closes it; the process ends
            // afterwards.
            SelfErrorBox.ShowDlg();

            if (Application.Current != null)
                Application.Current.Shutdown();

            // Marks the exception handled, then exits with code 0 whatever the shutdown request
            // above did.
            e.Handled = true;
            Environment.Exit(0);
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Subscribed first so that exceptions in the rest of startup also reach the error
            // dialog.
            this.DispatcherUnhandledException += App_DispatcherUnhandledException;

            Process current = Process.GetCurrentProcess();
            // Another process with the same name but a different id counts as a running copy, e.g.
            // a second launch of the same executable.
            Process running = Process.GetProcessesByName(current.ProcessName).FirstOrDefault(p => p.Id != current.Id);
            if (running != null)
            {
                HandleRunningInstance(running);
                // Shutdown alone would still let StartupUri open the window.
                Environment.Exit(0);
            }

            // Only the text "not detected" in the helper's result triggers the prompt; any other
            // result lets startup continue.
            if (Register.Get45PlusFromRegistry().Contains("not detected"))
            {
                // Closing the only window would otherwise end the application before MainWindow opens.
                ShutdownMode = ShutdownMode.OnExplicitShutdown;
                new DoNetCheckingWindow().ShowDialog();
                ShutdownMode = ShutdownMode.OnLastWindowClose;
            }

            Proxy.GetValue();
        }

        #endregion

        #region 禁止多开，必须放到main函数等程序启动之前
        public const int SW_RESTORE = 9;

        [System.Runtime.InteropServices.DllImport("User32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);
        [System.Runtime.InteropServices.DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [System.Runtime.InteropServices.DllImport("User32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern int GetWindowThreadProcessId(IntPtr hwnd, out int ID);

        /// <summary>
        /// 处理多开问题
        /// </summary>
        public static void HandleRunningInstance(System.Diagnostics.Process instance)
        {
            // Default title to search for; Update and Uninstall process names switch to their own
            // titles so the search does not stop at another tool's window.
            string titleName = "字加";
            //获取更新程序窗口,防止多开时需要获取的窗口混淆问题
            if (instance.ProcessName.Contains("Update"))
            {
                titleName = "字加更新";
            }
            else if (instance.ProcessName.Contains("Uninstall"))
            {
                titleName = "字加卸载";
            }

            int res = 2;
            IntPtr hWnd = IntPtr.Zero;
            // Each pass resumes after the last window found. Result 2 means a matching title owned
            // by another process, so the search goes on; 0 ends with nothing found, and 1 ends
            // with hWnd set to the running copy's window.
            while (res == 2)
            {
                res = FindWindow(titleName, instance, ref hWnd);
            }

            if (res == 1)
            {
                // SW_RESTORE un-minimizes the window before it is brought to the front.
                ShowWindowAsync(hWnd, App.SW_RESTORE);
                SetForegroundWindow(hWnd);  //放到前端 
            }
            else
                Console.WriteLine(res);
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        /// <summary>
        /// 查找对象名称节点
        /// </summary>
        /// <param name="titleName"></param>
        /// <param name="instance"></param>
        /// <param name="hWnd"></param>
        private static int FindWindow(string titleName, Process instance, ref IntPtr hWnd)
        {
            // Searches top-level windows by title only, starting after hWnd; IntPtr.Zero starts
            // from the first window.
            IntPtr form = FindWindowEx(IntPtr.Zero, hWnd, null, titleName);
            if (form == IntPtr.Zero)
                return 0;//如果窗口句柄为IntPtr.Zero,则窗口不存在,返回0
            else
            {
                int processId;
                GetWindowThreadProcessId(form, out processId);
                // hWnd is advanced in both branches so the caller's next call continues past this
                // window.
                if (processId == instance.Id)
                {
                    hWnd = form;
                    return 1;
                }
                else
                {
                    hWnd = form;
                    return 2;
                }

            }

        }
        #endregion
    }
}
