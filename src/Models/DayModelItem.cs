using telvolia.Services.Models;
using System;
using System.Collections.Generic;

namespace telvolia.Models
{
    /// <summary>
    /// One calendar cell. DailyInfo is filled by the staff view (null on a day without records),
    /// Employees by the enterprise view.
    /// </summary>
    public class DayModelItem
    {
        public DateTime Date { get; set; }
        public bool IsCurrentMonth { get; set; }
        public AttendanceDailyInfo DailyInfo { get; set; }
        public List<AttendanceDashboardEmployeeInfo> Employees { get; set; } = new List<AttendanceDashboardEmployeeInfo>();
    }
}
