/*
 * Exercises deposits through WalletSrv and the deposit and consumption logs through LogSrv. A
 * deposit is only settled when a test calls Stub.State.MarkDepositPaid. Settings.Default.Balance
 * changes only when a client call such as GetBalanceAsync fetches it again.
 */
using System.Threading.Tasks;
using telvolia.Constants;
using telvolia.Properties;
using telvolia.Services;
using telvolia.Services.Models;
using Xunit;

namespace telvolia.Tests
{
    public class WalletTests
    {
        [Fact]
        public async Task DepositStaysUnpaidUntilSettledThenCreditsTheBalance()
        {
            await Stub.NewAccountAsync();
            var address = await WalletSrv.GetDepositAddressAsync(50m, false);
            Assert.False(string.IsNullOrEmpty(address.Address));

            await WalletSrv.DepositAsync(50m, address.Address);
            // Submitting the deposit does not credit the balance.
            Assert.Equal(0m, Settings.Default.Balance);
            var log = await LogSrv.GetDepositLogAsync("", 1, 10);
            var deposit = Assert.Single(log.Datas);
            Assert.False(deposit.IsPaid);
            Assert.Equal(address.Address, deposit.Address);

            // This settles the deposit on the server, which is the step that credits it.
            Stub.State.MarkDepositPaid(deposit.DepositNo);
            // This call refreshes Settings.Default.Balance from the server.
            await WalletSrv.GetBalanceAsync();
            Assert.Equal(50m, Settings.Default.Balance);
            Assert.True((await LogSrv.GetDepositLogAsync("", 1, 10)).Datas[0].IsPaid);
        }

        [Fact]
        public async Task ConsumeLogListsWhatWasPaidForFilteredByKeyword()
        {
            var account = await Stub.NewAccountAsync();
            await Stub.PayAsync(30m);
            lock (Stub.State)
            {
                // The charges are written straight into the server's state, under the same lock
                // that Stub uses.
                Stub.State.Charge(account, 10m, TradeType.BuyMachine, "购买机器 A");
                Stub.State.Charge(account, 5m, TradeType.RenewalMachine, "续约机器 B");
            }

            var all = await LogSrv.GetConsumeLogAsync("", 1, 10);
            // The total is 2 because the deposit does not appear among consumptions.
            Assert.Equal(2, all.Total);
            var renewal = Assert.Single((await LogSrv.GetConsumeLogAsync("续约", 1, 10)).Datas);
            Assert.Equal("续约", renewal.TradeTypeDesc);
            // Page 2 with a page size of 1 returns the second charge alone.
            Assert.Single((await LogSrv.GetConsumeLogAsync("", 2, 1)).Datas);

            await WalletSrv.GetBalanceAsync();
            // The balance is 30 paid in, less 10 and 5 charged, which leaves 15.
            Assert.Equal(15m, Settings.Default.Balance);
        }
    }
}
