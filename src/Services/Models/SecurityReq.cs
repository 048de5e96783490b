/*
 * Requests that change account security settings: the IP whitelist, the login lock, a special
 * password, Telegram notifications, blocked time windows and OTP, plus Employee variants of
 * several of these. Every class extends the shared base request. The account whitelist changes one
 * IP at a time, with a separate switch. The employee whitelist request sends its switch and the
 * whole list together.
 */
using System.Collections.Generic;

namespace telvolia.Services.Models
{
    public class WhitelistAddReq : BaseReq
    {
        public string Ip { get; set; } = string.Empty;
        public string Remark { get; set; } = string.Empty;
    }

    /// <summary>
    /// Entries are identified by their IP string; there is no entry number.
    /// </summary>
    public class WhitelistDeleteReq : BaseReq
    {
        public string Ip { get; set; } = string.Empty;
    }

    /// <summary>
    /// Carries only the switch, no entries.
    /// </summary>
    public class WhitelistUpdateReq : BaseReq
    {
        public bool IsEnabled { get; set; }
    }

    public class PasswordUpdateReq : BaseReq
    {
        public string OldPassword { get; set; } = string.Empty;     // MD5
        public string NewPassword { get; set; } = string.Empty;     // MD5
    }

    /// <summary>
    /// Same fields as SecurityLoginLockEmployeeUpdateReq and SecurityLoginLockResp.
    /// </summary>
    public class SecurityLoginLockUpdateReq : BaseReq
    {
        public bool IsEnabled { get; set; }
        public int FailCount { get; set; }
        public int UnlockMode { get; set; }
        public int LockHours { get; set; }
        public string Pin { get; set; } = string.Empty;
    }

    public class SecuritySpecialPasswordUpdateReq : BaseReq
    {
        public bool IsEnabled { get; set; }
        public string SpecialPwd { get; set; } = string.Empty;      // MD5, 空字符串表示不修改密码
        public int Mode { get; set; }                               // 1 锁定帐户 LockHours 小时, 2 锁定帐户直至解锁
        public int LockHours { get; set; }
    }

    public class SecurityTgNotifyUpdateReq : BaseReq
    {
        public bool IsEnabled { get; set; }
        /// <summary>
        /// Each of the three notification kinds has its own switch and its own notify id, so they
        /// can be set apart from one another.
        /// </summary>
        public string TgNotifyId { get; set; } = string.Empty;

        public bool AttendanceTelegramEnabled { get; set; }
        public string AttendanceTelegramNotifyId { get; set; } = string.Empty;

        public bool MonitorTelegramEnabled { get; set; }
        public string MonitorTelegramNotifyId { get; set; } = string.Empty;
    }

    public class SecurityBlockedTimeUpdateReq : BaseReq
    {
        /// <summary>
        /// Carries the full set of blocked times in one request, each with its BlockedTimeNo.
        /// </summary>
        public List<SecurityBlockedTimeInfo> BlockedTimeDatas { get; set; } = new List<SecurityBlockedTimeInfo>();
    }

    /// <summary>
    /// Has no BlockedTimeNo, and StartTime and EndTime are plain strings.
    /// </summary>
    public class SecurityBlockedTimeAddReq : BaseReq
    {
        public string Name { get; set; } = string.Empty;
        public string StartTime { get; set; } = string.Empty;
        public string EndTime { get; set; } = string.Empty;
    }

    public class SecurityBlockedTimeDeleteReq : BaseReq
    {
        public long BlockedTimeNo { get; set; }
    }

    public class SecurityOtpUpdateReq : BaseReq
    {
        public bool IsEnabled { get; set; }
    }

    public class SecurityOtpVerifyReq : BaseReq
    {
        public string OtpCode { get; set; } = string.Empty;
    }

    public class SecurityLoginLockEmployeeUpdateReq : BaseReq
    {
        public bool IsEnabled { get; set; }
        public int FailCount { get; set; }
        public int UnlockMode { get; set; }
        public int LockHours { get; set; }
        public string Pin { get; set; } = string.Empty;
    }

    public class SecurityWhitelistEmployeeUpdateReq : BaseReq
    {
        public bool IsEnabled { get; set; }
        /// <summary>
        /// Sends the whole list of WhitelistInfo items, CreateTime included.
        /// </summary>
        public List<WhitelistInfo> WhitelistDatas { get; set; } = new List<WhitelistInfo>();
    }

    public class SecurityTgNotifyEmployeeUpdateReq : BaseReq
    {
        public bool IsEnabled { get; set; }
        public string TgNotifyId { get; set; } = string.Empty;
    }

    public class SecurityBlockedTimeEmployeeUpdateReq : BaseReq
    {
        public List<SecurityBlockedTimeInfo> BlockedTimeDatas { get; set; } = new List<SecurityBlockedTimeInfo>();
    }
}
