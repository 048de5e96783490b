/*
 * Attendance replies for the daily calendar, the dashboard and the monthly report. Each reply
 * carries the server's hour offset and time zone name beside its rows. Dates arrive as yyyyMMdd
 * integers that the WorkDate2 helpers split into DateTime values. Durations arrive as millisecond
 * counts, nullable per shift or day where a value may be absent.
 */
using telvolia.Constants;
using telvolia.Helper;
using System;
using System.Collections.Generic;

namespace telvolia.Services.Models
{
    public class AttendanceDailyResp
    {
        public int OffsetHours { get; set; }
        public List<AttendanceDailyInfo> Datas { get; set; } = new List<AttendanceDailyInfo>();
        public string TimeZone { get; set; } = string.Empty;
        public int NowAction { get; set; }  //上班状态

        /// <summary>
        /// A NowAction code that AttendanceAction does not define is read as WorkEnd, so the status
        /// text always has a value.
        /// </summary>
        public AttendanceAction ActionEnum => Enum.IsDefined(typeof(AttendanceAction), NowAction) ? (AttendanceAction)NowAction : AttendanceAction.WorkEnd;

        public string ActionStatusDesc => ActionEnum.GetStatusDescription();
    }

    public class AttendanceDailyInfo
    {
        public int WorkDate { get; set; }           // 格式 yyyyMMdd
        /// <summary>
        /// Splits by arithmetic, since yyyyMMdd equals y*10000 + m*100 + d: /10000 gives the year,
        /// %10000/100 the month and %100 the day. A zero or impossible value makes the DateTime
        /// constructor throw when this is read.
        /// </summary>
        public DateTime WorkDate2 => new DateTime(WorkDate / 10000, (WorkDate % 10000) / 100, WorkDate % 100); 
        /// <summary>
        /// WorkHours divides this by 3,600,000, so 5,400,000 ms reads as 1.5 hours.
        /// </summary>
        public long WorkMs { get; set; }            // 总工作毫秒数（全天）
        /// <summary>
        /// WorkMs in hours, for the calendar cell.
        /// </summary>
        public double WorkHours => WorkMs / 3600000.0;
        public List<AttendanceShiftInfo> Shifts { get; set; } = new List<AttendanceShiftInfo>();
    }

    public class AttendanceShiftInfo
    {
        public string WorkStartTime2 { get; set; } = string.Empty;
        public string WorkEndTime2 { get; set; } = string.Empty;
        /// <summary>
        /// Each of these may be null, so readers must check HasValue. The string fields above are
        /// filled separately.
        /// </summary>
        public long? WorkStartTime { get; set; }
        public long? WorkEndTime { get; set; }
        public long? TotalMs { get; set; }
        public long? BreakMs { get; set; }
        public long? WorkMs { get; set; }
    }

    public class AttendanceDashboardResp
    {
        public int OffsetHours { get; set; }
        public List<AttendanceDashboardInfo> Datas { get; set; } = new List<AttendanceDashboardInfo>();
        public string TimeZone { get; set; } = string.Empty;
    }

    public class AttendanceDashboardInfo
    {
        public int WorkDate { get; set; }
        /// <summary>
        /// Same yyyyMMdd split as the daily rows, and it throws in the same way on an invalid
        /// value.
        /// </summary>
        public DateTime WorkDate2 => new DateTime(WorkDate / 10000, (WorkDate % 10000) / 100, WorkDate % 100);
        public List<AttendanceDashboardEmployeeInfo> Employees { get; set; } = new List<AttendanceDashboardEmployeeInfo>();
    }

    public class AttendanceDashboardEmployeeInfo
    {
        public long MemberNo { get; set; }
        public string Username { get; set; } = string.Empty;
        public string Nickname { get; set; } = string.Empty;
    }

    public class AttendanceReportResp
    {
        public int OffsetHours { get; set; }
        public int DaysInMonth { get; set; }                // 当月天数
        public List<AttendanceReportInfo> Datas { get; set; } = new List<AttendanceReportInfo>();
        public string TimeZone { get; set; } = string.Empty;
    }

    public class AttendanceReportInfo
    {
        public long MemberNo { get; set; }
        public string Username { get; set; } = string.Empty;
        public string Nickname { get; set; } = string.Empty;
        public List<AttendanceDayInfo> Days { get; set; } = new List<AttendanceDayInfo>();
        /// <summary>
        /// The totals are stored as given and are not computed from Days here.
        /// </summary>
        public long TotalAllMs { get; set; }        // 总毫秒数
        public long TotalBreakMs { get; set; }
        public long TotalWorkMs { get; set; }
    }

    public class AttendanceDayInfo
    {
        public int WorkDate { get; set; }           // yyyyMMdd
        public DateTime WorkDate2 => new DateTime(WorkDate / 10000, (WorkDate % 10000) / 100, WorkDate % 100);
        /// <summary>
        /// Null where the day has no figure, unlike the non-null totals on the member row.
        /// </summary>
        public long? TotalMs { get; set; }
        public long? BreakMs { get; set; }
        public long? WorkMs { get; set; }
    }
}
