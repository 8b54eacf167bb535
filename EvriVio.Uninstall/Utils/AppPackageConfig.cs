/*
 * Reads the Electron client's version and interface URL from package.json under resources\app
 * beside the running program, through PackageConfig.ReadJsonValue; the file is reread on every
 * call, and a missing file or key gives "".
 */
using System;
using System.IO;

namespace EvriVio.Uninstall.Utils
{
    /// <summary>
    /// electron 客户端程序目录下的 resources\app\package.json
    /// </summary>
    public static class AppPackageConfig
    {
        /// <summary>
        /// 四段版本号，如 3.1.2.0
        /// </summary>
        public static string GetAppVersion()
        {
            return GetValue("version");
        }

        public static string GetAppInterfaceUrl()
        {
            return GetValue("interfaceUrl");
        }

        private static string GetValue(string key)
        {
            return PackageConfig.ReadJsonValue(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "resources", "app", "package.json"), key);
        }
    }
}
