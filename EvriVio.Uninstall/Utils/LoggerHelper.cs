/*
 * Appends timestamped error records to a single UTF-8 file in the user's temp folder, serialising
 * writes within this process through one static lock.
 */
using System;
using System.IO;
using System.Text;

namespace EvriVio.Uninstall.Utils
{
    /// <summary>
    /// 错误日志，写在用户临时目录（卸载会删除程序目录）。网页上报由 BugToWeb 与 Proxy.BugFeedback 负责。
    /// </summary>
    public static class LoggerHelper
    {
        private static readonly string logPath = Path.Combine(Path.GetTempPath(), "EvriVio.Uninstall.error.log");
        private static readonly object locker = new object();

        /// <summary>
        /// 追加一条带时间的错误记录
        /// </summary>
        public static void WriteError(string message, string tag, string module, ErrorLevel level = ErrorLevel.Error, string request = "", string response = "")
        {
            // Each record is a header line of time, level, module and tag, followed by the
            // message, request and response lines and a blank separator line.
            string entry = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {level} {module} {tag}\r\n{message}\r\nrequest:{request}\r\nresponse:{response}\r\n\r\n";
            // 多个线程（界面、线程池）同时写同一文件
            lock (locker)
            {
                File.AppendAllText(logPath, entry, Encoding.UTF8);
            }
        }
    }
}
