/*
 * Results of sign-in, registration and upgrade. Each successful result hands back a SessionKey
 * with the user's name, account type and role, and sign-in also reports which feature areas are
 * on. A refused sign-in uses UserLoginErrorResp, which extends ErrorResp.
 */
namespace telvolia.Services.Models
{
    public class UserLoginResp
    {
        public string SessionKey { get; set; } = string.Empty;
        public string Username { get; set; } = string.Empty;
        public int AccountType { get; set; }            // 1: 主账号, 2: 子账号
        public int AccountRole { get; set; }            // UserRole
        public bool AttendacneEnabled { get; set; }     // 拼写与服务端字段一致
        public bool MonitorEnabled { get; set; }
        public bool BusinessEnabled { get; set; }
        public bool DomainEnabled { get; set; }
        public bool BannerEnabled { get; set; }
    }

    /// <summary>
    /// A sign-in refusal that names the second step: a PIN unlock when IsLocked, an OTP code when
    /// OtpRequired.
    /// </summary>
    public class UserLoginErrorResp : ErrorResp
    {
        public bool IsLocked { get; set; }
        public int UnlockMode { get; set; }             // 同 SecurityLoginLockUpdateReq.UnlockMode
        public bool OtpRequired { get; set; }
    }

    public class UserRegisterResp
    {
        public string SessionKey { get; set; } = string.Empty;
        public string Username { get; set; } = string.Empty;
        public int AccountType { get; set; }
        public int AccountRole { get; set; }
    }

    /// <summary>
    /// Same shape as UserRegisterResp; the upgraded role comes back in AccountRole.
    /// </summary>
    public class UserUpgradeResp
    {
        public string SessionKey { get; set; } = string.Empty;
        public string Username { get; set; } = string.Empty;
        public int AccountType { get; set; }
        public int AccountRole { get; set; }
    }
}
