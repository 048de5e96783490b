/*
 * Domain list, add, update and delete calls. Each sets the caller's SessionKey from settings and
 * picks POST, PUT or DELETE by operation.
 */
using telvolia.Services.Models;
using telvolia.Properties;
using System.Threading.Tasks;

namespace telvolia.Services
{
    public static class DomainSrv
    {
        public static async Task<DomainListResp> DomainListAsync(DomainListReq req)
        {
            req.SessionKey = Settings.Default.SessionKey;
            return await ApiClient.PostAsync<DomainListResp>("/api/domain/list", req);
        }

        public static async Task DomainAddAsync(DomainAddReq req)
        {
            req.SessionKey = Settings.Default.SessionKey;
            // The response is parsed as object and discarded. Failures surface only as exceptions.
            await ApiClient.PostAsync<object>("/api/domain/add", req);
        }

        public static async Task DomainUpdateAsync(DomainUpdateReq req)
        {
            req.SessionKey = Settings.Default.SessionKey;
            await ApiClient.PutAsync<object>("/api/domain/update", req);
        }

        public static async Task DomainDeleteAsync(DomainDeleteReq req)
        {
            req.SessionKey = Settings.Default.SessionKey;
            await ApiClient.DeleteAsync<object>("/api/domain/delete", req);
        }
    }
}
