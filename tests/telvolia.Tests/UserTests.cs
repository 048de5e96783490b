/*
 * Exercises sign-in, registration, the customer service link, error raising and the handling of a
 * stale session, through UserSrv, ApiClient and AuthSession. It uses the accounts named
 * "enterprise" and "basic" that already exist on the server, plus generated names for
 * registration.
 */
using System;
using System.Threading.Tasks;
using telvolia.Constants;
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
            // Reading Stub.State starts the server and sets ApiUrl before UserSrv is called
            // directly, which Stub.LoginAsync would otherwise do.
            _ = Stub.State;
            await UserSrv.LoginAsync("enterprise", "enterprise123", true);

            Assert.False(string.IsNullOrEmpty(Settings.Default.SessionKey));
            Assert.Equal("enterprise", Settings.Default.Username);
            Assert.Equal((int)UserRole.UserRole_Operator, Settings.Default.AccountRole);
            // Main accounts have account type 1.
            Assert.Equal(1, Settings.Default.AccountType);
            Assert.True(Settings.Default.AttendanceEnabled);
            Assert.True(Settings.Default.MonitorEnabled);
        }

        [Fact]
        public async Task WrongPasswordRaisesTheServersMessage()
        {
            // Stub.LoginAsync starts the server itself, so this test needs no separate start.
            var ex = await Assert.ThrowsAsync<ApiException>(() => Stub.LoginAsync("basic", "wrong"));
            Assert.Equal(400, ex.StatusCode);
            Assert.Equal("用户名或密码错误", ex.Message);
        }

        [Fact]
        public async Task RegistrationSignsInAsBasicAndRefusesATakenName()
        {
            _ = Stub.State;
            // A unique name keeps registration clear of names left on the server by earlier runs
            // or tests.
            var name = "reg" + Guid.NewGuid().ToString("N").Substring(0, 8);
            await UserSrv.RegisterAsync(name, "secret1", name + "@example.com");
            Assert.Equal(name, Settings.Default.Username);
            Assert.Equal((int)UserRole.UserRole_Basic, Settings.Default.AccountRole);

            // Registering a name that is already taken is a conflict (409), whatever the other
            // fields are.
            var ex = await Assert.ThrowsAsync<ApiException>(() => UserSrv.RegisterAsync(name, "other", ""));
            Assert.Equal(409, ex.StatusCode);
        }

        [Fact]
        public async Task CustomerServiceLinkIsTheServersTextAndAnErrorStatusIsRaisedNotReturned()
        {
            _ = Stub.State;
            Assert.EndsWith("/customerservice", await UserSrv.CustomerServiceUrlAsync());

            // An unknown route raises an ApiException carrying 404, rather than returning a value.
            var ex = await Assert.ThrowsAsync<ApiException>(() => ApiClient.GetAsync<string>("api/user/nosuch"));
            Assert.Equal(404, ex.StatusCode);
        }

        [Fact]
        public async Task StaleSessionRaises401AndClearsTheSession()
        {
            await Stub.LoginAsync("basic", "basic123");
            // A key the server never issued stands for an expired session.
            Settings.Default.SessionKey = "stale";
            var raised = false;
            Action handler = () => raised = true;
            // AuthSession.Unauthorized is a static event, so the handler is removed in finally and
            // does not carry over into later tests.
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
            // The 401 clears the stored key to an empty string as well as raising the event.
            Assert.Equal("", Settings.Default.SessionKey);
        }
    }
}
