/*
 * Client calls for the account security settings: IP whitelist, password change, login failure
 * lock, special password, Telegram notification targets, blocked time windows, OTP, and employee
 * versions of several of these. Each method puts the session key stored in Settings.Default into a
 * request and sends it through ApiClient to a fixed path. Reads use POST and return the decoded
 * reply, adds use POST, saves use PUT and deletes use DELETE, and those three discard the reply.
 * The session key must already be stored, as UserSrv's sign-in methods do, and nothing here checks
 * it. No exception is caught, so any failure from ApiClient reaches the caller.
 */
using telvolia.Helper;
using telvolia.Services.Models;
using telvolia.Properties;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace telvolia.Services
{
    public static class SecuritySrv
    {
        /// <summary>
        /// The session key goes in the request body, and the read is sent as POST.
        /// </summary>
        public static async Task<WhitelistListResp> GetWhitelistListAsync()
        {
            var req = new BaseReq()
            {
                SessionKey = Settings.Default.SessionKey,
            };

            return await ApiClient.PostAsync<WhitelistListResp>("/api/security/whitelist/list", req);
        }

        /// <summary>
        /// The IP and remark are sent exactly as passed, with no format check here.
        /// </summary>
        public static async Task WhitelistAddAsync(string ip, string remark)
        {
            var req = new WhitelistAddReq()
            {
                SessionKey = Settings.Default.SessionKey,
                Ip = ip,
                Remark = remark
            };
            await ApiClient.PostAsync<object>("/api/security/whitelist/add", req);
        }

        /// <summary>
        /// Identifies the entry by its IP string only and sends it through DELETE.
        /// </summary>
        public static async Task WhitelistDeleteAsync(string ip)
        {
            var req = new WhitelistDeleteReq()
            {
                SessionKey = Settings.Default.SessionKey,
                Ip = ip
            };
            await ApiClient.DeleteAsync<object>("/api/security/whitelist/delete", req);
        }

        /// <summary>
        /// Sends only the IsEnabled flag; the entries themselves change only through the add and
        /// delete calls.
        /// </summary>
        public static async Task SaveWhitelistAsync(bool enabled)
        {
            var req = new WhitelistUpdateReq()
            {
                SessionKey = Settings.Default.SessionKey,
                IsEnabled = enabled
            };
            await ApiClient.PutAsync<object>("/api/security/whitelist/update", req);
        }

        /// <summary>
        /// Returns the decoded progress reply, which the nullable return type allows to be null.
        /// </summary>
        public static async Task<SecurityProgressResp?> SecurityProgressAsync()
        {
            var req = new BaseReq()
            {
                SessionKey = Settings.Default.SessionKey,
            };

            return await ApiClient.PostAsync<SecurityProgressResp>("/api/security/progress", req);
        }

        /// <summary>
        /// Both passwords go through ToMD5, the same treatment LoginAsync and RegisterAsync give
        /// the login password, so every password path sends the same form.
        /// </summary>
        public static async Task EditPasswordAsync(string oldPassword, string newPassword)
        {
            var req = new PasswordUpdateReq()
            {
                SessionKey = Settings.Default.SessionKey,
                OldPassword = oldPassword.ToMD5(),
                NewPassword = newPassword.ToMD5()
            };

            await ApiClient.PutAsync<object>("/api/security/password/update", req);
        }

        // 登录失败锁定
        public static async Task<SecurityLoginLockResp?> GetLoginLockListAsync()
        {
            // Returns the decoded lock settings as one SecurityLoginLockResp, or null as the type
            // allows.
            var req = new BaseReq()
            {
                SessionKey = Settings.Default.SessionKey,
            };
            return await ApiClient.PostAsync<SecurityLoginLockResp>("/api/security/loginlock/info", req);
        }

        // 保存登录失败锁定
        public static async Task SaveLoginLockAsync(bool enabled, int failCount, int unlockMode, int lockHours, string pin)
        {
            // All five fields go out together in one PUT. The pin is sent as given, while the
            // passwords in this class go through ToMD5.
            var req = new SecurityLoginLockUpdateReq()
            {
                SessionKey = Settings.Default.SessionKey,
                IsEnabled = enabled,
                FailCount = failCount,
                UnlockMode = unlockMode,
                LockHours = lockHours,
                Pin = pin
            };
            await ApiClient.PutAsync<object>("/api/security/loginlock/update", req);
        }

        // 特殊密码
        public static async Task<SecuritySpecialPasswordResp?> GetSpecialPwdListAsync()
        {
            var req = new BaseReq()
            {
                SessionKey = Settings.Default.SessionKey,
            };
            return await ApiClient.PostAsync<SecuritySpecialPasswordResp>("/api/security/specialpassword/info", req);
        }
        public static async Task SaveSpecialPwdAsync(bool enabled, int mode, int lockHours, string pwd)
        {
            // A null, empty or whitespace pwd is sent as an empty string and is not passed to
            // ToMD5. Any other value is sent as ToMD5(pwd), so "  " sends "" while "abc" sends
            // ToMD5("abc").
            var req = new SecuritySpecialPasswordUpdateReq()
            {
                SessionKey = Settings.Default.SessionKey,
                IsEnabled = enabled,
                SpecialPwd = string.IsNullOrWhiteSpace(pwd) ? "" : pwd.ToMD5(),
                Mode = mode,
                LockHours = lockHours
            };
            await ApiClient.PutAsync<object>("/api/security/specialpassword/update", req);
        }

        // ---------- TG Notify ----------
        public static async Task<SecurityTgNotifyResp?> GetTgNotifyListAsync()
        {
            var req = new BaseReq()
            {
                SessionKey = Settings.Default.SessionKey,
            };
            return await ApiClient.PostAsync<SecurityTgNotifyResp>("/api/security/tgnotify/info", req);
        }
        public static async Task SaveTgNotifyAsync(bool telegramNotifyEnabled, string telegramNotifyId, bool attendanceTelegramEnabled, string attendanceTelegramNotifyId, bool monitorTelegramEnabled, string monitorTelegramNotifyId)
        {
            // Three switch-and-target pairs go out together: the general pair as IsEnabled and
            // TgNotifyId, plus the attendance and monitor pairs. The target ids are passed through
            // unchanged.
            var req = new SecurityTgNotifyUpdateReq()
            {
                SessionKey = Settings.Default.SessionKey,
                IsEnabled = telegramNotifyEnabled,
                TgNotifyId = telegramNotifyId,

                AttendanceTelegramEnabled = attendanceTelegramEnabled,
                AttendanceTelegramNotifyId = attendanceTelegramNotifyId,

                MonitorTelegramEnabled = monitorTelegramEnabled,
                MonitorTelegramNotifyId = monitorTelegramNotifyId
            };
            await ApiClient.PutAsync<object>("/api/security/tgnotify/update", req);
        }

        // ---------- 禁用时间段------------
        public static async Task<SecurityBlockedTimeResp?> GetBlockedTimeAsync()
        {
            var req = new BaseReq()
            {
                SessionKey = Settings.Default.SessionKey,
            };
            return await ApiClient.PostAsync<SecurityBlockedTimeResp>("/api/security/blockedtime/info", req);
        }
        public static async Task SaveBlockedTimeAsync(List<SecurityBlockedTimeInfo> datas)
        {
            // Sends the whole list in one PUT. The caller's list is attached by reference, not
            // copied.
            var req = new SecurityBlockedTimeUpdateReq()
            {
                SessionKey = Settings.Default.SessionKey,
                BlockedTimeDatas = datas
            };
            await ApiClient.PutAsync<object>("/api/security/blockedtime/update", req);
        }

        public static async Task BlockedTimeAddAsync(string name, string startTime, string endTime)
        {
            // The start and end strings are passed through without parsing, so their format is
            // whatever the server accepts.
            var req = new SecurityBlockedTimeAddReq()
            {
                SessionKey = Settings.Default.SessionKey,
                Name = name,
                StartTime = startTime,
                EndTime = endTime
            };
            await ApiClient.PostAsync<object>("/api/security/blockedtime/add", req);
        }
        public static async Task BlockedTimeDeleteAsync(long no)
        {
            // Deletes by the numeric BlockedTimeNo, unlike whitelist removal, which goes by IP.
            var req = new SecurityBlockedTimeDeleteReq()
            {
                SessionKey = Settings.Default.SessionKey,
                BlockedTimeNo = no
            };
            await ApiClient.DeleteAsync<object>("/api/security/blockedtime/delete", req);
        }

        // OTP
        public static async Task<SecurityOtpResp?> GetOtpAsync()
        {
            var req = new BaseReq()
            {
                SessionKey = Settings.Default.SessionKey,
            };
            return await ApiClient.PostAsync<SecurityOtpResp>("/api/security/otp/info", req);
        }
        public static async Task SaveOtpAsync(bool enabled)
        {
            var req = new SecurityOtpUpdateReq()
            {
                SessionKey = Settings.Default.SessionKey,
                IsEnabled = enabled
            };
            await ApiClient.PutAsync<object>("/api/security/otp/update", req);
        }
        public static async Task VerifyOtpAsync(string otpCode)
        {
            // The reply is discarded, so the caller learns of a rejected code only through an
            // exception from ApiClient, if it throws one.
            var req = new SecurityOtpVerifyReq
            {
                SessionKey = Settings.Default.SessionKey,
                OtpCode = otpCode
            };
            await ApiClient.PostAsync<object>("/api/security/otp/verify", req);
        }

        // ========== EMPLOYEE PERMISSION APIs ==========

        /// <summary>
        /// Get login failure lock settings (Employee)
        /// </summary>
        public static async Task<SecurityLoginLockEmployeeResp?> GetLoginLockEmployeeAsync()
        {
            var req = new BaseReq()
            {
                SessionKey = Settings.Default.SessionKey,
            };

            // The employee reads mirror the reads above but use the /employee paths and their own
            // reply types.
            return await ApiClient.PostAsync<SecurityLoginLockEmployeeResp>("/api/security/loginlock/employee", req);
        }

        /// <summary>
        /// Save login failure lock settings (Employee)
        /// </summary>
        public static async Task SaveLoginLockEmployeeAsync(SecurityLoginLockEmployeeUpdateReq req)
        {
            // The caller builds the request, and its SessionKey is overwritten here with the
            // stored key, so any value the caller set is ignored.
            req.SessionKey = Settings.Default.SessionKey;
            await ApiClient.PutAsync<object>("/api/security/loginlock/employee/update", req);
        }

        /// <summary>
        /// Get whitelist settings (Employee)
        /// </summary>
        public static async Task<SecurityWhitelistEmployeeResp?> GetWhitelistEmployeeAsync()
        {
            var req = new BaseReq()
            {
                SessionKey = Settings.Default.SessionKey,
            };

            return await ApiClient.PostAsync<SecurityWhitelistEmployeeResp>("/api/security/whitelist/employee", req);
        }

        /// <summary>
        /// Save whitelist settings (Employee)
        /// </summary>
        public static async Task SaveWhitelistkEmployeeAsync(SecurityWhitelistEmployeeUpdateReq req)
        {
            // SessionKey is overwritten in the same way as in the other employee saves.
            req.SessionKey = Settings.Default.SessionKey;
            await ApiClient.PutAsync<object>("/api/security/whitelist/employee/update", req);
        }

        /// <summary>
        /// Get Telegram notification settings (Employee)
        /// </summary>
        public static async Task<SecurityTgNotifyEmployeeResp?> GetTgNotifyEmployeeAsync()
        {
            var req = new BaseReq()
            {
                SessionKey = Settings.Default.SessionKey,
            };

            return await ApiClient.PostAsync<SecurityTgNotifyEmployeeResp>("/api/security/tgnotify/employee", req);
        }

        /// <summary>
        /// Save Telegram notification settings (Employee)
        /// </summary>
        public static async Task SaveTgNotifyEmployeeAsync(SecurityTgNotifyEmployeeUpdateReq req)
        {
            // SessionKey is overwritten in the same way as in the other employee saves.
            req.SessionKey = Settings.Default.SessionKey;
            await ApiClient.PutAsync<object>("/api/security/tgnotify/employee/update", req);
        }

        /// <summary>
        /// Get blocked time settings (Employee)
        /// </summary>
        public static async Task<SecurityBlockedTimeEmployeeResp?> GetBlockedTimeEmployeeAsync()
        {
            var req = new BaseReq()
            {
                SessionKey = Settings.Default.SessionKey,
            };

            return await ApiClient.PostAsync<SecurityBlockedTimeEmployeeResp>("/api/security/blockedtime/employee", req);
        }

        /// <summary>
        /// Save blocked time settings (Employee)
        /// </summary>
        public static async Task SaveBlockedTimeEmployeeAsync(SecurityBlockedTimeEmployeeUpdateReq req)
        {
            // SessionKey is overwritten in the same way as in the other employee saves.
            req.SessionKey = Settings.Default.SessionKey;
            await ApiClient.PutAsync<object>("/api/security/blockedtime/employee/update", req);
        }
    }
}
