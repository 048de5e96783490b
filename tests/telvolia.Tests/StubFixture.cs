using ApiServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Threading.Tasks;
using telvolia.Constants;
using telvolia.Properties;
using telvolia.Services;
using Xunit;

// Settings.Default is one shared session, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace telvolia.Tests
{
    /// <summary>
    /// Starts the stand-in server once for the run, in-process on a free loopback port, and points
    /// the client's ApiUrl at it before the first call (ApiClient's HttpClient is static).
    /// </summary>
    public static class Stub
    {
        private static readonly Lazy<StubState> _state = new Lazy<StubState>(Start);

        public static StubState State => _state.Value;

        private static StubState Start()
        {
            var app = StubServer.Build(new[] { "--urls", "http://127.0.0.1:0" });
            app.StartAsync().GetAwaiter().GetResult();
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            Settings.Default.ApiUrl = address + "/";
            return app.Services.GetRequiredService<StubState>();
        }

        /// <summary>Signs in through the client's own UserSrv.</summary>
        public static Task LoginAsync(string username, string password)
        {
            _ = State;
            return UserSrv.LoginAsync(username, password, false);
        }

        /// <summary>A new main account of the given role, signed in, with balance 0.</summary>
        public static async Task<Account> NewAccountAsync(int role = (int)UserRole.UserRole_Basic)
        {
            var name = "u" + Guid.NewGuid().ToString("N").Substring(0, 10);
            Account account;
            lock (State)
                account = State.AddAccount(name, "pass123", 1, role);
            await LoginAsync(name, "pass123");
            return account;
        }

        /// <summary>A new staff member of the enterprise (named after it), password pass123, not signed in.</summary>
        public static Account NewStaff(Account enterprise)
        {
            lock (State)
            {
                var staff = State.AddAccount(enterprise.Username + "s" + Guid.NewGuid().ToString("N").Substring(0, 4), "pass123", 2, (int)UserRole.UserRole_Staff);
                staff.Enterprise = enterprise;
                return staff;
            }
        }

        /// <summary>A monthly machine of the owner that expires in the given days (negative: expired).</summary>
        public static Machine AddMachine(Account owner, string name, int days)
        {
            lock (State)
                return State.AddMachine(owner, name, State.PveMenu[0], PaymentType.Month, StubState.Now() + days * 86400000L);
        }

        /// <summary>Deposits through WalletSrv, then settles it as only a test may.</summary>
        public static async Task PayAsync(decimal amount)
        {
            var address = await WalletSrv.GetDepositAddressAsync(amount, false);
            await WalletSrv.DepositAsync(amount, address.Address);
            var resp = await LogSrv.GetDepositLogAsync("", 1, 1);
            State.MarkDepositPaid(resp.Datas[0].DepositNo);
        }
    }
}
