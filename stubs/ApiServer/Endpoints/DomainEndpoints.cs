// Stand-in server: the domains of each enterprise, listed to its staff when their domain switch is on.
using telvolia.Services.Models;

namespace ApiServer;

public static partial class StubServer
{
    static partial void MapDomain(WebApplication app, StubState state)
    {
        app.Post<DomainListReq>(state, "/api/domain/list", (account, req) =>
        {
            StubState.RequireDomain(account);
            var rows = state.Domains.Where(d => d.Owner == account.Owner).ToList();
            return new DomainListResp
            {
                Total = rows.Count,
                Datas = rows.Page(req.PageIndex, req.PageSize).Select(d => new DomainInfo { DomainNo = d.DomainNo, DomainName = d.DomainName, Remark = d.Remark }).ToList()
            };
        });
        app.Post<DomainAddReq>(state, "/api/domain/add", (account, req) =>
        {
            var name = state.CheckDomainName(account, req.DomainName, 0);
            state.Domains.Add(new DomainEntry { DomainNo = state.NextNo(), Owner = account.Owner, DomainName = name, Remark = req.Remark ?? string.Empty });
            return null;
        });
        app.Put<DomainUpdateReq>(state, "/api/domain/update", (account, req) =>
        {
            var domain = state.FindDomain(account, req.DomainNo);
            domain.DomainName = state.CheckDomainName(account, req.DomainName, domain.DomainNo);
            domain.Remark = req.Remark ?? string.Empty;
            return null;
        });
        app.Delete<DomainDeleteReq>(state, "/api/domain/delete", (account, req) =>
        {
            state.Domains.Remove(state.FindDomain(account, req.DomainNo));
            return null;
        });
    }
}

/// <summary>A domain name of an enterprise, listed to its staff.</summary>
public class DomainEntry
{
    public long DomainNo { get; set; }
    public Account Owner { get; set; }
    public string DomainName { get; set; }
    public string Remark { get; set; }
}

public partial class StubState
{
    public List<DomainEntry> Domains { get; } = new();

    partial void SeedDomains()
    {
        var enterprise = FindAccount("enterprise");
        Domains.Add(new DomainEntry { DomainNo = NextNo(), Owner = enterprise, DomainName = "office.example.com", Remark = "办公入口" });
        Domains.Add(new DomainEntry { DomainNo = NextNo(), Owner = enterprise, DomainName = "shop.example.com", Remark = "商城" });
    }

    /// <summary>Refuses with 403 unless the account's domain switch is on.</summary>
    public static void RequireDomain(Account account)
    {
        if (!account.DomainEnabled)
            throw new StubError(403, "域名功能未开通");
    }

    /// <summary>The enterprise's domain of that number, for its enterprise account only; 404 otherwise.</summary>
    public DomainEntry FindDomain(Account account, long domainNo)
    {
        RequireEnterprise(account);
        RequireDomain(account);
        return Domains.FirstOrDefault(d => d.DomainNo == domainNo && d.Owner == account.Owner)
            ?? throw new StubError(404, "域名不存在");
    }

    /// <summary>The trimmed name; 400 when empty, 409 when another domain of the enterprise has it.</summary>
    public string CheckDomainName(Account account, string domainName, long exceptNo)
    {
        RequireEnterprise(account);
        RequireDomain(account);
        var name = (domainName ?? string.Empty).Trim();
        if (name.Length == 0)
            throw new StubError(400, "域名不能为空");
        if (Domains.Any(d => d.Owner == account.Owner && d.DomainNo != exceptNo && string.Equals(d.DomainName, name, StringComparison.OrdinalIgnoreCase)))
            throw new StubError(409, "域名已存在");
        return name;
    }
}
