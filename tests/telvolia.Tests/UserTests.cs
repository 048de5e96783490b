using OtpNet;
using System;
using System.Threading.Tasks;
using telvolia.Helper;
using telvolia.Properties;
using telvolia.Services;
using telvolia.Services.Models;
using Xunit;

namespace telvolia.Tests
{
    public class UserTests
    {
        [Fact]
        public async Task PasswordSignInStoresSessionRoleAndFlags()
        {
            _ = Stub.State;
            await UserSrv.LoginAsync("enterprise", "enterprise123", true);

            Assert.False(string.IsNullOrEmpty(Settings.Default.SessionKey));
            Assert.Equal("enterprise", Settings.Default.Username);
            Assert.Equal(2, Settings.Default.AccountRole);
            Assert.Equal(1, Settings.Default.AccountType);
            Assert.True(Settings.Default.AttendanceEnabled);
            Assert.True(Settings.Default.MonitorEnabled);
            Assert.True(Settings.Default.RemeberUsername);
        }

        [Fact]
        public async Task WrongPasswordRaisesTheServersMessage()
        {
            var ex = await Assert.ThrowsAsync<ApiException>(() => Stub.LoginAsync("basic", "wrong"));
            Assert.Equal(400, ex.StatusCode);
            Assert.Equal("用户名或密码错误", ex.Message);
        }

        [Fact]
        public async Task LockedAccountSignsInThroughThePin()
        {
            var account = await Stub.NewAccountAsync();
            lock (Stub.State)
            {
                account.LoginLockEnabled = true;
                account.LoginLockFailCount = 2;
                account.LoginLockUnlockMode = 2;
                account.LoginLockPin = "2468";
            }

            await Assert.ThrowsAsync<ApiException>(() => Stub.LoginAsync(account.Username, "wrong"));
            var locked = await Assert.ThrowsAsync<LoginErrorException>(() => Stub.LoginAsync(account.Username, "wrong"));
            Assert.True(locked.LoginError.IsLocked);
            Assert.Equal(2, locked.LoginError.UnlockMode);
            // The right password does not pass a lock.
            await Assert.ThrowsAsync<LoginErrorException>(() => Stub.LoginAsync(account.Username, "pass123"));

            await Assert.ThrowsAsync<ApiException>(() => UserSrv.LoginPinAsync(account.Username, "0000"));
            Settings.Default.SessionKey = "";
            await UserSrv.LoginPinAsync(account.Username, "2468");
            Assert.False(string.IsNullOrEmpty(Settings.Default.SessionKey));
            Assert.Equal(account.Username, Settings.Default.Username);
        }

        [Fact]
        public async Task OneTimeCodeAccountSignsInThroughTheCode()
        {
            var account = await Stub.NewAccountAsync();
            var secret = Base32Encoding.ToString(KeyGeneration.GenerateRandomKey(20));
            lock (Stub.State)
            {
                account.OtpEnabled = true;
                account.OtpSecret = secret;
            }

            var ex = await Assert.ThrowsAsync<LoginErrorException>(() => Stub.LoginAsync(account.Username, "pass123"));
            Assert.True(ex.LoginError.OtpRequired);
            await Assert.ThrowsAsync<ApiException>(() => UserSrv.LoginOtpAsync(account.Username, "000000x"));

            Settings.Default.SessionKey = "";
            var code = new Totp(Base32Encoding.ToBytes(secret)).ComputeTotp();
            await UserSrv.LoginOtpAsync(account.Username, code);
            Assert.False(string.IsNullOrEmpty(Settings.Default.SessionKey));
        }

        [Fact]
        public async Task RegistrationSignsInAsBasicAndRefusesATakenName()
        {
            _ = Stub.State;
            var name = "reg" + Guid.NewGuid().ToString("N").Substring(0, 8);
            await UserSrv.RegisterAsync(name, "secret1", name + "@example.com");
            Assert.Equal(name, Settings.Default.Username);
            Assert.Equal(1, Settings.Default.AccountRole);

            var ex = await Assert.ThrowsAsync<ApiException>(() => UserSrv.RegisterAsync(name, "other", ""));
            Assert.Equal(409, ex.StatusCode);
        }

        [Fact]
        public async Task StaleSessionRaises401AndClearsTheSession()
        {
            await Stub.LoginAsync("basic", "basic123");
            Settings.Default.SessionKey = "stale";
            var raised = false;
            Action handler = () => raised = true;
            AuthSession.Unauthorized += handler;
            try
            {
                var ex = await Assert.ThrowsAsync<ApiException>(() => WalletSrv.GetBalanceAsync());
                Assert.Equal(401, ex.StatusCode);
            }
            finally
            {
                AuthSession.Unauthorized -= handler;
            }
            Assert.True(raised);
            Assert.Equal("", Settings.Default.SessionKey);
        }
    }
}
