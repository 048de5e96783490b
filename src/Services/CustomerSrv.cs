/*
 * Customer and customer-event calls. Each stamps the settings session key onto a request, either
 * the caller's own or a newly built one. Export returns file bytes through PostFileAsync, while
 * the other calls go through the JSON helpers.
 */
using telvolia.Properties;
using telvolia.Services.Models;
using System.Threading.Tasks;

namespace telvolia.Services
{
    public static class CustomerSrv
    {
        public static async Task<CustomerListResp> CustomerListAsync(CustomerListReq req)
        {
            // This modifies the caller's request object in place.
            req.SessionKey = Settings.Default.SessionKey;
            return await ApiClient.PostAsync<CustomerListResp>("/api/customer/list", req);
        }

        // ===== 客户事件记录（Customer Event Tracking）=====

        /// <summary>查询事件记录列表</summary>
        public static async Task<CustomerEventListResp> CustomerEventListAsync(CustomerEventListReq req)
        {
            req.SessionKey = Settings.Default.SessionKey;
            return await ApiClient.PostAsync<CustomerEventListResp>("/api/customer/event/list", req);
        }

        /// <summary>按事件编号查询日志</summary>
        public static async Task<CustomerEventLogResp> CustomerEventLogAsync(long no)
        {
            // The request is built here, so no object owned by the caller is changed.
            var req = new CustomerEventLogReq
            {
                SessionKey = Settings.Default.SessionKey,
                EventNo = no
            };
            return await ApiClient.PostAsync<CustomerEventLogResp>("/api/customer/event/log", req);
        }

        /// <summary>按姓名/电话查询客户概览</summary>
        public static async Task<CustomerOverviewResp> CustomerOverviewAsync(string name, string phone)
        {
            // Name and phone are sent as given, and null is written as JSON null.
            var req = new CustomerOverviewReq
            {
                SessionKey = Settings.Default.SessionKey,
                Name = name,
                Phone = phone
            };
            return await ApiClient.PostAsync<CustomerOverviewResp>("/api/customer/overview", req);
        }

        /// <summary>新增事件记录</summary>
        public static async Task CustomerEventAddAsync(CustomerEventAddReq req)
        {
            req.SessionKey = Settings.Default.SessionKey;
            await ApiClient.PostAsync<object>("/api/customer/event/add", req);
        }

        /// <summary>更新事件记录</summary>
        public static async Task CustomerEventUpdateAsync(CustomerEventUpdateReq req)
        {
            req.SessionKey = Settings.Default.SessionKey;
            await ApiClient.PutAsync<object>("/api/customer/event/update", req);
        }

        /// <summary>导出事件记录（返回二进制）</summary>
        public static Task<byte[]> CustomerEventExportAsync(CustomerEventExportReq req)
        {
            // This method is not async, so a null req throws synchronously instead of inside the
            // returned task. The bytes come straight from PostFileAsync.
            req.SessionKey = Settings.Default.SessionKey;
            return ApiClient.PostFileAsync("/api/customer/event/export", req);
        }

        /// <summary>导入事件记录</summary>
        public static async Task CustomerEventImportAsync(CustomerEventImportReq req)
        {
            req.SessionKey = Settings.Default.SessionKey;
            // The import payload goes as a JSON body like every other request here.
            await ApiClient.PostAsync<object>("/api/customer/event/import", req);
        }
    }
}
