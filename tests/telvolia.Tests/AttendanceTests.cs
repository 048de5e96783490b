/*
 * Drives the attendance service through one working day for a staff member of a new enterprise.
 * The punches go through AttendanceSrv in the order the service allows, and out-of-order punches
 * are refused with 409. The test then rewrites the stored punch times in the shared Stub.State to
 * fixed hours on a day a month back. It checks that the staff member's daily view and the
 * enterprise's monthly report and dashboard add those times up the same way, and that staff cannot
 * read the report.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ApiServer;
using telvolia.Constants;
using telvolia.Services;
using telvolia.Services.Models;
using Xunit;

namespace telvolia.Tests
{
    public class AttendanceTests
    {
        /// <summary>
        /// One hour in milliseconds, the unit that punch times and every duration asserted below
        /// use.
        /// </summary>
        private const long Hour = 3600000;

        [Fact]
        public async Task ADayOfPunchesGivesTheDailyAndReportTimesAndOutOfOrderIsRefused()
        {
            var enterprise = await Stub.NewAccountAsync((int)UserRole.UserRole_Operator);
            var staff = Stub.NewStaff(enterprise);
            await Stub.LoginAsync(staff.Username, "pass123");

            // With no punches yet, the daily view reports WorkEnd as the current action, so
            // WorkStart is the expected next step.
            Assert.Equal(AttendanceAction.WorkEnd, (await AttendanceSrv.GetAttendanceDailyAsync(202601)).ActionEnum);
            // A break before the day has started is refused with 409 Conflict.
            var early = await Assert.ThrowsAsync<ApiException>(() => AttendanceSrv.AttendanceActionAsync((int)AttendanceAction.Break, "外出"));
            Assert.Equal(409, early.StatusCode);
            await AttendanceSrv.AttendanceActionAsync((int)AttendanceAction.WorkStart, "");
            await AttendanceSrv.AttendanceActionAsync((int)AttendanceAction.Break, "午饭");
            // Ending work while on a break is refused, so BackToWork must come first; the four
            // punches that follow are exactly the four rewritten below.
            var endOnBreak = await Assert.ThrowsAsync<ApiException>(() => AttendanceSrv.AttendanceActionAsync((int)AttendanceAction.WorkEnd, ""));
            Assert.Equal(409, endOnBreak.StatusCode);
            await AttendanceSrv.AttendanceActionAsync((int)AttendanceAction.BackToWork, "");
            await AttendanceSrv.AttendanceActionAsync((int)AttendanceAction.WorkEnd, "");

            // Move the day to the 10th of last month: 09:00, 12:00, 12:30, 18:00 local time.
            var day = DateTime.Today.AddMonths(-1);
            // Day 10 exists in every month, so this constructor cannot throw whatever the current
            // month is.
            day = new DateTime(day.Year, day.Month, 10, 9, 0, 0, DateTimeKind.Local);
            var start = new DateTimeOffset(day).ToUnixTimeMilliseconds();
            // Stub.State is shared with the service code, so the punches are rewritten only while
            // holding its lock.
            lock (Stub.State)
            {
                // Assumes the staff member's four punches come back in the order they were made,
                // so index i is the i-th punch.
                var punches = Stub.State.Punches.Where(p => p.Account == staff).ToList();
                // Offsets 0, 3h, 3.5h and 9h from 09:00 give 09:00 start, 12:00 break, 12:30 back
                // and 18:00 end.
                var offsets = new[] { 0, 3 * Hour, 7 * Hour / 2, 9 * Hour };
                for (int i = 0; i < 4; i++)
                    punches[i].CreateTime = start + offsets[i];
            }
            // The year times 100 plus the month, the same yearMonth form used by the daily, report
            // and dashboard calls.
            int yearMonth = day.Year * 100 + day.Month;

            var daily = await AttendanceSrv.GetAttendanceDailyAsync(yearMonth);
            Assert.Equal(AttendanceAction.WorkEnd, daily.ActionEnum);
            var info = Assert.Single(daily.Datas);
            Assert.Equal(day.Date, info.WorkDate2);
            // Worked: the 9h span from 09:00 to 18:00 minus the 0.5h break leaves 8.5h, that is 17
            // * Hour / 2.
            Assert.Equal(17 * Hour / 2, info.WorkMs);
            var shift = Assert.Single(info.Shifts);
            Assert.Equal(Hour / 2, shift.BreakMs);
            Assert.Equal(9 * Hour, shift.TotalMs);
            // A staff member may not read the enterprise report, so the service answers 403.
            var staffReport = await Assert.ThrowsAsync<ApiException>(() => AttendanceSrv.GetAttendanceReportAsync(yearMonth));
            Assert.Equal(403, staffReport.StatusCode);

            await Stub.LoginAsync(enterprise.Username, "pass123");
            var report = await AttendanceSrv.GetAttendanceReportAsync(yearMonth);
            Assert.Equal(DateTime.DaysInMonth(day.Year, day.Month), report.DaysInMonth);
            var row = Assert.Single(report.Datas);
            Assert.Equal(staff.Username, row.Username);
            // With one day worked, the monthly totals equal that day's span, break and work times.
            Assert.Equal((9 * Hour, Hour / 2, 17 * Hour / 2), (row.TotalAllMs, row.TotalBreakMs, row.TotalWorkMs));
            Assert.Equal(day.Date, Assert.Single(row.Days).WorkDate2);
            var dashboard = await AttendanceSrv.GetAttendanceDashboardAsync(yearMonth);
            Assert.Equal(staff.Username, Assert.Single(Assert.Single(dashboard.Datas).Employees).Username);
        }
    }
}
