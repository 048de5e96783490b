// Stand-in server: the security settings of an account and the staff rules of an enterprise.
using System.Net;
using OtpNet;
using telvolia.Constants;
using telvolia.Helper;
using telvolia.Services.Models;

namespace ApiServer;

public static partial class StubServer
{
    static partial void MapSecurity(WebApplication app, StubState state)
    {
        app.Post<BaseReq>(state, "/api/security/progress", (account, _) => state.Progress(account));
        app.Put<PasswordUpdateReq>(state, "/api/security/password/update", (account, req) => state.ChangePassword(account, req.OldPassword, req.NewPassword));

        app.Post<BaseReq>(state, "/api/security/whitelist/list", (account, _) => new WhitelistListResp
        {
            IsEnabled = account.Security.WhitelistEnabled,
            Total = account.Security.Whitelist.Count,
            Datas = StubState.Copy(account.Security.Whitelist)
        });
        app.Post<WhitelistAddReq>(state, "/api/security/whitelist/add", (account, req) =>
        {
            var ip = StubState.CheckIp(req.Ip);
            if (account.Security.Whitelist.Any(w => w.Ip == ip))
                throw new StubError(409, "该 IP 已在白名单中");
            account.Security.Whitelist.Add(new WhitelistInfo { Ip = ip, Remark = req.Remark ?? string.Empty, CreateTime = StubState.Now() });
            state.Log(account, MemberActionType.SecuritySetting, $"添加白名单 IP {ip}");
            return null;
        });
        app.Delete<WhitelistDeleteReq>(state, "/api/security/whitelist/delete", (account, req) =>
        {
            var entry = account.Security.Whitelist.FirstOrDefault(w => w.Ip == req.Ip) ?? throw new StubError(404, "白名单中没有该 IP");
            if (account.Security.WhitelistEnabled && account.Security.Whitelist.Count == 1)
                throw new StubError(409, "白名单开启时至少保留一个 IP");
            account.Security.Whitelist.Remove(entry);
            state.Log(account, MemberActionType.SecuritySetting, $"删除白名单 IP {entry.Ip}");
            return null;
        });
        app.Put<WhitelistUpdateReq>(state, "/api/security/whitelist/update", (account, req) =>
        {
            if (req.IsEnabled && account.Security.Whitelist.Count == 0)
                throw new StubError(400, "请先添加白名单 IP");
            account.Security.WhitelistEnabled = req.IsEnabled;
            state.Log(account, MemberActionType.SecuritySetting, req.IsEnabled ? "开启 IP 白名单" : "关闭 IP 白名单");
            return null;
        });

        app.Post<BaseReq>(state, "/api/security/loginlock/info", (account, _) => new SecurityLoginLockResp
        {
            IsEnabled = account.LoginLockEnabled,
            FailCount = account.LoginLockFailCount,
            UnlockMode = account.LoginLockUnlockMode,
            LockHours = account.LoginLockHours,
            Pin = account.LoginLockPin
        });
        app.Put<SecurityLoginLockUpdateReq>(state, "/api/security/loginlock/update", (account, req) =>
        {
            var rule = StubState.CheckLoginLock(req.IsEnabled, req.FailCount, req.UnlockMode, req.LockHours, req.Pin);
            StubState.ApplyLoginLock(account, rule);
            state.Log(account, MemberActionType.SecuritySetting, req.IsEnabled ? $"开启登录锁定：失败 {req.FailCount} 次锁定" : "关闭登录锁定");
            return null;
        });

        app.Post<BaseReq>(state, "/api/security/specialpassword/info", (account, _) => new SecuritySpecialPasswordResp
        {
            IsEnabled = account.Security.SpecialPasswordEnabled,
            HasPassword = account.Security.SpecialPasswordMd5 != string.Empty,
            Mode = account.Security.SpecialPasswordMode,
            LockHours = account.Security.SpecialPasswordLockHours
        });
        app.Put<SecuritySpecialPasswordUpdateReq>(state, "/api/security/specialpassword/update", (account, req) =>
        {
            if (req.Mode != 1 && req.Mode != 2)
                throw new StubError(400, "模式无效");
            if (req.Mode == 1 && req.LockHours < 1)
                throw new StubError(400, "锁定时长至少 1 小时");
            var pwd = req.SpecialPwd ?? string.Empty;
            if (pwd == string.Empty.ToMD5())
                pwd = string.Empty;
            if (pwd != string.Empty && pwd == account.PasswordMd5)
                throw new StubError(400, "特殊密码不能与登录密码相同");
            if (req.IsEnabled && pwd == string.Empty && account.Security.SpecialPasswordMd5 == string.Empty)
                throw new StubError(400, "请设置特殊密码");
            var security = account.Security;
            if (pwd != string.Empty)
                security.SpecialPasswordMd5 = pwd;
            security.SpecialPasswordEnabled = req.IsEnabled;
            security.SpecialPasswordMode = req.Mode;
            security.SpecialPasswordLockHours = req.LockHours;
            state.Log(account, MemberActionType.SecuritySetting, req.IsEnabled ? "开启特殊密码" : "关闭特殊密码");
            return null;
        });

        app.Post<BaseReq>(state, "/api/security/tgnotify/info", (account, _) => new SecurityTgNotifyResp
        {
            IsEnabled = account.Security.TgNotify.IsEnabled,
            TgNotifyId = account.Security.TgNotify.TgNotifyId,
            AttendanceTelegramEnabled = account.Security.TgNotify.AttendanceTelegramEnabled,
            AttendanceTelegramNotifyId = account.Security.TgNotify.AttendanceTelegramNotifyId,
            MonitorTelegramEnabled = account.Security.TgNotify.MonitorTelegramEnabled,
            MonitorTelegramNotifyId = account.Security.TgNotify.MonitorTelegramNotifyId
        });
        app.Put<SecurityTgNotifyUpdateReq>(state, "/api/security/tgnotify/update", (account, req) =>
        {
            StubState.CheckTgChannel(req.IsEnabled, req.TgNotifyId);
            StubState.CheckTgChannel(req.AttendanceTelegramEnabled, req.AttendanceTelegramNotifyId);
            StubState.CheckTgChannel(req.MonitorTelegramEnabled, req.MonitorTelegramNotifyId);
            req.SessionKey = string.Empty;
            account.Security.TgNotify = req;
            state.Log(account, MemberActionType.SecuritySetting, "保存 Telegram 通知设置");
            return null;
        });

        app.Post<BaseReq>(state, "/api/security/blockedtime/info", (account, _) => new SecurityBlockedTimeResp { Datas = StubState.Copy(account.Security.BlockedTimes) });
        app.Post<SecurityBlockedTimeAddReq>(state, "/api/security/blockedtime/add", (account, req) =>
        {
            var item = state.CheckBlockedTime(new SecurityBlockedTimeInfo { Name = req.Name, StartTime = req.StartTime, EndTime = req.EndTime });
            account.Security.BlockedTimes.Add(item);
            state.Log(account, MemberActionType.SecuritySetting, $"添加禁用时间段 {item.Name} {item.StartTime}-{item.EndTime}");
            return null;
        });
        app.Delete<SecurityBlockedTimeDeleteReq>(state, "/api/security/blockedtime/delete", (account, req) =>
        {
            var item = account.Security.BlockedTimes.FirstOrDefault(b => b.BlockedTimeNo == req.BlockedTimeNo) ?? throw new StubError(404, "禁用时间段不存在");
            account.Security.BlockedTimes.Remove(item);
            state.Log(account, MemberActionType.SecuritySetting, $"删除禁用时间段 {item.Name}");
            return null;
        });
        app.Put<SecurityBlockedTimeUpdateReq>(state, "/api/security/blockedtime/update", (account, req) =>
        {
            account.Security.BlockedTimes = state.CheckBlockedTimes(req.BlockedTimeDatas);
            state.Log(account, MemberActionType.SecuritySetting, $"保存禁用时间段（{account.Security.BlockedTimes.Count} 个）");
            return null;
        });

        app.Post<BaseReq>(state, "/api/security/otp/info", (account, _) =>
        {
            // The secret is made on first view, to be entered in an authenticator and verified before it can be switched on.
            if (string.IsNullOrEmpty(account.OtpSecret))
            {
                account.OtpSecret = Base32Encoding.ToString(KeyGeneration.GenerateRandomKey(20));
                account.Security.OtpVerified = false;
            }
            return new SecurityOtpResp { IsEnabled = account.OtpEnabled, OtpSecret = account.OtpSecret };
        });
        app.Put<SecurityOtpUpdateReq>(state, "/api/security/otp/update", (account, req) =>
        {
            if (req.IsEnabled && (string.IsNullOrEmpty(account.OtpSecret) || !account.Security.OtpVerified))
                throw new StubError(400, "请先用验证器验证一次性验证码");
            account.OtpEnabled = req.IsEnabled;
            state.Log(account, MemberActionType.SecuritySetting, req.IsEnabled ? "开启一次性验证码" : "关闭一次性验证码");
            return null;
        });
        app.Post<SecurityOtpVerifyReq>(state, "/api/security/otp/verify", (account, req) =>
        {
            if (!StubState.VerifyOtp(account, req.OtpCode))
                throw new StubError(400, "验证码错误");
            account.Security.OtpVerified = true;
            return null;
        });

        // The rules for the enterprise's staff, kept on the enterprise's account.
        app.Post<BaseReq>(state, "/api/security/loginlock/employee", (account, _) =>
        {
            StubState.RequireEnterprise(account);
            var rule = account.Security.EmployeeLoginLock;
            return new SecurityLoginLockEmployeeResp { IsEnabled = rule.IsEnabled, FailCount = rule.FailCount, UnlockMode = rule.UnlockMode, LockHours = rule.LockHours, Pin = rule.Pin };
        });
        app.Put<SecurityLoginLockEmployeeUpdateReq>(state, "/api/security/loginlock/employee/update", (account, req) =>
        {
            StubState.RequireEnterprise(account);
            var rule = StubState.CheckLoginLock(req.IsEnabled, req.FailCount, req.UnlockMode, req.LockHours, req.Pin);
            account.Security.EmployeeLoginLock = rule;
            // Sign-in reads each staff member's own lock, so the rule is written onto every staff member.
            foreach (var staff in state.Employees(account))
                StubState.ApplyLoginLock(staff, rule);
            state.Log(account, MemberActionType.SecuritySetting, req.IsEnabled ? $"开启员工登录锁定：失败 {req.FailCount} 次锁定" : "关闭员工登录锁定");
            return null;
        });
        app.Post<BaseReq>(state, "/api/security/whitelist/employee", (account, _) =>
        {
            StubState.RequireEnterprise(account);
            return new SecurityWhitelistEmployeeResp { IsEnabled = account.Security.EmployeeWhitelistEnabled, Datas = StubState.Copy(account.Security.EmployeeWhitelist) };
        });
        app.Put<SecurityWhitelistEmployeeUpdateReq>(state, "/api/security/whitelist/employee/update", (account, req) =>
        {
            StubState.RequireEnterprise(account);
            var list = new List<WhitelistInfo>();
            foreach (var entry in req.WhitelistDatas ?? new List<WhitelistInfo>())
            {
                var ip = StubState.CheckIp(entry.Ip);
                if (list.Any(w => w.Ip == ip))
                    throw new StubError(409, $"IP {ip} 重复");
                list.Add(new WhitelistInfo { Ip = ip, Remark = entry.Remark ?? string.Empty, CreateTime = entry.CreateTime > 0 ? entry.CreateTime : StubState.Now() });
            }
            if (req.IsEnabled && list.Count == 0)
                throw new StubError(400, "请先添加白名单 IP");
            account.Security.EmployeeWhitelistEnabled = req.IsEnabled;
            account.Security.EmployeeWhitelist = list;
            state.Log(account, MemberActionType.SecuritySetting, $"保存员工 IP 白名单（{list.Count} 个，{(req.IsEnabled ? "开启" : "关闭")}）");
            return null;
        });
        app.Post<BaseReq>(state, "/api/security/tgnotify/employee", (account, _) =>
        {
            StubState.RequireEnterprise(account);
            return new SecurityTgNotifyEmployeeResp { IsEnabled = account.Security.EmployeeTgNotifyEnabled, TgNotifyId = account.Security.EmployeeTgNotifyId };
        });
        app.Put<SecurityTgNotifyEmployeeUpdateReq>(state, "/api/security/tgnotify/employee/update", (account, req) =>
        {
            StubState.RequireEnterprise(account);
            StubState.CheckTgChannel(req.IsEnabled, req.TgNotifyId);
            account.Security.EmployeeTgNotifyEnabled = req.IsEnabled;
            account.Security.EmployeeTgNotifyId = req.TgNotifyId ?? string.Empty;
            state.Log(account, MemberActionType.SecuritySetting, "保存员工 Telegram 通知设置");
            return null;
        });
        app.Post<BaseReq>(state, "/api/security/blockedtime/employee", (account, _) =>
        {
            StubState.RequireEnterprise(account);
            return new SecurityBlockedTimeEmployeeResp { Datas = StubState.Copy(account.Security.EmployeeBlockedTimes) };
        });
        app.Put<SecurityBlockedTimeEmployeeUpdateReq>(state, "/api/security/blockedtime/employee/update", (account, req) =>
        {
            StubState.RequireEnterprise(account);
            account.Security.EmployeeBlockedTimes = state.CheckBlockedTimes(req.BlockedTimeDatas);
            state.Log(account, MemberActionType.SecuritySetting, $"保存员工禁用时间段（{account.Security.EmployeeBlockedTimes.Count} 个）");
            return null;
        });
    }
}

/// <summary>The security settings of an account that sign-in does not read (the login lock and OTP are Account's own members).</summary>
public class SecuritySettings
{
    public bool WhitelistEnabled { get; set; }
    public List<WhitelistInfo> Whitelist { get; set; } = new();
    public bool SpecialPasswordEnabled { get; set; }
    public string SpecialPasswordMd5 { get; set; } = string.Empty;
    public int SpecialPasswordMode { get; set; } = 1;
    public int SpecialPasswordLockHours { get; set; } = 1;
    public SecurityTgNotifyUpdateReq TgNotify { get; set; } = new();
    public List<SecurityBlockedTimeInfo> BlockedTimes { get; set; } = new();
    /// <summary>A right code was verified against the current secret, so OTP may be switched on.</summary>
    public bool OtpVerified { get; set; }

    // The enterprise's rules for its staff.
    public SecurityLoginLockUpdateReq EmployeeLoginLock { get; set; } = new() { FailCount = 5, UnlockMode = 1, LockHours = 1 };
    public bool EmployeeWhitelistEnabled { get; set; }
    public List<WhitelistInfo> EmployeeWhitelist { get; set; } = new();
    public bool EmployeeTgNotifyEnabled { get; set; }
    public string EmployeeTgNotifyId { get; set; } = string.Empty;
    public List<SecurityBlockedTimeInfo> EmployeeBlockedTimes { get; set; } = new();
}

public partial class Account
{
    public SecuritySettings Security { get; } = new();
}

public partial class StubState
{
    partial void SeedSecurity()
    {
        var enterprise = FindAccount("enterprise");
        enterprise.Security.Whitelist.Add(new WhitelistInfo { Ip = "127.0.0.1", Remark = "本机", CreateTime = Now() });
        enterprise.Security.EmployeeBlockedTimes.Add(new SecurityBlockedTimeInfo { BlockedTimeNo = NextNo(), Name = "午夜维护", StartTime = "00:00", EndTime = "06:00" });
    }

    /// <summary>The share of the six protections that are on, 0-100.</summary>
    public SecurityProgressResp Progress(Account account)
    {
        var resp = new SecurityProgressResp
        {
            WhitelistEnabled = account.Security.WhitelistEnabled,
            LoginLockEnabled = account.LoginLockEnabled,
            SpecialPasswordEnabled = account.Security.SpecialPasswordEnabled,
            TgNotifyEnabled = account.Security.TgNotify.IsEnabled,
            BlockedTimeEnabled = account.Security.BlockedTimes.Count > 0,
            OtpEnabled = account.OtpEnabled
        };
        var on = new[] { resp.WhitelistEnabled, resp.LoginLockEnabled, resp.SpecialPasswordEnabled, resp.TgNotifyEnabled, resp.BlockedTimeEnabled, resp.OtpEnabled }.Count(x => x);
        resp.Progress = on * 100 / 6;
        return resp;
    }

    /// <summary>Checks the old password's MD5, stores the new one and ends the account's sessions.</summary>
    public object ChangePassword(Account account, string oldMd5, string newMd5)
    {
        if (string.IsNullOrEmpty(newMd5) || newMd5 == string.Empty.ToMD5())
            throw new StubError(400, "新密码不能为空");
        if (oldMd5 != account.PasswordMd5)
            throw new StubError(400, "原密码错误");
        if (newMd5 == account.PasswordMd5)
            throw new StubError(400, "新密码不能与原密码相同");
        account.PasswordMd5 = newMd5;
        EndSessions(account);
        Log(account, MemberActionType.SecuritySetting, "修改登录密码");
        return null;
    }

    public static string CheckIp(string ip)
    {
        if (string.IsNullOrWhiteSpace(ip) || !IPAddress.TryParse(ip.Trim(), out var address))
            throw new StubError(400, "IP 格式错误");
        return address.ToString();
    }

    public static SecurityLoginLockUpdateReq CheckLoginLock(bool enabled, int failCount, int unlockMode, int lockHours, string pin)
    {
        if (enabled)
        {
            if (failCount < 1 || failCount > 20)
                throw new StubError(400, "失败次数须在 1-20 之间");
            if (unlockMode != 1 && unlockMode != 2)
                throw new StubError(400, "解锁方式无效");
            // Sign-in keeps every lock LockHours long; with PIN unlock the PIN can end it sooner.
            if (lockHours < 1 || lockHours > 720)
                throw new StubError(400, "锁定时长须在 1-720 小时之间");
            if (unlockMode == 2 && (string.IsNullOrEmpty(pin) || pin.Length < 4 || pin.Length > 8 || !pin.All(char.IsAsciiDigit)))
                throw new StubError(400, "PIN 须为 4-8 位数字");
        }
        return new SecurityLoginLockUpdateReq { IsEnabled = enabled, FailCount = failCount, UnlockMode = unlockMode, LockHours = lockHours, Pin = pin ?? string.Empty };
    }

    /// <summary>Writes a lock rule onto the members sign-in reads.</summary>
    public static void ApplyLoginLock(Account account, SecurityLoginLockUpdateReq rule)
    {
        account.LoginLockEnabled = rule.IsEnabled;
        if (rule.IsEnabled)
        {
            account.LoginLockFailCount = rule.FailCount;
            account.LoginLockUnlockMode = rule.UnlockMode;
            account.LoginLockHours = rule.LockHours;
            account.LoginLockPin = rule.Pin;
        }
        account.FailedLogins = 0;
    }

    public static void CheckTgChannel(bool enabled, string notifyId)
    {
        if (enabled && string.IsNullOrWhiteSpace(notifyId))
            throw new StubError(400, "请填写 Telegram 通知 ID");
    }

    /// <summary>A named range of "HH:mm" times (it may cross midnight); a new one gets a number.</summary>
    public SecurityBlockedTimeInfo CheckBlockedTime(SecurityBlockedTimeInfo item)
    {
        if (string.IsNullOrWhiteSpace(item.Name))
            throw new StubError(400, "请填写名称");
        if (!TimeOnly.TryParseExact(item.StartTime ?? "", "HH:mm", out var start) || !TimeOnly.TryParseExact(item.EndTime ?? "", "HH:mm", out var end))
            throw new StubError(400, "时间格式应为 HH:mm");
        if (start == end)
            throw new StubError(400, "开始时间与结束时间不能相同");
        return new SecurityBlockedTimeInfo { BlockedTimeNo = item.BlockedTimeNo > 0 ? item.BlockedTimeNo : NextNo(), Name = item.Name.Trim(), StartTime = item.StartTime, EndTime = item.EndTime };
    }

    public List<SecurityBlockedTimeInfo> CheckBlockedTimes(List<SecurityBlockedTimeInfo> items)
    {
        var list = (items ?? new List<SecurityBlockedTimeInfo>()).Select(CheckBlockedTime).ToList();
        if (list.GroupBy(b => b.BlockedTimeNo).Any(g => g.Count() > 1))
            throw new StubError(400, "禁用时间段编号重复");
        return list;
    }

    public static List<WhitelistInfo> Copy(List<WhitelistInfo> list) =>
        list.Select(w => new WhitelistInfo { Ip = w.Ip, Remark = w.Remark, CreateTime = w.CreateTime }).ToList();

    public static List<SecurityBlockedTimeInfo> Copy(List<SecurityBlockedTimeInfo> list) =>
        list.Select(b => new SecurityBlockedTimeInfo { BlockedTimeNo = b.BlockedTimeNo, Name = b.Name, StartTime = b.StartTime, EndTime = b.EndTime }).ToList();
}
