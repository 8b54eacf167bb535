/*
 * Builds, signs and sends the uninstaller's service requests and error reports. GetValue must run
 * first: it sets BaseUrl, the hashed machine id, the channel and the local version, which are
 * static fields that every later request reads. Each public call fills an HttpURL with JSON
 * parameters. Visit or VisitAndReturnAll then run HttpArrangement to merge system fields, sort and
 * sign the parameters and add a guid, and HttpUtils posts them. Failures go to BugFeedback, which
 * tries the Aliyun log service first and falls back to the clientError endpoint.
 */
using Aliyun.Api.LOG;
using Aliyun.Api.LOG.Common.Utilities;
using Aliyun.Api.LOG.Data;
using Aliyun.Api.LOG.Request;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EvriVio.Uninstall.Utils;
using EvriVio.Setup;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System;
using System.Windows.Forms;

namespace EvriVio.Uninstall.Service
{
    class Proxy
    {
        /// <summary>
        /// Default service root; GetValue may replace it, and each new HttpURL copies whatever
        /// value it holds at construction time.
        /// </summary>
        internal static string BaseUrl = "https://nzk.fontapi.example";
        internal static string mac = "";
        internal static string ServerIP = "";//服务器的IP
        internal static string sysVersion = "";
        private static readonly string signSecret = "<SIGNING_SECRET>";
        private static string localVersion = "";//本地版本号
        private static string sourceType = "zentelin";

        internal static void GetValue()
        {
            if (!App.IsElectronVersion)
            {
                // A stored BaseUrl setting is DES-decrypted before use; an empty setting keeps the
                // default.
                BaseUrl = string.IsNullOrEmpty(AppConfig.GetValue("BaseUrl")) ? BaseUrl : Encrypt.DecryptDES(AppConfig.GetValue("BaseUrl"));
            }
            else
                BaseUrl = AppPackageConfig.GetAppInterfaceUrl();
            // Both branches take the first hardware identifier that is available and hash it with
            // CreateMD5UniqueID, so mac holds a digest rather than a raw serial. Here the order is
            // disk PNP id, then the motherboard serial when the disk query returns "unknow", then
            // the network MAC. The other branch uses UUID, then the Windows MachineGuid, then the
            // MAC.
            if (App.HasEvriVioProgram)
            {//有字加的情况
                string str = HardwareVersion.GetDiskDrivePNPDeviceID();//获取硬盘序列号
                if (str == "unknow")
                {
                    str = HardwareVersion.GetMotherboardNumber();//获取主板序列号
                    if (string.IsNullOrEmpty(str))
                        str = HardwareVersion.GetMacByNetworkInterface();//获取网卡mac地址
                }
                mac = Encrypt.CreateMD5UniqueID(str);
            }
            else
            {
                //3.0版本的机器码
                string str = HardwareVersion.GetUUID();
                if (string.IsNullOrEmpty(str))
                {
                    str = Register.GetWindowsMachineGuid();
                    if (string.IsNullOrEmpty(str))
                    {
                        str = HardwareVersion.GetMacByNetworkInterface();//获取网卡mac地址
                    }
                }
                mac = Encrypt.CreateMD5UniqueID(str);
            }
            // Raises the per-host limit of concurrent connections to 50 for service points created
            // afterwards.
            ServicePointManager.DefaultConnectionLimit = 50;
            sourceType = App.IsElectronVersion ? PackageConfig.GetValue("channel") : AppConfig.GetValue("SourceType");
            // localVersion must split on '.' or '_' into at least four parts, because
            // AddOtherSystemInfo reads indexes 1 to 3.
            localVersion = App.IsElectronVersion ? AppPackageConfig.GetAppVersion() : AppConfig.GetValue("Version");//设置本地版本号

            if (App.IsElectronVersion)
                BaseUrl = AppPackageConfig.GetAppInterfaceUrl();

        }

        /// <summary>
        /// Produces the final request body. System fields are merged in and keys are sorted
        /// ordinally. Two strings are then built in the same order: one URL-encoded for sending and
        /// one raw for signing. The signature is MD5 of (MD5 of the raw string plus signSecret).
        /// Example: {"b":"x y","a":"1"} gives raw a=1&amp;b=x y and body
        /// a=1&amp;b=x+y&amp;secret=&lt;digest&gt;. Every value is read as a string, so the JSON
        /// must be flat.
        /// </summary>
        private static string AddSecret(string jsonString, string guid)
        {
            jsonString = AddOtherSystemInfo(jsonString, guid);
            Dictionary<string, string> data = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonString);
            string str = "";
            data = data.OrderBy(o => o.Key, StringComparer.Ordinal).ToDictionary(p => p.Key, q => q.Value);
            string urlParameters = "";
            foreach (var item in data)
            {
                urlParameters += "&" + item.Key + "=" + HttpUtility.UrlEncode(item.Value, Encoding.UTF8);
                str += "&" + item.Key + "=" + item.Value;
            }

            string secret = Encrypt.CreateMD5UniqueID(Encrypt.CreateMD5UniqueID(str.Trim('&')) + signSecret);
            urlParameters += "&secret=" + secret;
            return urlParameters.Trim('&');
        }
        private static string AddOtherSystemInfo(string input, string guid)
        {
            JObject jo = JsonConvert.DeserializeObject<JObject>(input);
            var versionstr = localVersion.Split('.', '_');

            // Example: localVersion 3.1.0_5 splits into 3, 1, 0, 5 and gives alias_version 105;
            // fewer than four parts throws IndexOutOfRangeException.
            string alias_version = versionstr[1] + versionstr[2] + versionstr[3];

            Add(jo, "version", localVersion);
            Add(jo, "alias_version", alias_version);
            Add(jo, "system", "Windows");
            Add(jo, "SystemVersion", HardwareVersion.GetSystemVersion());
            Add(jo, "mac", mac);
            Add(jo, "platform", "zj_windows");
            Add(jo, "source_type", sourceType);
            Add(jo, "is_x86", Environment.Is64BitOperatingSystem ? "0" : "1");
            // This is the same guid HttpArrangement appends to the query string, and as a
            // parameter it is covered by the signature.
            Add(jo, "guid", guid);
            string token = App.IsElectronVersion ? PackageConfig.GetValue("usrTokenElectron") : "";
            token = Encrypt.AESDecrypt(token, "YOUR_AES_KEY_16B", "YOUR_AES_IV_16BY");
            Add(jo, "token", token);
            return jo.ToString();
        }

        /// <summary>
        /// Sets a key only when it is absent or holds an empty value, so values the caller already
        /// put in the JSON win over system defaults. For example, the version sent by GetUpdateData
        /// is kept rather than replaced by localVersion.
        /// </summary>
        private static void Add(JObject jObject, string key, string value)
        {
            if (jObject.ContainsKey(key))
            {
                if (string.IsNullOrEmpty(jObject[key].ToString()))
                {
                    jObject[key] = value;
                }
                else
                    return;
            }

            else
                jObject.Add(key, value);
        }


        /// <summary>
        /// 加密请求参数
        /// </summary>
        private static void HttpArrangement(HttpURL http)
        {
            // HttpArrangement rewrites Parameters and Url in place, so it must run once per
            // HttpURL. A second call would fail, because Parameters is no longer JSON.
            string guid = Guid.NewGuid().ToString();
            http.Parameters = AddSecret(http.Parameters, guid);
            http.Url = http.Url + "?guid=" + guid;

        }

        private static JsonRoot VisitAndReturnAll(HttpURL http)
        {
            HttpArrangement(http);
            // Three attempts, and exceptions reach the caller instead of being turned into null as
            // Visit does.
            return HttpUtils.httpPost(http, 3);
        }

        private static object Visit(HttpURL http)
        {
            try
            {
                HttpArrangement(http);
                JsonRoot jsonRoot = HttpUtils.httpPost(http, 2);
                // Only errcode 0 returns the payload; any other code reports the reply and yields
                // null, so null covers both transport and server failures.
                if (jsonRoot.errcode == 0)
                    return jsonRoot.Data;

                // This checks the tag in the server's reply, while ErrorReportAndThrow checks the
                // tag in the parameters that were sent.
                if (jsonRoot.tag != "120")
                {//如果是日志接口报错，不再请求
                    var bugInfo = new BugToWeb("", "url:" + http.Url + "  error:" + jsonRoot.message, "接口返回错误", "卸载程序http接口", ErrorLevel.Warn, http.Parameters.Replace("&", "@@@"), JsonConvert.SerializeObject(new { jsonRoot }));
                    System.Threading.WaitCallback bugToWeb = w => Proxy.BugFeedback(bugInfo);
                    System.Threading.ThreadPool.QueueUserWorkItem(bugToWeb);
                }
                return null;
            }
            catch (Exception e)
            {
                // WebExceptions from the clientError endpoint are not logged, so a failing report
                // channel does not add further error entries.
                if (!(http.Url.Contains("clientError") && e.GetType().Equals(typeof(System.Net.WebException))))
                    LoggerHelper.WriteError(e.ToString(), "接口错误", "卸载程序", ErrorLevel.Error, "", "");
                return null;
            }
        }

        public static string GetUpdateData(string version)
        {
            HttpURL http = new HttpURL();
            http.Url += "/version";
            http.Parameters = JsonConvert.SerializeObject(new
            {
                tag = 121,
                version = version,
            });
            // Null when the request failed or errcode was nonzero; otherwise the founder_data
            // payload as text.
            return Visit(http)?.ToString();
        }

        public static void BugFeedback(BugToWeb bugToWeb)
        {
            try
            {
                // The log service is tried first. Any exception there falls back to posting tag
                // 120 to clientError, and a failure of that fallback is swallowed, so this method
                // never throws to its caller.
                BugFeedbackSls(bugToWeb);
            }
            catch (Exception)
            {
                try
                {
                    HttpURL http = new HttpURL();
                    http.Url += "/clientError";
                    http.Parameters = JsonConvert.SerializeObject(new
                    {
                        tag = 120,
                        token = bugToWeb.Token,
                        version = Application.ProductVersion + "_beta",
                        system = HardwareVersion.GetSystemVersion(),
                        request_module = bugToWeb.ReplaceSoftName,
                        request_version = bugToWeb.ReplaceSoftVersion,
                        description = bugToWeb.ExceptionMessage,
                        lever = bugToWeb.ErrorLevel.ToString().ToLower(),
                        tage = bugToWeb.ErrorTag,
                        parameter = bugToWeb.RequestContent,
                        response = bugToWeb.ResponseContent,
                        module = bugToWeb.Module,
                        hardware_info = bugToWeb.OtherInfo,
                    });
                    Visit(http);
                }
                catch (Exception)
                {

                }
            }
        }
        /// <summary>
        /// 阿里云日志BugFeedback
        /// </summary>
        private static void BugFeedbackSls(BugToWeb bugToWeb)
        {
            Console.WriteLine("BugFeedbackSls  start");
            // Uses the same fallback order as the second branch of GetValue and hashes the result
            // the same way, but recomputes it here instead of reading mac.
            var guid = HardwareVersion.GetUUID();
            if (string.IsNullOrEmpty(guid))
            {
                guid = Register.GetWindowsMachineGuid();
                if (string.IsNullOrEmpty(guid))
                {
                    guid = HardwareVersion.GetMacByNetworkInterface();
                }
            }

            string putLogsReqError = JsonConvert.SerializeObject(new
            {
                company_id = 0,
                source_type = sourceType,
                product_id = "S20231013174205",
                version = Application.ProductVersion + "_beta",
                version_code = Application.ProductVersion + "_beta",
                platform = "windows",
                telecom = HardwareVersion.GetSystemVersion(),
                is_x86 = Environment.Is64BitOperatingSystem ? 0 : 1,
                channel = "zj_windows",
                app_version = Application.ProductVersion + "_beta",
                mac = Encrypt.CreateMD5UniqueID(guid),//机器号
                request_module = bugToWeb.Module,//请求接口
                request_version = bugToWeb.ErrorTag,//错误码
                log_content = new
                {
                    description = bugToWeb.ExceptionMessage,//错误信息
                    platform = "csharp",//客户端类型
                    parameter = bugToWeb.RequestContent,//请求参数
                    response = bugToWeb.ResponseContent,//接口返回
                    hardware_info = bugToWeb.OtherInfo,//电脑配置信息
                }
            });
            string host = "http://cn-zhangjiakou.log.aliyuncs.com";
            string accessKeyId = "<ACCESS_KEY_ID>";
            string accessKeySecret = "<ACCESS_KEY_SECRET>";
            string project = "fontzijialog";
            string logStore = "dev";
            // The log store follows BaseUrl at the moment of the call: the staging host selects
            // pre, the production host selects its own store, and anything else stays dev.
            HttpURL http = new HttpURL();
            if (http.Url.Contains("nzk.stagex"))
            {
                logStore = "pre";
            }
            else if (http.Url.Contains("nzk.fontapi"))
            {
                logStore = "fontzijialog";
            }
            LogClient client = new LogClient(host, accessKeyId, accessKeySecret);
            client.ConnectionTimeout = client.ReadWriteTimeout = 10000;
            PutLogsRequest req = new PutLogsRequest();
            req.Project = project;
            req.Topic = "error_log";
            req.Logstore = logStore;
            req.LogItems = new List<LogItem>();
            LogItem logItem = new LogItem();
            logItem.Time = DateUtils.TimeSpan();
            logItem.PushBack("data", putLogsReqError);
            req.LogItems.Add(logItem);
            Console.WriteLine();
            var putLogRespError = client.PutLogs(req);
            Console.WriteLine("putLogsReqError = " + putLogsReqError);
            Console.WriteLine("putLogRespError = " + putLogRespError.ToString());
        }


        /// <summary>
        /// 安装打点上报
        /// </summary>
        /// <param name="type"></param>
        public static void InstallLog(int type, string reason = "", string proposal = "")
        {
            // Tag 170 marks install-event reports. The result is ignored, and failures are handled
            // inside Visit.
            HttpURL http = new HttpURL();
            http.Url += "/InstallLog";
            http.Parameters = JsonConvert.SerializeObject(new
            {
                tag = 170,
                type = type,
                reason = reason,
                proposal = proposal
            });
            Visit(http);
        }

        public static void InstallLog(int type, int uninstall_type)
        {
            // Same endpoint and tag as the overload above, but sends uninstall_type instead of
            // reason and proposal.
            HttpURL http = new HttpURL();
            http.Url += "/InstallLog";
            http.Parameters = JsonConvert.SerializeObject(new
            {
                tag = 170,
                type = type,
                uninstall_type = uninstall_type
            });
            Visit(http);
        }
    }

    public class HttpURL
    {
        /// <summary>
        /// Read from Proxy.BaseUrl when the object is created, so an HttpURL built before GetValue
        /// keeps the default root.
        /// </summary>
        public string Url { get; set; } = Proxy.BaseUrl;
        public string Parameters { get; set; } = "";
    }

    public class JsonRoot
    {
        public string tag { get; set; }
        public int errcode { get; set; }
        public string message { get; set; }
        /// <summary>
        /// The reply's founder_data field lands here as an untyped JSON value, which Visit returns
        /// as object.
        /// </summary>
        [JsonProperty(PropertyName = "founder_data")]
        public object Data { get; set; }
    }
}
