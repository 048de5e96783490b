/*
 * Exercises the client's SecuritySrv calls against the server that Stub starts in-process: the IP
 * whitelist, password change, the login lock with PIN unlock, one-time codes, blocked times and
 * the enterprise's rules for its staff. Each test begins with Stub.NewAccountAsync, which creates
 * a fresh account with password pass123 and signs it in, so every later SecuritySrv call runs
 * under that session in Settings.Default. Refusals are checked as ApiException with an HTTP status
 * code. Locks and one-time-code prompts are checked as LoginErrorException, which carries a
 * LoginError.
 */
using OtpNet;
using System.Threading.Tasks;
using telvolia.Constants;
using telvolia.Properties;
using telvolia.Services;
using telvolia.Services.Models;
using Xunit;

namespace telvolia.Tests
{
    public class SecurityTests
    {
        [Fact]
        public async Task WhitelistEntryIsListedAndDeleted()
        {
            // The returned account is kept so the action log entry can be matched against that
            // same account.
            var account = await Stub.NewAccountAsync();
            await SecuritySrv.WhitelistAddAsync("10.0.0.8", "办公室");
            // The server writes to Stub.State from its own request threads, so reads and writes
            // here take the same lock that Stub uses when it adds accounts.
            lock (Stub.State)
                Assert.Contains(Stub.State.ActionLogs, l => l.Account == account && l.ActionType == MemberActionType.SecuritySetting);
            var list = await SecuritySrv.GetWhitelistListAsync();
            Assert.Equal("办公室", Assert.Single(list.Datas).Remark);
            // Adding the same address a second time is a conflict (409), not a second entry.
            Assert.Equal(409, (await Assert.ThrowsAsync<ApiException>(() => SecuritySrv.WhitelistAddAsync("10.0.0.8", ""))).StatusCode);
            // The last octet, 300, is above 255, so the address is refused as malformed (400).
            Assert.Equal(400, (await Assert.ThrowsAsync<ApiException>(() => SecuritySrv.WhitelistAddAsync("10.0.0.300", ""))).StatusCode);

            // While the list is on, its last entry stays.
            await SecuritySrv.SaveWhitelistAsync(true);
            Assert.Equal(409, (await Assert.ThrowsAsync<ApiException>(() => SecuritySrv.WhitelistDeleteAsync("10.0.0.8"))).StatusCode);
            // Once the whitelist is switched off, the last entry can be deleted.
            await SecuritySrv.SaveWhitelistAsync(false);
            await SecuritySrv.WhitelistDeleteAsync("10.0.0.8");
            Assert.Empty((await SecuritySrv.GetWhitelistListAsync()).Datas);
        }

        [Fact]
        public async Task PasswordChangeChecksTheOldPasswordAndTheNewOneSignsIn()
        {
            var account = await Stub.NewAccountAsync();
            // The message checked here is the server's own text, passed through unchanged in the
            // ApiException.
            var wrong = await Assert.ThrowsAsync<ApiException>(() => SecuritySrv.EditPasswordAsync("wrong", "newpass1"));
            Assert.Equal("原密码错误", wrong.Message);

            // pass123 is the password that NewAccountAsync gives every account it creates.
            await SecuritySrv.EditPasswordAsync("pass123", "newpass1");
            // The change ends the account's sessions.
            Assert.Equal(401, (await Assert.ThrowsAsync<ApiException>(() => SecuritySrv.SecurityProgressAsync())).StatusCode);
            // The old password no longer signs in, and a successful sign-in with the new one is
            // the check itself.
            await Assert.ThrowsAsync<ApiException>(() => Stub.LoginAsync(account.Username, "pass123"));
            await Stub.LoginAsync(account.Username, "newpass1");
        }

        [Fact]
        public async Task SavedLoginLockLocksSignInAfterTheSetFailuresAndThePinUnlocksIt()
        {
            var account = await Stub.NewAccountAsync();
            // PIN unlock needs a PIN of 4-8 digits.
            await Assert.ThrowsAsync<ApiException>(() => SecuritySrv.SaveLoginLockAsync(true, 2, 2, 1, "12"));
            // The saved rule is read back below: FailCount is 2, and the lock error reports
            // UnlockMode 2.
            await SecuritySrv.SaveLoginLockAsync(true, 2, 2, 1, "2468");
            Assert.Equal(2, (await SecuritySrv.GetLoginLockListAsync()).FailCount);

            // Assert.ThrowsAsync needs the exact exception type. The first failure is still an
            // ordinary ApiException. The second reaches the count of 2 and comes back as a
            // LoginErrorException that marks the lock.
            await Assert.ThrowsAsync<ApiException>(() => Stub.LoginAsync(account.Username, "wrong"));
            var locked = await Assert.ThrowsAsync<LoginErrorException>(() => Stub.LoginAsync(account.Username, "wrong"));
            Assert.True(locked.LoginError.IsLocked);
            Assert.Equal(2, locked.LoginError.UnlockMode);
            // The right password does not pass a lock.
            await Assert.ThrowsAsync<LoginErrorException>(() => Stub.LoginAsync(account.Username, "pass123"));

            // A wrong PIN is refused and does not lift the lock.
            await Assert.ThrowsAsync<ApiException>(() => UserSrv.LoginPinAsync(account.Username, "0000"));
            // The key is cleared first, so the check below proves that the PIN sign-in stored a
            // new session.
            Settings.Default.SessionKey = "";
            await UserSrv.LoginPinAsync(account.Username, "2468");
            Assert.False(string.IsNullOrEmpty(Settings.Default.SessionKey));
            Assert.Equal(account.Username, Settings.Default.Username);
        }

        [Fact]
        public async Task OneTimeCodeVerifiedAndEnabledHereIsAskedAtSignInAndSignsIn()
        {
            var account = await Stub.NewAccountAsync();
            var secret = (await SecuritySrv.GetOtpAsync()).OtpSecret;
            // A second request before any code is verified returns the same secret, so the
            // authenticator set up from the first request stays valid.
            Assert.Equal(secret, (await SecuritySrv.GetOtpAsync()).OtpSecret);
            // Not before a code from the authenticator has been verified.
            await Assert.ThrowsAsync<ApiException>(() => SecuritySrv.SaveOtpAsync(true));

            // OtpNet decodes the Base32 secret and computes the code for the current time step.
            var code = new Totp(Base32Encoding.ToBytes(secret)).ComputeTotp();
            // Adding 500000 modulo 1000000 always gives a different six-digit code, for example
            // 123456 becomes 623456 and 700000 becomes 200000. The format D6 keeps any leading
            // zeros.
            await Assert.ThrowsAsync<ApiException>(() => SecuritySrv.VerifyOtpAsync(((int.Parse(code) + 500000) % 1000000).ToString("D6")));
            await SecuritySrv.VerifyOtpAsync(code);
            await SecuritySrv.SaveOtpAsync(true);
            Assert.True((await SecuritySrv.SecurityProgressAsync()).OtpEnabled);

            // With one-time codes on, the right password alone does not sign in. The server asks
            // for the code through OtpRequired.
            var ex = await Assert.ThrowsAsync<LoginErrorException>(() => Stub.LoginAsync(account.Username, "pass123"));
            Assert.True(ex.LoginError.OtpRequired);
            // A seven-character code that contains a letter is refused.
            await Assert.ThrowsAsync<ApiException>(() => UserSrv.LoginOtpAsync(account.Username, "000000x"));

            Settings.Default.SessionKey = "";
            // A fresh code is computed here, so it is current even if the time step has moved on
            // since the verification.
            await UserSrv.LoginOtpAsync(account.Username, new Totp(Base32Encoding.ToBytes(secret)).ComputeTotp());
            Assert.False(string.IsNullOrEmpty(Settings.Default.SessionKey));
        }

        [Fact]
        public async Task BlockedTimesTakeHoursAndMinutesAndSaveAsAList()
        {
            await Stub.NewAccountAsync();
            // A range that runs past midnight, from 22:00 to 06:00, is accepted.
            await SecuritySrv.BlockedTimeAddAsync("夜间", "22:00", "06:00");
            // An hour of 25 is out of range, so the entry is refused.
            await Assert.ThrowsAsync<ApiException>(() => SecuritySrv.BlockedTimeAddAsync("错误", "25:00", "06:00"));
            var item = Assert.Single((await SecuritySrv.GetBlockedTimeAsync()).Datas);
            Assert.Equal("06:00", item.EndTime);

            // Saving a list replaces the stored list: afterwards only the one saved entry is left
            // and the night entry is gone.
            await SecuritySrv.SaveBlockedTimeAsync(new() { new SecurityBlockedTimeInfo { Name = "午休", StartTime = "12:00", EndTime = "13:00" } });
            Assert.Equal("午休", Assert.Single((await SecuritySrv.GetBlockedTimeAsync()).Datas).Name);
        }

        [Fact]
        public async Task StaffRulesAreTheEnterprisesAndLockItsStaff()
        {
            await Stub.NewAccountAsync((int)UserRole.UserRole_Basic);
            // A basic account may not read the staff rules (403).
            Assert.Equal(403, (await Assert.ThrowsAsync<ApiException>(() => SecuritySrv.GetLoginLockEmployeeAsync())).StatusCode);

            var enterprise = await Stub.NewAccountAsync((int)UserRole.UserRole_Operator);
            // The staff member is linked to the enterprise but not signed in, so the rules below
            // are saved under the enterprise's session.
            var staff = Stub.NewStaff(enterprise);
            // With FailCount set to 1, a single wrong password is enough to lock.
            await SecuritySrv.SaveLoginLockEmployeeAsync(new SecurityLoginLockEmployeeUpdateReq { IsEnabled = true, FailCount = 1, UnlockMode = 2, LockHours = 1, Pin = "2468" });

            var locked = await Assert.ThrowsAsync<LoginErrorException>(() => Stub.LoginAsync(staff.Username, "wrong"));
            // The staff member's lock uses the unlock mode from the enterprise's rule.
            Assert.Equal(2, locked.LoginError.UnlockMode);
        }
    }
}
