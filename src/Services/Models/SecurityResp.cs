/*
 * Responses that read back the security settings, mostly mirroring the update requests field for
 * field. The special-password response reports HasPassword rather than the password. The OTP
 * response carries the secret for an authenticator. SecurityProgressResp reports six feature
 * switches alongside a percentage.
 */
using System.Collections.Generic;

namespace telvolia.Services.Models
{
    public class WhitelistListResp
    {
        /// <summary>
        /// The switch comes back with the entries, so one call fills both the toggle and the list.
        /// </summary>
        public bool IsEnabled { get; set; }
        public int Total { get; set; }
        public List<WhitelistInfo> Datas { get; set; } = new List<WhitelistInfo>();
    }

    public class WhitelistInfo
    {
        public string Ip { get; set; } = string.Empty;
        public string Remark { get; set; } = string.Empty;
        public long CreateTime { get; set; }
    }

    public class SecurityProgressResp
    {
        public int Progress { get; set; }               // 百分比 0-100
        public bool WhitelistEnabled { get; set; }
        public bool LoginLockEnabled { get; set; }
        public bool SpecialPasswordEnabled { get; set; }
        public bool TgNotifyEnabled { get; set; }
        public bool BlockedTimeEnabled { get; set; }
        public bool OtpEnabled { get; set; }
    }

    public class SecurityLoginLockResp
    {
        public bool IsEnabled { get; set; }
        public int FailCount { get; set; }
        public int UnlockMode { get; set; }
        public int LockHours { get; set; }
        /// <summary>
        /// Carries the PIN back, whereas the special-password response carries only HasPassword.
        /// </summary>
        public string Pin { get; set; } = string.Empty;
    }

    public class SecuritySpecialPasswordResp
    {
        public bool IsEnabled { get; set; }
        public bool HasPassword { get; set; }           // 已设置特殊密码（密码本身不返回）
        public int Mode { get; set; }
        public int LockHours { get; set; }
    }

    public class SecurityTgNotifyResp
    {
        public bool IsEnabled { get; set; }
        public string TgNotifyId { get; set; } = string.Empty;

        public bool AttendanceTelegramEnabled { get; set; }
        public string AttendanceTelegramNotifyId { get; set; } = string.Empty;

        public bool MonitorTelegramEnabled { get; set; }
        public string MonitorTelegramNotifyId { get; set; } = string.Empty;
    }

    public class SecurityBlockedTimeResp
    {
        public List<SecurityBlockedTimeInfo> Datas { get; set; } = new List<SecurityBlockedTimeInfo>();
    }

    public class SecurityBlockedTimeInfo
    {
        /// <summary>
        /// The key that SecurityBlockedTimeDeleteReq takes.
        /// </summary>
        public long BlockedTimeNo { get; set; }
        public string Name { get; set; } = string.Empty;
        public string StartTime { get; set; } = string.Empty;
        public string EndTime { get; set; } = string.Empty;
    }

    public class SecurityOtpResp
    {
        public bool IsEnabled { get; set; }
        public string OtpSecret { get; set; } = string.Empty;       // base32, 填入验证器
    }

    public class SecurityLoginLockEmployeeResp
    {
        public bool IsEnabled { get; set; }
        public int FailCount { get; set; }
        public int UnlockMode { get; set; }
        public int LockHours { get; set; }
        public string Pin { get; set; } = string.Empty;
    }

    /// <summary>
    /// Carries the same WhitelistInfo rows as the account whitelist list, but without a Total.
    /// </summary>
    public class SecurityWhitelistEmployeeResp
    {
        public bool IsEnabled { get; set; }
        public List<WhitelistInfo> Datas { get; set; } = new List<WhitelistInfo>();
    }

    public class SecurityTgNotifyEmployeeResp
    {
        public bool IsEnabled { get; set; }
        public string TgNotifyId { get; set; } = string.Empty;
    }

    public class SecurityBlockedTimeEmployeeResp
    {
        public List<SecurityBlockedTimeInfo> Datas { get; set; } = new List<SecurityBlockedTimeInfo>();
    }
}
