// Stand-in server: sign-in (password, PIN, one-time code), registration, customer service and the marquee.
using OtpNet;
using telvolia.Constants;
using telvolia.Services.Models;

namespace ApiServer;

public static partial class StubServer
{
    private static void MapUser(WebApplication app, StubState state)
    {
        app.PostAnon<UserLoginReq>(state, "/api/user/login", req => state.Login(req.Username, req.Password));
        app.PostAnon<UserLoginUnlockPinReq>(state, "/api/user/login/pin", req => state.LoginWithPin(req.Username, req.LoginUnlockPin));
        app.PostAnon<UserLoginOtpReq>(state, "/api/user/login/otp", req => state.LoginWithOtp(req.Username, req.OtpCode));
        app.PostAnon<UserRegisterReq>(state, "/api/user/register", req =>
        {
            if (string.IsNullOrWhiteSpace(req.Username) || string.IsNullOrEmpty(req.Password))
                throw new StubError(400, "用户名和密码不能为空");
            if (state.FindAccount(req.Username) != null)
                throw new StubError(409, "用户名已存在");
            var account = state.AddAccount(req.Username, string.Empty, 1, (int)UserRole.UserRole_Basic);
            account.PasswordMd5 = req.Password;
            account.Email = req.Email ?? string.Empty;
            state.Notify(account, NotificationType.System, "欢迎", "欢迎使用云桌面");
            return new UserRegisterResp { SessionKey = state.OpenSession(account), Username = account.Username, AccountType = account.AccountType, AccountRole = account.AccountRole };
        });
        app.MapGet("/api/user/customerservice", (HttpContext ctx) => Results.Text($"{ctx.Request.Scheme}://{ctx.Request.Host}/customerservice"));
        app.MapGet("/customerservice", () => Results.Text("客服：请在工作日 9:00-18:00 联系我们。", "text/plain; charset=utf-8"));
        app.PostAnon<object>(state, "/api/messages/marquee", _ => new MessagesMarqueeResp
        {
            Datas = state.Marquee.Select((text, i) => new MessagesMarqueeInfo { MessageNo = i + 1, Content = text }).ToList()
        });
    }
}

public partial class StubState
{
    public List<string> Marquee { get; } = new() { "欢迎使用云桌面服务", "新用户充值后即可购买云机器" };

    public UserLoginResp Login(string username, string passwordMd5)
    {
        var account = FindAccount(username) ?? throw new StubError(400, "用户名或密码错误");
        CheckLock(account);
        if (account.PasswordMd5 != passwordMd5)
        {
            account.FailedLogins++;
            Log(account, MemberActionType.MemberLogin, "登录失败：密码错误", LogLevel.Warning);
            if (account.LoginLockEnabled && account.FailedLogins >= account.LoginLockFailCount)
            {
                account.LockedUntil = DateTime.UtcNow.AddHours(account.LoginLockHours);
                CheckLock(account);
            }
            throw new StubError(400, "用户名或密码错误");
        }
        if (account.Status != 1)
            throw new StubError(403, "帐户已停用");
        if (account.OtpEnabled)
        {
            account.OtpPendingUntil = DateTime.UtcNow.AddMinutes(5);
            throw new StubError(428, new UserLoginErrorResp { Errors = "请输入一次性验证码", OtpRequired = true });
        }
        return SignIn(account, "密码登录");
    }

    public UserLoginResp LoginWithPin(string username, string pin)
    {
        var account = FindAccount(username) ?? throw new StubError(404, "帐户不存在");
        if (account.LockedUntil == null || account.LoginLockUnlockMode != 2)
            throw new StubError(400, "帐户未锁定");
        if (string.IsNullOrEmpty(pin) || pin != account.LoginLockPin)
            throw new StubError(400, "PIN 错误");
        account.LockedUntil = null;
        account.FailedLogins = 0;
        if (account.Status != 1)
            throw new StubError(403, "帐户已停用");
        return SignIn(account, "PIN 解锁登录");
    }

    public UserLoginResp LoginWithOtp(string username, string code)
    {
        var account = FindAccount(username) ?? throw new StubError(404, "帐户不存在");
        if (account.OtpPendingUntil == null || account.OtpPendingUntil < DateTime.UtcNow)
            throw new StubError(400, "请先输入用户名和密码");
        if (!VerifyOtp(account, code))
            throw new StubError(400, "验证码错误");
        account.OtpPendingUntil = null;
        return SignIn(account, "一次性验证码登录");
    }

    public static bool VerifyOtp(Account account, string code) =>
        !string.IsNullOrEmpty(account.OtpSecret) && !string.IsNullOrEmpty(code) &&
        new Totp(Base32Encoding.ToBytes(account.OtpSecret)).VerifyTotp(code, out _, VerificationWindow.RfcSpecifiedNetworkDelay);

    /// <summary>A locked account answers 423 and says how it unlocks.</summary>
    private void CheckLock(Account account)
    {
        if (account.LockedUntil == null)
            return;
        if (account.LockedUntil <= DateTime.UtcNow)
        {
            account.LockedUntil = null;
            account.FailedLogins = 0;
            return;
        }
        var message = account.LoginLockUnlockMode == 2 ? "帐户已锁定，请输入 PIN 解锁" : $"帐户已锁定，请于 {account.LoginLockHours} 小时后再试";
        throw new StubError(423, new UserLoginErrorResp { Errors = message, IsLocked = true, UnlockMode = account.LoginLockUnlockMode });
    }

    private UserLoginResp SignIn(Account account, string how)
    {
        account.FailedLogins = 0;
        Log(account, MemberActionType.MemberLogin, $"{account.Username} {how}", LogLevel.Success);
        return new UserLoginResp
        {
            SessionKey = OpenSession(account),
            Username = account.Username,
            AccountType = account.AccountType,
            AccountRole = account.AccountRole,
            AttendacneEnabled = account.AttendanceEnabled,
            MonitorEnabled = account.MonitorEnabled,
            BusinessEnabled = account.BusinessEnabled,
            DomainEnabled = account.DomainEnabled,
            BannerEnabled = account.BannerEnabled,
        };
    }
}
