// Stand-in for Aliyun's log SDK: the time stamp that LogItem.Time takes.
using System;

namespace Aliyun.Api.LOG.Common.Utilities
{
    public static class DateUtils
    {
        /// <summary>
        /// Now, in seconds since 1970-01-01 UTC.
        /// </summary>
        public static uint TimeSpan()
        {
            return (uint)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }
    }
}
