/*
 * Attendance log reply: a total, the current page's entries, and per-entry helpers that turn the
 * raw timestamp and action code into display values.
 */
using telvolia.Constants;
using telvolia.Helper;
using System;
using System.Collections.Generic;

namespace telvolia.Services.Models
{
    public class AttendanceLogResp
    {
        public int Total { get; set; }                  // 总记录数
        public int Count => Datas.Count;                // 当前页记录数
        public List<AttendanceLogInfo> Datas { get; set; } = new List<AttendanceLogInfo>();
    }

    public class AttendanceLogInfo
    {
        public long MemberNo { get; set; }
        public string Username { get; set; } = string.Empty;
        public string Nickname { get; set; } = string.Empty;
        public int Action { get; set; }                 // 保存枚举整数
        public long CreateTime { get; set; }            // 保持原时间戳
        /// <summary>
        /// CreateTime is read as Unix milliseconds. The resulting DateTime has unspecified kind,
        /// which ToLocalTime treats as UTC, so 0 shows as the Unix epoch in local time.
        /// </summary>
        public DateTime CreateTimeDisplay => DateTimeOffset.FromUnixTimeMilliseconds(CreateTime).DateTime.ToLocalTime();

        /// <summary>
        /// Codes that AttendanceAction does not define map to All instead of an undefined enum
        /// value.
        /// </summary>
        public AttendanceAction ActionEnum =>
            Enum.IsDefined(typeof(AttendanceAction), Action) ? (AttendanceAction)Action : AttendanceAction.All;

        public string ActionDesc => ActionEnum.GetDescription();

        public string Remark { get; set; } = string.Empty;
        public string CreateTime2 { get; set; } = string.Empty;
    }
}
