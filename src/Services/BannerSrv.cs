/*
 * Banner JSON list, add, update and delete calls. Each method stamps the caller's request with the
 * session key from settings. Add uses POST, update uses PUT and delete uses DELETE with a JSON
 * body.
 */
using telvolia.Properties;
using telvolia.Services.Models;
using System.Threading.Tasks;

namespace telvolia.Services
{
    public static class BannerSrv
    {
        // ===== Banner JSON APIs =====

        public static async Task<BannerJsonListResp> BannerJsonListAsync(BannerJsonListReq req)
        {
            req.SessionKey = Settings.Default.SessionKey;
            return await ApiClient.PostAsync<BannerJsonListResp>("/api/banner/json/list", req);
        }

        public static async Task BannerJsonAddAsync(BannerJsonAddReq req)
        {
            req.SessionKey = Settings.Default.SessionKey;
            // With object as T, the body is parsed into an untyped value and dropped. The call
            // matters only for its side effect and any exception it throws.
            await ApiClient.PostAsync<object>("/api/banner/json/add", req);
        }

        public static async Task BannerJsonUpdateAsync(BannerJsonUpdateReq req)
        {
            req.SessionKey = Settings.Default.SessionKey;
            await ApiClient.PutAsync<object>("/api/banner/json/update", req);
        }

        public static async Task BannerJsonDeleteAsync(BannerJsonDeleteReq req)
        {
            req.SessionKey = Settings.Default.SessionKey;
            await ApiClient.DeleteAsync<object>("/api/banner/json/delete", req);
        }
    }
}
