// Stand-in for Aliyun's log SDK: the answer of one PutLogs call.
using System.Net;

namespace Aliyun.Api.LOG.Response
{
    public class PutLogsResponse
    {
        private readonly HttpStatusCode status;

        public PutLogsResponse(HttpStatusCode status)
        {
            this.status = status;
        }

        public override string ToString()
        {
            return "HTTP " + (int)status + " " + status;
        }
    }
}
