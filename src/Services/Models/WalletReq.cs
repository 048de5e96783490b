/*
 * Wallet requests: a deposit of a decimal amount to an address, and a request for a deposit
 * address for an amount with an IsRenew flag.
 */
namespace telvolia.Services.Models
{
    public class WalletDepositReq : BaseReq
    {
        public decimal Amount { get; set; }
        public string Address { get; set; } = string.Empty;
    }

    public class WalletDepositAddressReq : BaseReq
    {
        public decimal Amount { get; set; }
        public bool IsRenew { get; set; }
    }
}
