/*
 * Builds attendance requests, stamps each one with the session key from application settings, and
 * posts it through ApiClient. Errors come back as the exceptions ApiClient throws. Each method
 * awaits a single POST.
 */
using telvolia.Properties;
using telvolia.Services.Models;
using System.Threading.Tasks;

namespace telvolia.Services
{
    public static class AttendanceSrv
    {
        public static async Task<AttendanceLogResp> GetAttendanceLogAsync(AttendanceLogReq req)
        {
            // This overwrites SessionKey on the caller's own request object, so the object passed
            // in is modified.
            req.SessionKey = Settings.Default.SessionKey;
            return await ApiClient.PostAsync<AttendanceLogResp>("/api/attendance/log", req);
        }

        public static async Task AttendanceActionAsync(int action, string remark)
        {
            var req = new AttendanceActionReq
            {
                SessionKey = Settings.Default.SessionKey,
                Action = action,
                Remark = remark
            };
            // The response is parsed as AttendanceLogResp and then discarded. Awaiting it still
            // propagates ApiException or LoginErrorException when the action fails.
            await ApiClient.PostAsync<AttendanceLogResp>("/api/attendance/action", req);
        }

        public static async Task<AttendanceDailyResp> GetAttendanceDailyAsync(int yearMonth)
        {
            // yearMonth is sent unchanged and without validation. The dashboard and report calls
            // do the same.
            var req = new AttendanceDailyReq
            {
                SessionKey = Settings.Default.SessionKey,
                YearMonth = yearMonth
            };
            return await ApiClient.PostAsync<AttendanceDailyResp>("/api/attendance/daily", req);
        }

        public static async Task<AttendanceDashboardResp> GetAttendanceDashboardAsync(int yearMonth)
        {
            var req = new AttendanceDashboardReq
            {
                SessionKey = Settings.Default.SessionKey,
                YearMonth = yearMonth
            };
            return await ApiClient.PostAsync<AttendanceDashboardResp>("/api/attendance/dashboard", req);
        }

        public static async Task<AttendanceReportResp> GetAttendanceReportAsync(int yearMonth)
        {
            var req = new AttendanceReportReq
            {
                SessionKey = Settings.Default.SessionKey,
                YearMonth = yearMonth
            };
            return await ApiClient.PostAsync<AttendanceReportResp>("/api/attendance/report", req);
        }
    }
}
