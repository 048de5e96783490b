/*
 * Wallet balance as a decimal, and the deposit address to pay into.
 */
namespace telvolia.Services.Models
{
    public class WalletBalanceResp
    {
        public decimal Balance { get; set; }
    }

    public class WalletDepositAddressResp
    {
        public string Address { get; set; } = string.Empty;
    }
}
