/*
 * Tests the action log from two angles: which entries a sign-in creates and how the type and level
 * filters keep or drop them, and which users' entries an enterprise and its staff can see when
 * they filter by user name.
 */
using System.Linq;
using ApiServer;
using System.Threading.Tasks;
using telvolia.Constants;
using telvolia.Services;
using Xunit;

namespace telvolia.Tests
{
    public class LogTests
    {
        [Fact]
        public async Task SignInShowsUpAndTheTypeFilterKeepsOrDropsIt()
        {
            // Creating the account signs it in, which writes exactly one login entry carrying the
            // user name in its content.
            var account = await Stub.NewAccountAsync();

            var logins = await LogSrv.GetActionLogAsync(MemberActionType.MemberLogin, LogLevel.All, "", "", 1, 10);
            Assert.Equal(1, logins.Total);
            Assert.Equal((int)MemberActionType.MemberLogin, logins.Datas[0].ActionType);
            Assert.Equal(account.Username, logins.Datas[0].Username);
            Assert.Contains(account.Username, logins.Datas[0].Content);

            var setups = await LogSrv.GetActionLogAsync(MemberActionType.MachineSetup, LogLevel.All, "", "", 1, 10);
            Assert.Equal(0, setups.Total);
            // A warning-level filter drops the login entry, so a sign-in is not logged at warning
            // level.
            var warnings = await LogSrv.GetActionLogAsync(MemberActionType.All, LogLevel.Warning, "", "", 1, 10);
            Assert.Equal(0, warnings.Total);
        }

        [Fact]
        public async Task EnterpriseSeesItsStaffByUserNameAndStaffSeesOnlyItself()
        {
            var enterprise = await Stub.NewAccountAsync((int)UserRole.UserRole_Operator);
            var staff = Stub.NewStaff(enterprise);
            await Stub.LoginAsync(staff.Username, "pass123");
            // The staff member asks for the enterprise's user name but still gets only their own
            // entries.
            var own = await LogSrv.GetActionLogAsync(MemberActionType.All, LogLevel.All, "", enterprise.Username, 1, 10);
            Assert.Equal(new[] { staff.Username }, own.Datas.Select(l => l.Username).Distinct());

            await Stub.LoginAsync(enterprise.Username, "pass123");
            var all = await LogSrv.GetActionLogAsync(MemberActionType.All, LogLevel.All, "", "", 1, 10);
            // Sorted by name length so the two names compare in a fixed order; this expects the
            // enterprise's name to be the shorter one.
            Assert.Equal(new[] { enterprise.Username, staff.Username }, all.Datas.Select(l => l.Username).Distinct().OrderBy(n => n.Length));
            var ofStaff = await LogSrv.GetActionLogAsync(MemberActionType.All, LogLevel.All, "", staff.Username, 1, 10);
            Assert.Equal(new[] { staff.Username }, ofStaff.Datas.Select(l => l.Username).Distinct());
        }
    }
}
