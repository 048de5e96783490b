/*
 * Wallet calls for a balance refresh, a deposit and a deposit address lookup, each sent with the
 * stored session key. The balance refresh writes into Settings.Default.Balance, and the deposit
 * call runs it afterwards.
 */
using telvolia.Properties;
using telvolia.Services.Models;
using System.Threading.Tasks;

namespace telvolia.Services
{
    public static class WalletSrv
    {
        public static async Task GetBalanceAsync()
        {
            var req = new BaseReq()
            {
                SessionKey = Settings.Default.SessionKey,
            };

            var resp = await ApiClient.PostAsync<WalletBalanceResp>("/api/wallet/balance", req);
            // A null reply leaves the previous Balance in place. The value is set in memory and
            // not saved here.
            if (resp is not null)
            {
                Settings.Default.Balance = resp.Balance;
            }
        }

        public static async Task DepositAsync(decimal amount, string address)
        {
            var req = new WalletDepositReq
            {
                SessionKey = Settings.Default.SessionKey,
                Amount = amount,
                Address = address
            };

            await ApiClient.PostAsync<object>("/api/wallet/deposit", req);

            // Runs only after the deposit post returns without throwing.
            await GetBalanceAsync();
        }
        public static async Task<WalletDepositAddressResp?> GetDepositAddressAsync(decimal amount, bool isRenew)
        {
            var req = new WalletDepositAddressReq
            {
                SessionKey = Settings.Default.SessionKey,
                Amount = amount,
                IsRenew = isRenew
            };

            // IsRenew is passed through unchanged, and the reply is returned as decoded, possibly
            // null.
            return await ApiClient.PostAsync<WalletDepositAddressResp>("/api/wallet/depositaddress", req);
        }
    }
}
