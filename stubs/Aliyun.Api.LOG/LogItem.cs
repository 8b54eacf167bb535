// Stand-in for Aliyun's log SDK: one log entry, its time and its key/value contents in order.
using System.Collections.Generic;

namespace Aliyun.Api.LOG.Data
{
    public class LogItem
    {
        public uint Time { get; set; }

        public List<KeyValuePair<string, string>> Contents { get; } = new List<KeyValuePair<string, string>>();

        public void PushBack(string key, string value)
        {
            Contents.Add(new KeyValuePair<string, string>(key, value));
        }
    }
}
