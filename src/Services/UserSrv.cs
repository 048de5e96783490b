/*
 * Account entry points: sign-in by password, pin or one-time code, registration, plan upgrade, and
 * the customer service link. Each successful call copies the session key and account fields from
 * the reply into Settings.Default and calls Save, which persists them for the other service
 * classes that read SessionKey. The assignments come only after the awaited request, so a failed
 * call leaves the stored session unchanged. The password paths send the password only after ToMD5,
 * while the pin and code paths send their input as given.
 */
using telvolia.Helper;
using telvolia.Properties;
using telvolia.Services.Models;
using System.Threading.Tasks;

namespace telvolia.Services
{
    public static class UserSrv
    {
        public static async Task LoginAsync(string username, string password, bool rememberUsername)
        {
            // rememberUsername is stored only by this method, not by the pin or code sign-ins.
            var req = new UserLoginReq
            {
                Username = username,
                Password = password.ToMD5()
            };

            var resp = await ApiClient.PostAsync<UserLoginResp>("/api/user/login", req);

            // 只缓存必要数据
            Settings.Default.SessionKey = resp.SessionKey;
            Settings.Default.Username = resp.Username;
            Settings.Default.AccountType = resp.AccountType;
            Settings.Default.AccountRole = resp.AccountRole;
            // The reply property names are used as they appear, including AttendacneEnabled.
            Settings.Default.AttendanceEnabled = resp.AttendacneEnabled;
            Settings.Default.MonitorEnabled = resp.MonitorEnabled;
            Settings.Default.BusinessEnabled = resp.BusinessEnabled;
            Settings.Default.DomainEnabled = resp.DomainEnabled;
            Settings.Default.BannerEnabled = resp.BannerEnabled;
            Settings.Default.RemeberUsername = rememberUsername;
            // Save writes every value set above at once; without it they would last only for this
            // run.
            Settings.Default.Save();
        }

        public static async Task RegisterAsync(string username, string password, string email)
        {
            var req = new UserRegisterReq
            {
                Username = username,
                Password = password.ToMD5(),
                Email = email
            };

            // Registration stores the key, name, type and role but not the feature switches, so
            // those keep whatever an earlier sign-in left in Settings.
            var resp = await ApiClient.PostAsync<UserRegisterResp>("/api/user/register", req);

            // 只缓存必要数据
            Settings.Default.SessionKey = resp.SessionKey;
            Settings.Default.Username = resp.Username;
            Settings.Default.AccountType = resp.AccountType;
            Settings.Default.AccountRole = resp.AccountRole;
            Settings.Default.Save();
        }

        public static async Task UpgradeAsync(long planNo)
        {
            var req = new UserUpgradeReq
            {
                SessionKey = Settings.Default.SessionKey,
                PlanNo = planNo,
            };

            var resp = await ApiClient.PostAsync<UserUpgradeResp>("/api/user/upgrade", req);

            // 只缓存必要数据
            Settings.Default.SessionKey = resp.SessionKey;
            // The reply brings a new SessionKey, which replaces the old one before Save.
            Settings.Default.Username = resp.Username;
            Settings.Default.AccountType = resp.AccountType;
            Settings.Default.AccountRole = resp.AccountRole;
            Settings.Default.Save();

            // The balance refresh runs after Save. GetBalanceAsync sets Balance without saving, so
            // the new balance stays in memory until a later Save.
            await WalletSrv.GetBalanceAsync();
        }

        public static async Task LoginPinAsync(string username, string pin)
        {
            // Pin sign-in needs no password: the pin is sent as typed, and the username alone
            // identifies the account.
            var req = new UserLoginUnlockPinReq
            {
                Username = username,
                LoginUnlockPin = pin,
            };

            // Same reply type and caching as LoginAsync, except that RemeberUsername is left as it
            // was.
            var resp = await ApiClient.PostAsync<UserLoginResp>("/api/user/login/pin", req);

            // 只缓存必要数据
            Settings.Default.SessionKey = resp.SessionKey;
            Settings.Default.Username = resp.Username;
            Settings.Default.AccountType = resp.AccountType;
            Settings.Default.AccountRole = resp.AccountRole;
            Settings.Default.AttendanceEnabled = resp.AttendacneEnabled;
            Settings.Default.MonitorEnabled = resp.MonitorEnabled;
            Settings.Default.BusinessEnabled = resp.BusinessEnabled;
            Settings.Default.DomainEnabled = resp.DomainEnabled;
            Settings.Default.BannerEnabled = resp.BannerEnabled;
            Settings.Default.Save();
        }

        public static async Task LoginOtpAsync(string username, string otp)
        {
            var req = new UserLoginOtpReq
            {
                Username = username,
                OtpCode = otp,
            };

            // Code sign-in sends the one-time code as given and caches the reply the same way as
            // the pin path.
            var resp = await ApiClient.PostAsync<UserLoginResp>("/api/user/login/otp", req);

            // 只缓存必要数据
            Settings.Default.SessionKey = resp.SessionKey;
            Settings.Default.Username = resp.Username;
            Settings.Default.AccountType = resp.AccountType;
            Settings.Default.AccountRole = resp.AccountRole;
            Settings.Default.AttendanceEnabled = resp.AttendacneEnabled;
            Settings.Default.MonitorEnabled = resp.MonitorEnabled;
            Settings.Default.BusinessEnabled = resp.BusinessEnabled;
            Settings.Default.DomainEnabled = resp.DomainEnabled;
            Settings.Default.BannerEnabled = resp.BannerEnabled;
            Settings.Default.Save();
        }

        public static async Task<string> CustomerServiceUrlAsync()
        {
            // A plain GET with no session key, returning the decoded string directly.
            var res = await ApiClient.GetAsync<string>("api/user/customerservice");
            return res;
        }
    }
}
