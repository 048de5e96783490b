/*
 * Tests the domain and banner services for an enterprise with both features turned on. Domains are
 * added by the enterprise and listed to staff whose own domain flag is on. The test checks which
 * calls each role is refused with 403, and that edit and delete keep working by domain number.
 * Banners store an ad list as a JSON string, and the tests round-trip it through Newtonsoft.Json
 * to check how ad numbers are kept and assigned.
 */
using ApiServer;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using telvolia.Constants;
using telvolia.Services;
using telvolia.Services.Models;
using Xunit;

namespace telvolia.Tests
{
    public class DomainBannerTests
    {
        private static async Task<Account> NewEnterpriseAsync()
        {
            var enterprise = await Stub.NewAccountAsync((int)UserRole.UserRole_Operator);
            // Both flags are set on the shared account under the Stub.State lock.
            lock (Stub.State)
                enterprise.DomainEnabled = enterprise.BannerEnabled = true;
            return enterprise;
        }

        /// <summary>
        /// Creates a staff member whose own domain flag is set to the argument, so access can be
        /// compared with the flag on and off.
        /// </summary>
        private static Account NewStaff(Account enterprise, bool domainEnabled)
        {
            var staff = Stub.NewStaff(enterprise);
            lock (Stub.State)
                staff.DomainEnabled = domainEnabled;
            return staff;
        }

        private static async Task<List<DomainInfo>> ListDomainsAsync() =>
            (await DomainSrv.DomainListAsync(new DomainListReq { PageIndex = 1, PageSize = 10 })).Datas;

        /// <summary>
        /// Returns the status code of the ApiException the call must throw; the test fails if the
        /// call completes without throwing.
        /// </summary>
        private static async Task<int> StatusOf(Func<Task> call) =>
            (await Assert.ThrowsAsync<ApiException>(call)).StatusCode;

        [Fact]
        public async Task DomainAddedIsListedToStaffThenEditedAndDeleted()
        {
            var enterprise = await NewEnterpriseAsync();
            var staff = NewStaff(enterprise, true);
            var staffOff = NewStaff(enterprise, false);
            // The surrounding spaces are sent on purpose; the listing below shows they are
            // trimmed.
            await DomainSrv.DomainAddAsync(new DomainAddReq { DomainName = " a.example.com ", Remark = "甲" });

            await Stub.LoginAsync(staff.Username, "pass123");
            var listed = Assert.Single(await ListDomainsAsync());
            Assert.Equal("a.example.com", listed.DomainName);
            Assert.Equal("甲", listed.Remark);
            // A staff member with the flag may list domains but deleting one is refused with 403.
            Assert.Equal(403, await StatusOf(() => DomainSrv.DomainDeleteAsync(new DomainDeleteReq { DomainNo = listed.DomainNo })));
            await Stub.LoginAsync(staffOff.Username, "pass123");
            // Without the flag even listing is refused with 403.
            Assert.Equal(403, await StatusOf(ListDomainsAsync));

            await Stub.LoginAsync(enterprise.Username, "pass123");
            // The edit is addressed by the number from the listing, and the same number is then
            // used to delete the domain.
            await DomainSrv.DomainUpdateAsync(new DomainUpdateReq { DomainNo = listed.DomainNo, DomainName = "b.example.com", Remark = "乙" });
            Assert.Equal("b.example.com", Assert.Single(await ListDomainsAsync()).DomainName);
            await DomainSrv.DomainDeleteAsync(new DomainDeleteReq { DomainNo = listed.DomainNo });
            Assert.Empty(await ListDomainsAsync());
        }

        [Fact]
        public async Task BannerAdsRoundTripThroughAddListAndEdit()
        {
            await NewEnterpriseAsync();
            // The banner's content is this ad list serialised to a JSON string, not separate
            // records.
            var ads = new AdsListResp();
            ads.Datas.Add(new AdsInfo { Title = "一", ImageUrl = "https://example.com/1.png", LinkUrl = "https://example.com/1" });
            // The second ad has no link, to check that an ad without one is stored as well.
            ads.Datas.Add(new AdsInfo { Title = "二", ImageUrl = "https://example.com/2.png" });
            await BannerSrv.BannerJsonAddAsync(new BannerJsonAddReq { Title = "首页", JsonContent = JsonConvert.SerializeObject(ads) });

            var banner = Assert.Single((await BannerSrv.BannerJsonListAsync(new BannerJsonListReq())).Datas);
            var listed = JsonConvert.DeserializeObject<AdsListResp>(banner.JsonContent);
            Assert.Equal(new[] { "一", "二" }, listed.Datas.Select(a => a.Title));
            Assert.Equal("https://example.com/1", listed.Datas[0].LinkUrl);
            // The ads were sent without numbers, so each positive AdsNo was assigned on add.
            Assert.All(listed.Datas, a => Assert.True(a.AdsNo > 0));

            var kept = listed.Datas[1];
            kept.Title = "二改";
            // The new list drops the first ad, keeps the second with a new title, and adds a third
            // with no number.
            listed.Datas = new List<AdsInfo> { kept, new AdsInfo { Title = "三", ImageUrl = "https://example.com/3.png" } };
            await BannerSrv.BannerJsonUpdateAsync(new BannerJsonUpdateReq { BannerJsonNo = banner.BannerJsonNo, Title = "首页", JsonContent = JsonConvert.SerializeObject(listed) });

            var edited = JsonConvert.DeserializeObject<AdsListResp>(Assert.Single((await BannerSrv.BannerJsonListAsync(new BannerJsonListReq())).Datas).JsonContent);
            Assert.Equal(new[] { "二改", "三" }, edited.Datas.Select(a => a.Title));
            // An ad sent back with its number keeps that number, and the new ad gets a different
            // one.
            Assert.Equal(kept.AdsNo, edited.Datas[0].AdsNo);
            Assert.NotEqual(kept.AdsNo, edited.Datas[1].AdsNo);
        }
    }
}
