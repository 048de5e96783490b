// Stand-in server: attendance punches (上班 → 休息 → 回座位 → 下班) and the days, dashboard and report
// worked out from them. Days are counted in this server's local time zone.
using telvolia.Constants;
using telvolia.Helper;
using telvolia.Services.Models;

namespace ApiServer;

public static partial class StubServer
{
    static partial void MapAttendance(WebApplication app, StubState state)
    {
        app.Post<AttendanceActionReq>(state, "/api/attendance/action", (account, req) =>
        {
            state.Punch(account, req.Action, req.Remark);
            return null;
        });
        app.Post<AttendanceLogReq>(state, "/api/attendance/log", (account, req) =>
        {
            // An enterprise sees its own punches and its staff's, and may filter them by user name.
            var enterprise = account.AccountRole == (int)UserRole.UserRole_Operator;
            var rows = state.Punches
                .Where(p => p.Account == account || (enterprise && p.Account.Enterprise == account))
                .Where(p => !enterprise || Matches(req.Username, p.Account.Username))
                .Where(p => req.Action <= 0 || (int)p.Action == req.Action)
                .Where(p => p.CreateTime >= req.StartTime && (req.EndTime <= 0 || p.CreateTime <= req.EndTime))
                .OrderByDescending(p => p.CreateTime).ThenByDescending(p => p.PunchNo).ToList();
            return new AttendanceLogResp
            {
                Total = rows.Count,
                Datas = rows.Page(req.PageIndex, req.PageSize).Select(p => new AttendanceLogInfo
                {
                    MemberNo = p.Account.MemberNo,
                    Username = p.Account.Username,
                    Nickname = StubState.Nickname(p.Account),
                    Action = (int)p.Action,
                    CreateTime = p.CreateTime,
                    CreateTime2 = StubState.LocalTime(p.CreateTime).ToString("yyyy-MM-dd HH:mm:ss"),
                    Remark = p.Remark,
                }).ToList()
            };
        });
        app.Post<AttendanceDailyReq>(state, "/api/attendance/daily", (account, req) =>
        {
            var (year, month) = StubState.SplitYearMonth(req.YearMonth);
            var last = state.Punches.Where(p => p.Account == account).OrderBy(p => p.CreateTime).ThenBy(p => p.PunchNo).LastOrDefault();
            return new AttendanceDailyResp
            {
                OffsetHours = StubState.OffsetHours,
                TimeZone = StubState.TimeZone,
                // 0 before the first punch: the client reads it as 已下班.
                NowAction = last == null ? 0 : (int)last.Action,
                Datas = state.Shifts(account).Where(s => s.Day / 100 == year * 100 + month).GroupBy(s => s.Day)
                    .Select(day => new AttendanceDailyInfo
                    {
                        WorkDate = day.Key,
                        WorkMs = day.Sum(s => s.WorkMs ?? 0),
                        Shifts = day.Select(s => new AttendanceShiftInfo
                        {
                            WorkStartTime = s.Start,
                            WorkEndTime = s.End,
                            WorkStartTime2 = StubState.LocalTime(s.Start).ToString("HH:mm"),
                            WorkEndTime2 = s.End == null ? string.Empty : StubState.LocalTime(s.End.Value).ToString("HH:mm"),
                            TotalMs = s.TotalMs,
                            BreakMs = s.End == null ? null : s.BreakMs,
                            WorkMs = s.WorkMs,
                        }).ToList()
                    }).ToList()
            };
        });
        app.Post<AttendanceDashboardReq>(state, "/api/attendance/dashboard", (account, req) =>
        {
            StubState.RequireEnterprise(account);
            var (year, month) = StubState.SplitYearMonth(req.YearMonth);
            return new AttendanceDashboardResp
            {
                OffsetHours = StubState.OffsetHours,
                TimeZone = StubState.TimeZone,
                Datas = state.Employees(account).SelectMany(staff => state.Shifts(staff))
                    .Where(s => s.Day / 100 == year * 100 + month).GroupBy(s => s.Day).OrderBy(day => day.Key)
                    .Select(day => new AttendanceDashboardInfo
                    {
                        WorkDate = day.Key,
                        Employees = day.Select(s => s.Account).Distinct().Select(staff => new AttendanceDashboardEmployeeInfo
                        {
                            MemberNo = staff.MemberNo,
                            Username = staff.Username,
                            Nickname = StubState.Nickname(staff),
                        }).ToList()
                    }).ToList()
            };
        });
        app.Post<AttendanceReportReq>(state, "/api/attendance/report", (account, req) =>
        {
            StubState.RequireEnterprise(account);
            var (year, month) = StubState.SplitYearMonth(req.YearMonth);
            return new AttendanceReportResp
            {
                OffsetHours = StubState.OffsetHours,
                TimeZone = StubState.TimeZone,
                DaysInMonth = DateTime.DaysInMonth(year, month),
                Datas = state.Employees(account).Select(staff =>
                {
                    var days = state.Shifts(staff).Where(s => s.Day / 100 == year * 100 + month && s.End != null).GroupBy(s => s.Day)
                        .Select(day => new AttendanceDayInfo
                        {
                            WorkDate = day.Key,
                            TotalMs = day.Sum(s => s.TotalMs),
                            BreakMs = day.Sum(s => s.BreakMs),
                            WorkMs = day.Sum(s => s.WorkMs),
                        }).ToList();
                    return new AttendanceReportInfo
                    {
                        MemberNo = staff.MemberNo,
                        Username = staff.Username,
                        Nickname = StubState.Nickname(staff),
                        Days = days,
                        TotalAllMs = days.Sum(d => d.TotalMs ?? 0),
                        TotalBreakMs = days.Sum(d => d.BreakMs ?? 0),
                        TotalWorkMs = days.Sum(d => d.WorkMs ?? 0),
                    };
                }).ToList()
            };
        });
    }
}

/// <summary>One attendance punch, at its Unix ms time.</summary>
public class AttendancePunch
{
    public long PunchNo { get; set; }
    public Account Account { get; set; }
    public AttendanceAction Action { get; set; }
    public string Remark { get; set; }
    public long CreateTime { get; set; }
}

/// <summary>A shift from 上班 to 下班 (End null while it is open), on the local day it began.</summary>
public class AttendanceShift
{
    public Account Account { get; set; }
    public int Day { get; set; }
    public long Start { get; set; }
    public long? End { get; set; }
    public long BreakMs { get; set; }
    public long? TotalMs => End - Start;
    public long? WorkMs => TotalMs - BreakMs;
}

public partial class StubState
{
    public List<AttendancePunch> Punches { get; } = new();

    public static string TimeZone
    {
        get
        {
            var offset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
            return (offset < TimeSpan.Zero ? "-" : "+") + offset.ToString(@"hh\:mm");
        }
    }

    public static int OffsetHours => (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalHours;

    public static DateTime LocalTime(long unixMs) => DateTimeOffset.FromUnixTimeMilliseconds(unixMs).ToLocalTime().DateTime;

    public static string Nickname(Account account) => string.IsNullOrEmpty(account.Name) ? account.Username : account.Name;

    /// <summary>yyyyMM as an integer; 400 when it names no month.</summary>
    public static (int Year, int Month) SplitYearMonth(int yearMonth)
    {
        int year = yearMonth / 100, month = yearMonth % 100;
        if (year < 1 || year > 9999 || month < 1 || month > 12)
            throw new StubError(400, "月份无效");
        return (year, month);
    }

    /// <summary>
    /// Records a punch if it follows the current state: 上班 after 下班 (or before any punch),
    /// 休息 or 下班 while at work, 回座位 only from 休息. 400 for an unknown action, 409 out of order.
    /// </summary>
    public void Punch(Account account, int action, string remark)
    {
        if (!Enum.IsDefined(typeof(AttendanceAction), action) || action == (int)AttendanceAction.All)
            throw new StubError(400, "打卡类型无效");
        var last = Punches.Where(p => p.Account == account).OrderBy(p => p.CreateTime).ThenBy(p => p.PunchNo).LastOrDefault();
        var now = last?.Action ?? AttendanceAction.WorkEnd;
        var atWork = now == AttendanceAction.WorkStart || now == AttendanceAction.BackToWork;
        var allowed = (AttendanceAction)action switch
        {
            AttendanceAction.WorkStart => now == AttendanceAction.WorkEnd,
            AttendanceAction.Break or AttendanceAction.WorkEnd => atWork,
            _ => now == AttendanceAction.Break,
        };
        if (!allowed)
            throw new StubError(409, $"当前状态{now.GetStatusDescription()}，不能{((AttendanceAction)action).GetDescription()}");
        Punches.Add(new AttendancePunch { PunchNo = NextNo(), Account = account, Action = (AttendanceAction)action, Remark = remark ?? string.Empty, CreateTime = Now() });
    }

    /// <summary>The account's shifts in time order, with the breaks taken in each.</summary>
    public List<AttendanceShift> Shifts(Account account)
    {
        var shifts = new List<AttendanceShift>();
        AttendanceShift shift = null;
        long breakStart = 0;
        foreach (var punch in Punches.Where(p => p.Account == account).OrderBy(p => p.CreateTime).ThenBy(p => p.PunchNo))
        {
            switch (punch.Action)
            {
                case AttendanceAction.WorkStart:
                    shift = new AttendanceShift { Account = account, Start = punch.CreateTime, Day = int.Parse(LocalTime(punch.CreateTime).ToString("yyyyMMdd")) };
                    shifts.Add(shift);
                    break;
                case AttendanceAction.Break:
                    breakStart = punch.CreateTime;
                    break;
                case AttendanceAction.BackToWork when shift != null:
                    shift.BreakMs += punch.CreateTime - breakStart;
                    break;
                case AttendanceAction.WorkEnd when shift != null:
                    shift.End = punch.CreateTime;
                    shift = null;
                    break;
            }
        }
        return shifts;
    }

    /// <summary>The demo staff member's day yesterday: 09:00 上班, 12:00 休息, 13:00 回座位, 18:00 下班.</summary>
    partial void SeedAttendance()
    {
        var staff = FindAccount("staff");
        var yesterday = DateTime.Today.AddDays(-1);
        foreach (var (hour, action, remark) in new[] { (9, AttendanceAction.WorkStart, ""), (12, AttendanceAction.Break, "午饭"), (13, AttendanceAction.BackToWork, ""), (18, AttendanceAction.WorkEnd, "") })
            Punches.Add(new AttendancePunch { PunchNo = NextNo(), Account = staff, Action = action, Remark = remark, CreateTime = new DateTimeOffset(yesterday.AddHours(hour)).ToUnixTimeMilliseconds() });
    }
}
