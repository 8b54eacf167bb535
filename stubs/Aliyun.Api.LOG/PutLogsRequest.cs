// Stand-in for Aliyun's log SDK: what one PutLogs call sends.
using System.Collections.Generic;
using Aliyun.Api.LOG.Data;

namespace Aliyun.Api.LOG.Request
{
    public class PutLogsRequest
    {
        public string Project { get; set; }

        public string Topic { get; set; }

        public string Logstore { get; set; }

        public List<LogItem> LogItems { get; set; }
    }
}
