/*
 * Reads single top-level keys from JSON files: GetValue targets the client's config.json in
 * roaming AppData, and ReadJsonValue is the shared reader that AppPackageConfig also uses.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;

namespace EvriVio.Uninstall.Utils
{
    /// <summary>
    /// electron 客户端的设置文件：漫游 AppData 下 字加\config.json
    /// </summary>
    public static class PackageConfig
    {
        public static string GetValue(string key)
        {
            return ReadJsonValue(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "字加", "config.json"), key);
        }

        /// <summary>
        /// JSON 文件中 key 的值，文件或 key 不存在时为 ""
        /// </summary>
        internal static string ReadJsonValue(string file, string key)
        {
            if (!File.Exists(file))
                return "";
            // Malformed JSON or a non-object root makes JObject.Parse throw; a nested object or
            // array comes back as its JSON text.
            JToken value = JObject.Parse(File.ReadAllText(file, Encoding.UTF8))[key];
            return value == null ? "" : value.ToString();
        }
    }
}
