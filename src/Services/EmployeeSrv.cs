/*
 * Employee queries and updates, for one member number or, in the batch variants, a list of them.
 * Each method stamps the settings session key onto the request. Lookups return typed responses,
 * and updates are sent with PUT and their bodies discarded. Password methods pass the new password
 * through ToMD5 before sending.
 */
using telvolia.Properties;
using telvolia.Services.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using telvolia.Helper;

namespace telvolia.Services
{
    public static class EmployeeSrv
    {
        public static async Task<EmployeeListResp> GetEmployeeListAsync(EmployeeListReq req)
        {
            // The caller's request object gets its SessionKey overwritten.
            req.SessionKey = Settings.Default.SessionKey;
            return await ApiClient.PostAsync<EmployeeListResp>("/api/employee/list", req);
        }

        public static async Task EmployeeCreateAsync(EmployeeCreateReq req)
        {
            req.SessionKey = Settings.Default.SessionKey;
            await ApiClient.PostAsync<object>("/api/employee/create", req);
        }

        public static async Task<EmployeeMachinesResp> EmployeeMachinesAsync(long no)
        {
            var req = new EmployeeMachinesReq
            {
                SessionKey = Settings.Default.SessionKey,
                MemberNo = no
            };
            return await ApiClient.PostAsync<EmployeeMachinesResp>("/api/employee/machines", req);
        }

        public static async Task<EmployeeMachinesAllocatedResp> EmployeeMachinesAllocatedAsync(long no)
        {
            var req = new EmployeeMachinesAllocatedReq
            {
                SessionKey = Settings.Default.SessionKey,
                MemberNo = no
            };
            return await ApiClient.PostAsync<EmployeeMachinesAllocatedResp>("/api/employee/machines/allocated", req);
        }

        /// <summary>
        /// The ids list is serialized when the request is sent, so changes the caller makes to it
        /// before that point are included.
        /// </summary>
        public static async Task EmployeeMachinesUpdateAsync(long no, List<string> ids)
        {
            var req = new EmployeeMachinesUpdateReq
            {
                SessionKey = Settings.Default.SessionKey,
                MemberNo = no,
                MachineIds = ids
            };
            await ApiClient.PutAsync<object>("/api/employee/machines/update", req);
        }

        public static async Task<EmployeeTagsResp> EmployeeTagsAsync(long no)
        {
            var req = new EmployeeTagsReq
            {
                SessionKey = Settings.Default.SessionKey,
                MemberNo = no
            };
            return await ApiClient.PostAsync<EmployeeTagsResp>("/api/employee/tags", req);
        }

        public static async Task EmployeeTagsUpdateAsync(long no, List<long> tags)
        {
            var req = new EmployeeTagsUpdateReq
            {
                SessionKey = Settings.Default.SessionKey,
                MemberNo = no,
                Tags = tags
            };
            await ApiClient.PutAsync<object>("/api/employee/tags/update", req);
        }

        public static async Task EmployeePasswordAsync(long no, string newPwd)
        {
            // OldPassword is always the fixed literal. Only NewPassword depends on input, and it
            // goes through ToMD5.
            var req = new EmployeePasswordReq
            {
                SessionKey = Settings.Default.SessionKey,
                MemberNo = no,
                OldPassword = "fakeOldPwd",
                NewPassword = newPwd.ToMD5()
            };
            await ApiClient.PutAsync<object>("/api/employee/password", req);
        }

        public static async Task EmployeeInfoUpdateAsync(long no, string name, int status)
        {
            var req = new EmployeeInfoUpdateReq
            {
                SessionKey = Settings.Default.SessionKey,
                MemberNo = no,
                Name = name,
                Status = status
            };
            await ApiClient.PutAsync<object>("/api/employee/info/update", req);
        }

        // ===== Batch variants =====

        public static async Task EmployeeTagsBatchUpdateAsync(List<long> nos, List<long> tags)
        {
            // A single request covers every member number in nos, and an empty list still sends
            // that request.
            var req = new EmployeeTagsBatchUpdateReq
            {
                SessionKey = Settings.Default.SessionKey,
                MemberNos = nos,
                Tags = tags
            };
            await ApiClient.PutAsync<object>("/api/employee/tags/batch/update", req);
        }

        public static async Task EmployeeStatusBatchUpdateAsync(List<long> nos, int status)
        {
            var req = new EmployeeStatusBatchUpdateReq
            {
                SessionKey = Settings.Default.SessionKey,
                MemberNos = nos,
                Status = status
            };
            await ApiClient.PutAsync<object>("/api/employee/status/batch/update", req);
        }

        public static async Task EmployeePasswordBatchAsync(List<long> nos, string newPwd)
        {
            // This follows the same password pattern as the single-member variant, applied to all
            // listed members at once.
            var req = new EmployeePasswordBatchReq
            {
                SessionKey = Settings.Default.SessionKey,
                MemberNos = nos,
                OldPassword = "fakeOldPwd",
                NewPassword = newPwd.ToMD5()
            };
            await ApiClient.PutAsync<object>("/api/employee/password/batch", req);
        }

        public static async Task EmployeeMachinesBatchUpdateAsync(List<long> nos, List<string> ids)
        {
            var req = new EmployeeMachinesBatchUpdateReq
            {
                SessionKey = Settings.Default.SessionKey,
                MemberNos = nos,
                MachineIds = ids
            };
            await ApiClient.PutAsync<object>("/api/employee/machines/batch/update", req);
        }

        public static async Task EmployeeAttendanceUpdateAsync(long no, bool enabled)
        {
            // The attendance, business and domain toggles build the same shape of request and
            // differ only in request type and path.
            var req = new EmployeeAttendanceUpdateReq
            {
                SessionKey = Settings.Default.SessionKey,
                MemberNo = no,
                IsEnabled = enabled
            };
            await ApiClient.PutAsync<object>("/api/employee/attendance/update", req);
        }

        public static async Task EmployeeBusinessUpdateAsync(long no, bool enabled)
        {
            var req = new EmployeeBusinessUpdateReq
            {
                SessionKey = Settings.Default.SessionKey,
                MemberNo = no,
                IsEnabled = enabled
            };
            await ApiClient.PutAsync<object>("/api/employee/business/update", req);
        }

        public static async Task EmployeeDomainUpdateAsync(long no, bool enabled)
        {
            var req = new EmployeeDomainUpdateReq
            {
                SessionKey = Settings.Default.SessionKey,
                MemberNo = no,
                IsEnabled = enabled
            };
            await ApiClient.PutAsync<object>("/api/employee/domain/update", req);
        }
    }
}
