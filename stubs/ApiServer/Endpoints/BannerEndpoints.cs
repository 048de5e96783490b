// Stand-in server: the banners of each enterprise, each holding its ads as AdsListResp JSON.
using Newtonsoft.Json;
using telvolia.Services.Models;

namespace ApiServer;

public static partial class StubServer
{
    static partial void MapBanner(WebApplication app, StubState state)
    {
        app.Post<BannerJsonListReq>(state, "/api/banner/json/list", (account, _) =>
        {
            StubState.RequireBanner(account);
            return new BannerJsonListResp
            {
                Datas = state.Banners.Where(b => b.Owner == account.Owner)
                    .Select(b => new BannerJsonInfo { BannerJsonNo = b.BannerJsonNo, Title = b.Title, JsonContent = b.JsonContent }).ToList()
            };
        });
        app.Post<BannerJsonAddReq>(state, "/api/banner/json/add", (account, req) =>
        {
            StubState.RequireBanner(account);
            var title = StubState.CheckBannerTitle(req.Title);
            state.Banners.Add(new BannerEntry { BannerJsonNo = state.NextNo(), Owner = account.Owner, Title = title, JsonContent = state.NumberAds(req.JsonContent) });
            return null;
        });
        app.Put<BannerJsonUpdateReq>(state, "/api/banner/json/update", (account, req) =>
        {
            var banner = state.FindBanner(account, req.BannerJsonNo);
            var title = StubState.CheckBannerTitle(req.Title);
            banner.JsonContent = state.NumberAds(req.JsonContent);
            banner.Title = title;
            return null;
        });
        app.Delete<BannerJsonDeleteReq>(state, "/api/banner/json/delete", (account, req) =>
        {
            state.Banners.Remove(state.FindBanner(account, req.BannerJsonNo));
            return null;
        });
    }
}

/// <summary>A banner of an enterprise: a title and its ads, kept as AdsListResp JSON.</summary>
public class BannerEntry
{
    public long BannerJsonNo { get; set; }
    public Account Owner { get; set; }
    public string Title { get; set; }
    public string JsonContent { get; set; }
}

public partial class StubState
{
    public List<BannerEntry> Banners { get; } = new();

    partial void SeedBanners()
    {
        var ads = new AdsListResp();
        ads.Datas.Add(new AdsInfo { AdsNo = NextNo(), Title = "新用户优惠", ImageUrl = "https://example.com/banner/welcome.png", LinkUrl = "https://example.com/offer" });
        Banners.Add(new BannerEntry { BannerJsonNo = NextNo(), Owner = FindAccount("enterprise"), Title = "首页横幅", JsonContent = JsonConvert.SerializeObject(ads) });
    }

    /// <summary>Refuses with 403 unless the account is an enterprise with its banner switch on.</summary>
    public static void RequireBanner(Account account)
    {
        RequireEnterprise(account);
        if (!account.BannerEnabled)
            throw new StubError(403, "横幅功能未开通");
    }

    public BannerEntry FindBanner(Account account, long bannerJsonNo)
    {
        RequireBanner(account);
        return Banners.FirstOrDefault(b => b.BannerJsonNo == bannerJsonNo && b.Owner == account.Owner)
            ?? throw new StubError(404, "横幅不存在");
    }

    public static string CheckBannerTitle(string title)
    {
        var trimmed = (title ?? string.Empty).Trim();
        if (trimmed.Length == 0)
            throw new StubError(400, "横幅标题不能为空");
        return trimmed;
    }

    /// <summary>
    /// Reads the content as AdsListResp (400 when it is not, or an ad has no image), numbers the
    /// ads that have no AdsNo yet, and gives back the JSON to keep.
    /// </summary>
    public string NumberAds(string jsonContent)
    {
        AdsListResp ads;
        try
        {
            ads = JsonConvert.DeserializeObject<AdsListResp>(jsonContent ?? string.Empty);
        }
        catch (JsonException)
        {
            throw new StubError(400, "横幅内容不是有效的 JSON");
        }
        if (ads == null || ads.Datas == null)
            throw new StubError(400, "横幅内容不是有效的 JSON");
        foreach (var ad in ads.Datas)
        {
            if (ad == null || string.IsNullOrWhiteSpace(ad.ImageUrl))
                throw new StubError(400, "广告图片地址不能为空");
            if (ad.AdsNo <= 0)
                ad.AdsNo = NextNo();
        }
        return JsonConvert.SerializeObject(ads);
    }
}
