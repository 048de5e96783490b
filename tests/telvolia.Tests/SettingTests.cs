/*
 * Exercises tags through TagSrv, employees through EmployeeSrv and plan upgrades through PlanSrv
 * and UserSrv, all against the server that Stub starts. The helpers CreateEmployeeAsync and
 * ListAsync act for whichever account Settings.Default holds at the time, so they are only called
 * after NewAccountAsync or after signing in again as the enterprise. Employee usernames are the
 * enterprise's username plus a suffix, so the login name can be built in advance. Refusals are
 * checked by their HTTP status codes, such as 403 for staff, 404 for unknown items and 409 for
 * conflicts.
 */
using ApiServer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using telvolia.Helper;
using telvolia.Properties;
using telvolia.Constants;
using telvolia.Services;
using telvolia.Services.Models;
using Xunit;

namespace telvolia.Tests
{
    public class SettingTests
    {
        [Fact]
        public async Task TagsAreAddedEditedAndDeleted()
        {
            // A basic account may manage its own tags. Staff may not, as a later test shows.
            await Stub.NewAccountAsync((int)UserRole.UserRole_Basic);
            await TagSrv.TagAdd("办公", "Blue");
            var tag = Assert.Single((await TagSrv.GetTagListAsync()).Datas);
            Assert.Equal("办公", tag.TagName);

            await TagSrv.TagUpdate(tag.TagNo, "测试", "Red");
            tag = Assert.Single((await TagSrv.GetTagListAsync()).Datas);
            Assert.Equal(("测试", "Red"), (tag.TagName, tag.Color));

            // A tag name that is already used is a conflict (409).
            Assert.Equal(409, (await Assert.ThrowsAsync<ApiException>(() => TagSrv.TagAdd("测试", "Green"))).StatusCode);
            // A hex color code is refused (400), while the named colors above are accepted.
            Assert.Equal(400, (await Assert.ThrowsAsync<ApiException>(() => TagSrv.TagAdd("其他", "#FF0000"))).StatusCode);

            await TagSrv.TagDelete(tag.TagNo);
            Assert.Empty((await TagSrv.GetTagListAsync()).Datas);
            // Deleting the same tag again finds nothing (404).
            Assert.Equal(404, (await Assert.ThrowsAsync<ApiException>(() => TagSrv.TagDelete(tag.TagNo))).StatusCode);
        }

        [Fact]
        public async Task EmployeeSignsInWithTheFlagsSetHereAndNotOnceDisabled()
        {
            var enterprise = await Stub.NewAccountAsync((int)UserRole.UserRole_Operator);
            // With the default suffix "e", the login name is the enterprise's username plus "e",
            // which is the name built below.
            var no = await CreateEmployeeAsync("pw1");
            await EmployeeSrv.EmployeeAttendanceUpdateAsync(no, true);
            await EmployeeSrv.EmployeeDomainUpdateAsync(no, true);
            await EmployeeSrv.EmployeePasswordAsync(no, "pw2");
            var username = enterprise.Username + "e";

            // After the password reset, the first password is refused.
            await Assert.ThrowsAsync<ApiException>(() => Stub.LoginAsync(username, "pw1"));
            await Stub.LoginAsync(username, "pw2");
            // Staff sign in with the staff role and account type 2, the same type that
            // Stub.NewStaff uses for staff. Main accounts use type 1.
            Assert.Equal(((int)UserRole.UserRole_Staff, 2), (Settings.Default.AccountRole, Settings.Default.AccountType));
            Assert.True(Settings.Default.AttendanceEnabled);
            // Business was never switched on for this employee, so its flag stays false.
            Assert.False(Settings.Default.BusinessEnabled);
            Assert.True(Settings.Default.DomainEnabled);
            // Staff manage neither employees nor tags.
            Assert.Equal(403, (await Assert.ThrowsAsync<ApiException>(() => EmployeeSrv.GetEmployeeListAsync(new EmployeeListReq { PageIndex = 1, PageSize = 10 }))).StatusCode);
            Assert.Equal(403, (await Assert.ThrowsAsync<ApiException>(() => TagSrv.TagAdd("员工", "Blue"))).StatusCode);

            // Only the enterprise can change the employee, so the session switches back to the
            // enterprise before the update.
            await Stub.LoginAsync(enterprise.Username, "pass123");
            // The status 0 set here is what makes the next sign-in fail with 403.
            await EmployeeSrv.EmployeeInfoUpdateAsync(no, "停用者", 0);
            var ex = await Assert.ThrowsAsync<ApiException>(() => Stub.LoginAsync(username, "pw2"));
            Assert.Equal(403, ex.StatusCode);
        }

        [Fact]
        public async Task BatchStatusChangesEveryEmployeeOrNone()
        {
            await Stub.NewAccountAsync((int)UserRole.UserRole_Operator);
            // The suffixes a and b give two distinct usernames under the same enterprise.
            var first = await CreateEmployeeAsync("pw", "a");
            var second = await CreateEmployeeAsync("pw", "b");

            // The demo staff member belongs to another enterprise: nothing changes.
            var other = Stub.State.FindAccount("staff").MemberNo;
            await Assert.ThrowsAsync<ApiException>(() => EmployeeSrv.EmployeeStatusBatchUpdateAsync(new List<long> { first, other }, 0));
            // Both employees still have status 1, so the refused batch changed no one, not even
            // the valid entry.
            Assert.All(await ListAsync(), e => Assert.Equal(1, e.Status));

            await EmployeeSrv.EmployeeStatusBatchUpdateAsync(new List<long> { first, second }, 0);
            Assert.All(await ListAsync(), e => Assert.Equal(0, e.Status));
        }

        [Fact]
        public async Task MachinesAndTagsOfEmployeesAreReplaced()
        {
            var enterprise = await Stub.NewAccountAsync((int)UserRole.UserRole_Operator);
            var first = await CreateEmployeeAsync("pw", "a");
            var second = await CreateEmployeeAsync("pw", "b");
            // Both machines are monthly and owned by the enterprise, and they expire 30 days from
            // the server's current time.
            var m1 = Stub.AddMachine(enterprise, "m1", 30);
            var m2 = Stub.AddMachine(enterprise, "m2", 30);
            await EmployeeSrv.EmployeeMachinesUpdateAsync(first, new List<string> { m1.MachineId });
            // The batch gives both employees the machine m2.
            await EmployeeSrv.EmployeeMachinesBatchUpdateAsync(new List<long> { first, second }, new List<string> { m2.MachineId });

            // This list holds both of the enterprise's machines, while the allocated list below
            // holds only m2. So the batch replaced m1 rather than adding to it.
            Assert.Equal(2, (await EmployeeSrv.EmployeeMachinesAsync(first)).Datas.Count);
            Assert.Equal("m2", Assert.Single((await EmployeeSrv.EmployeeMachinesAllocatedAsync(first)).Datas).MachineName);
            // A machine id that the enterprise does not own is not found (404).
            Assert.Equal(404, (await Assert.ThrowsAsync<ApiException>(() => EmployeeSrv.EmployeeMachinesUpdateAsync(first, new List<string> { "elsewhere" }))).StatusCode);

            await TagSrv.TagAdd("组", "Cyan");
            var tag = Assert.Single((await TagSrv.GetTagListAsync()).Datas);
            await EmployeeSrv.EmployeeTagsBatchUpdateAsync(new List<long> { first, second }, new List<long> { tag.TagNo });
            Assert.Equal("组", Assert.Single((await EmployeeSrv.EmployeeTagsAsync(second)).Datas).TagName);
            // Deleting a tag also removes it from every employee who had it.
            await TagSrv.TagDelete(tag.TagNo);
            Assert.Empty((await EmployeeSrv.EmployeeTagsAsync(second)).Datas);
        }

        [Fact]
        public async Task UpgradeIsRefusedWithoutBalanceAndThenChangesTheRole()
        {
            // Role 1 is passed as a raw number, and the plan below is the one for role 2.
            await Stub.NewAccountAsync(1);
            var plan = (await PlanSrv.GetPlanListAsync()).Datas.Single(p => p.AccountRole == 2);
            var ex = await Assert.ThrowsAsync<ApiException>(() => UserSrv.UpgradeAsync(plan.PlanNo));
            // The new account's balance is 0, so the upgrade is refused for lack of funds (402)
            // and the role stays as it was.
            Assert.Equal(402, ex.StatusCode);
            Assert.Equal(1, Settings.Default.AccountRole);

            // PayAsync deposits exactly the plan's price and settles it on the server.
            await Stub.PayAsync(plan.Price);
            var oldKey = Settings.Default.SessionKey;
            // The upgrade issues a new session key and takes the whole balance, leaving 0.
            await UserSrv.UpgradeAsync(plan.PlanNo);
            Assert.Equal(2, Settings.Default.AccountRole);
            Assert.NotEqual(oldKey, Settings.Default.SessionKey);
            Assert.Equal(0m, Settings.Default.Balance);
            // An enterprise has nothing left to upgrade to.
            Assert.Empty((await PlanSrv.GetPlanListAsync()).Datas);
            // Asking for the same upgrade again is a conflict (409).
            Assert.Equal(409, (await Assert.ThrowsAsync<ApiException>(() => UserSrv.UpgradeAsync(plan.PlanNo))).StatusCode);
        }

        private static async Task<long> CreateEmployeeAsync(string password, string suffix = "e")
        {
            // The password is sent as its MD5 hash, computed by ToMD5 from Helper.
            await EmployeeSrv.EmployeeCreateAsync(new EmployeeCreateReq { Username = Settings.Default.Username + suffix, Password = password.ToMD5(), Name = "员工" + suffix });
            // The employee's member number is found in the list by username. Suffixes must
            // therefore differ within one enterprise, or Single throws.
            return (await ListAsync()).Single(e => e.Username == Settings.Default.Username + suffix).MemberNo;
        }

        /// <summary>
        /// Only the first page of up to 10 employees is read, which covers the one or two employees
        /// these tests create.
        /// </summary>
        private static async Task<List<EmployeeInfo>> ListAsync() =>
            (await EmployeeSrv.GetEmployeeListAsync(new EmployeeListReq { PageIndex = 1, PageSize = 10 })).Datas;
    }
}
