/*
 * Notification list data as the client reads it. Each NotificationInfo keeps its type as a raw
 * integer and its time as Unix milliseconds. TypeEnum and TimeText work these out again on every
 * read.
 */
using telvolia.Constants;
using System;
using System.Collections.Generic;

namespace telvolia.Services.Models
{
    public class NotificationListResp
    {
        public int Total { get; set; }
        public List<NotificationInfo> Datas { get; set; } = new List<NotificationInfo>();
    }

    public class NotificationInfo
    {
        public long NotificationNo { get; set; }
        /// <summary>
        /// TypeEnum reads this code. A stored All value is defined in the enum, yet it still falls
        /// back to System, just like an unknown code.
        /// </summary>
        public int NotificationType { get; set; }       // 保存枚举整数
        public string Title { get; set; } = string.Empty;
        public string Content { get; set; } = string.Empty;
        public bool IsRead { get; set; }
        public long CreateTime { get; set; }            // Unix 毫秒

        /// <summary>
        /// Unknown type codes map to System, so a new code is never counted as an order notice.
        /// </summary>
        public NotificationType TypeEnum =>
            Enum.IsDefined(typeof(NotificationType), NotificationType) && NotificationType != (int)Constants.NotificationType.All
                ? (NotificationType)NotificationType
                : Constants.NotificationType.System;

        /// <summary>
        /// Converts to the client machine's local zone. A CreateTime of 0 shows as 1970-01-01 08:00
        /// at UTC+8.
        /// </summary>
        public string TimeText => DateTimeOffset.FromUnixTimeMilliseconds(CreateTime).LocalDateTime.ToString("yyyy-MM-dd HH:mm");
    }
}
