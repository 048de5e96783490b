// Stand-in server: balance, deposits (left unpaid; see MarkDepositPaid) and the deposit and consume logs.
using telvolia.Constants;
using telvolia.Services.Models;

namespace ApiServer;

public static partial class StubServer
{
    static partial void MapWallet(WebApplication app, StubState state)
    {
        app.Post<BaseReq>(state, "/api/wallet/balance", (account, _) => new WalletBalanceResp { Balance = account.Owner.Balance });
        app.Post<WalletDepositAddressReq>(state, "/api/wallet/depositaddress", (account, req) =>
        {
            if (req.Amount <= 0)
                throw new StubError(400, "充值金额必须大于 0");
            return new WalletDepositAddressResp { Address = "T" + Guid.NewGuid().ToString("N")[..24] };
        });
        app.Post<WalletDepositReq>(state, "/api/wallet/deposit", (account, req) =>
        {
            if (req.Amount <= 0 || string.IsNullOrEmpty(req.Address))
                throw new StubError(400, "充值金额或地址无效");
            // A billing stand-in: the deposit is recorded unpaid; only StubState.MarkDepositPaid credits it.
            state.Deposits.Add(new DepositEntry { DepositNo = state.NextNo(), Account = account.Owner, Amount = req.Amount, Address = req.Address, CreateTime = StubState.Now() });
            return null;
        });
        app.Post<MemberDepositLogReq>(state, "/api/log/member/deposit", (account, req) =>
        {
            var rows = state.Deposits.Where(d => d.Account == account.Owner && Matches(req.Keyword, d.Address, d.Amount.ToString()))
                .OrderByDescending(d => d.CreateTime).ToList();
            return new MemberDepositLogResp
            {
                Total = rows.Count,
                Datas = rows.Page(req.PageIndex, req.PageSize).Select(d => new MemberDepositLogInfo { DepositNo = d.DepositNo, Amount = d.Amount, Address = d.Address, IsPaid = d.IsPaid, CreateTime = d.CreateTime }).ToList()
            };
        });
        app.Post<MemberConsumeLogReq>(state, "/api/log/member/consume", (account, req) =>
        {
            var rows = state.Consumes.Where(c => c.Account == account.Owner && Matches(req.Keyword, c.Remark))
                .OrderByDescending(c => c.CreateTime).ToList();
            return new MemberConsumeLogResp
            {
                Total = rows.Count,
                Datas = rows.Page(req.PageIndex, req.PageSize).Select(c => new MemberConsumeLogInfo { TradeType = (int)c.TradeType, Amount = c.Amount, Remark = c.Remark, CreateTime = c.CreateTime }).ToList()
            };
        });
    }

    /// <summary>An empty keyword matches everything; otherwise any of the texts contains it.</summary>
    public static bool Matches(string keyword, params string[] texts) =>
        string.IsNullOrWhiteSpace(keyword) || texts.Any(t => t != null && t.Contains(keyword.Trim(), StringComparison.OrdinalIgnoreCase));
}

public class DepositEntry
{
    public long DepositNo { get; set; }
    public Account Account { get; set; }
    public decimal Amount { get; set; }
    public string Address { get; set; }
    public bool IsPaid { get; set; }
    public long CreateTime { get; set; }
}

public class ConsumeEntry
{
    public Account Account { get; set; }
    public TradeType TradeType { get; set; }
    public decimal Amount { get; set; }
    public string Remark { get; set; }
    public long CreateTime { get; set; }
}

public partial class StubState
{
    public List<DepositEntry> Deposits { get; } = new();
    public List<ConsumeEntry> Consumes { get; } = new();

    /// <summary>
    /// Marks a deposit paid and credits the balance. Nothing in the server calls it: this is a
    /// billing stand-in, and only a test's own in-process call settles a deposit.
    /// </summary>
    public void MarkDepositPaid(long depositNo)
    {
        lock (this)
        {
            var deposit = Deposits.First(d => d.DepositNo == depositNo);
            if (deposit.IsPaid)
                return;
            deposit.IsPaid = true;
            deposit.Account.Balance += deposit.Amount;
        }
    }

    /// <summary>Takes a price from the enterprise's balance; 402 when it is short.</summary>
    public void Charge(Account account, decimal amount, TradeType tradeType, string remark)
    {
        var payer = account.Owner;
        if (payer.Balance < amount)
            throw new StubError(402, "余额不足");
        payer.Balance -= amount;
        Consumes.Add(new ConsumeEntry { Account = payer, TradeType = tradeType, Amount = amount, Remark = remark, CreateTime = Now() });
    }
}
