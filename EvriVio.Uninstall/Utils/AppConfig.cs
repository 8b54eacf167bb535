using System.Configuration;

namespace EvriVio.Uninstall.Utils
{
    /// <summary>
    /// 3.0 以前的 .NET 客户端：程序自身 .config 的 appSettings
    /// </summary>
    public static class AppConfig
    {
        public static string GetValue(string key)
        {
            return ConfigurationManager.AppSettings[key] ?? "";
        }
    }
}
