// Stand-in for Aliyun's log SDK: a small client that POSTs the logs as JSON to {host}/logstores/{Logstore}.
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using Aliyun.Api.LOG.Request;
using Aliyun.Api.LOG.Response;

namespace Aliyun.Api.LOG
{
    public class LogClient
    {
        private readonly string host;

        /// <summary>
        /// The keys are taken as the callers pass them; this stand-in signs nothing.
        /// </summary>
        public LogClient(string host, string accessKeyId, string accessKeySecret)
        {
            this.host = host;
        }

        public int ConnectionTimeout { get; set; }

        public int ReadWriteTimeout { get; set; }

        /// <summary>
        /// Throws a WebException when the service can't be reached or answers with an error.
        /// </summary>
        public PutLogsResponse PutLogs(PutLogsRequest request)
        {
            string body = new JavaScriptSerializer().Serialize(new
            {
                topic = request.Topic,
                logs = request.LogItems.Select(item => new { time = item.Time, contents = item.Contents })
            });
            HttpWebRequest http = (HttpWebRequest)WebRequest.Create(host.TrimEnd('/') + "/logstores/" + request.Logstore);
            http.Method = "POST";
            http.ContentType = "application/json";
            http.Timeout = ConnectionTimeout;
            http.ReadWriteTimeout = ReadWriteTimeout;
            http.Headers["x-log-project"] = request.Project;
            byte[] data = Encoding.UTF8.GetBytes(body);
            using (Stream stream = http.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            using (HttpWebResponse response = (HttpWebResponse)http.GetResponse())
            {
                return new PutLogsResponse(response.StatusCode);
            }
        }
    }
}
