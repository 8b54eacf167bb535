/*
 * Posts form-encoded parameters to a service URL and parses the JSON reply into a JsonRoot.
 * httpPost hands Post to Retry. Retry repeats only timeout-like failures. Every other failure, and
 * the last attempt's failure, goes through ErrorReportAndThrow, which queues a bug report and
 * throws a WebException. Post calls WebEnvironmentInit first, which sets process-wide
 * ServicePointManager state shared by every request in the process.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Text;
using EvriVio.Uninstall.Utils;

namespace EvriVio.Uninstall.Service
{

    public class HttpUtils
    {
        /// <summary>
        /// retryTimes counts total attempts: 1 is a single try, and 0 skips the loop and returns an
        /// empty JsonRoot.
        /// </summary>
        public static JsonRoot httpPost(HttpURL url, int retryTimes = 1)
        {
            return Retry(Post, url, retryTimes);
        }

        private static JsonRoot Retry(Func<HttpURL, JsonRoot> fun, HttpURL url, int retryTimes)
        {
            JsonRoot ret = new JsonRoot();
            bool success = false;
            for (int i = 0; i < retryTimes && !success; i++)
            {
                try
                {
                    ret = fun(url);
                }
                catch (Exception e)
                {
                    // With retryTimes 2, a timeout on attempt 0 passes i < 1 and continues without
                    // setting success, so the loop runs again; a failure on attempt 1 fails that
                    // test and is reported and thrown.
                    if (i < retryTimes - 1 && (e.Message.Contains("超时") || e.Message.Contains("timed out") || e.Message.Contains("fontapi.example")))
                        continue;
                    ErrorReportAndThrow(url, e);
                }
                success = true;
            }
            return ret;
        }

        private static void ErrorReportAndThrow(HttpURL url, Exception ex)
        {
            // Tag 120 marks error-report requests, which are not reported again so a failing
            // report cannot trigger another one. The match needs an ampersand on both sides, so
            // tag must not be the first or last of the sorted keys.
            if (!url.Parameters.Contains("&tag=120&"))
            {
                var bugInfo = new BugToWeb("", "url:" + url + "  error:" + ex.ToString(), "接口连接错误", "卸载程序http接口", ErrorLevel.Error, url.Parameters.Replace("&", "@@@"), "");
                System.Threading.WaitCallback bugToWeb = w => Proxy.BugFeedback(bugInfo);
                System.Threading.ThreadPool.QueueUserWorkItem(bugToWeb);
            }
            // With no '?' in the URL, IndexOf gives -1 and Substring(0) keeps the whole URL in the
            // message.
            int urlIndex = url.Url.IndexOf('?');
            string urlStr = url.Url.Substring(urlIndex + 1);
            throw new WebException("接口连接错误 " + urlStr + " " + ex.ToString());
        }

        private static JsonRoot Post(HttpURL url)
        {

            WebEnvironmentInit();

            HttpWebRequest request = WebRequest.Create(url.Url) as HttpWebRequest;
            request.ContentType = "application/x-www-form-urlencoded";
            request.Timeout = 8000;
            request.Method = "POST";
            // A null Proxy sends the request directly, bypassing any system proxy setting.
            request.Proxy = null;

            byte[] postData = Encoding.UTF8.GetBytes(url.Parameters);
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(postData, 0, postData.Length);
                using (HttpWebResponse httpResponse = request.GetResponse() as HttpWebResponse)
                {
                    using (Stream responseStream = httpResponse.GetResponseStream())
                    {
                        responseStream.ReadTimeout = 15000;
                        using (StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8))
                        {
                            string retString = streamReader.ReadToEnd();
                            httpResponse.Close();
                            request.Abort();
                            return JsonConvert.DeserializeObject<JsonRoot>(retString);
                        }
                    }
                }
            }
        }

        private static bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        public static void WebEnvironmentInit()
        {
            GC.Collect();
            ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | (SecurityProtocolType)768 | (SecurityProtocolType)3072;//TLS 1.0、1.1、1.2（.NET 4.0 无 Tls11、Tls12 的名字）
        }

    }
}
