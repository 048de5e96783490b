/*
 * Attendance requests: clocking an action with a remark, and asking for daily, dashboard or report
 * data for a month.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace telvolia.Services.Models
{
    public class AttendanceActionReq : BaseReq
    {
        /// <summary>
        /// Validation marks values outside 1 to 4 as invalid. The attribute does not clamp, and a
        /// new instance holds 0.
        /// </summary>
        [Range(1, 4)]           // 1: 上班, 2: 下班, 3: 暂离, 4: 返回
        public int Action { get; set; }

        [DefaultValue("")]
        public string Remark { get; set; } = string.Empty;
    }

    public class AttendanceDailyReq: BaseReq
    {
        [DefaultValue(202603)]
        public int YearMonth { get; set; }
    }

    public class AttendanceDashboardReq : BaseReq
    {
        [DefaultValue(202603)]
        public int YearMonth { get; set; }
    }

    public class AttendanceReportReq: BaseReq
    {
        [DefaultValue(202603)]
        public int YearMonth { get; set; }
    }
}
