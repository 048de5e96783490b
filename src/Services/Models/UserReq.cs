/*
 * Requests for sign-in, registration, PIN unlock, OTP sign-in and plan upgrade. The unlock and OTP
 * requests name the user again rather than carrying a session, and only the upgrade request
 * extends the base request.
 */
namespace telvolia.Services.Models
{
    // Sign-in and registration requests carry no session key, so they have no base class.
    public class UserLoginReq
    {
        public string Username { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;       // MD5
    }

    public class UserRegisterReq
    {
        public string Username { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;       // MD5
        public string Email { get; set; } = string.Empty;
    }

    public class UserLoginUnlockPinReq
    {
        public string Username { get; set; } = string.Empty;
        public string LoginUnlockPin { get; set; } = string.Empty; // 明文
    }

    public class UserLoginOtpReq
    {
        public string Username { get; set; } = string.Empty;
        public string OtpCode { get; set; } = string.Empty;
    }

    public class UserUpgradeReq : BaseReq
    {
        public long PlanNo { get; set; }
    }
}
