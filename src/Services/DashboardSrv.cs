/*
 * Fetches the dashboard overview with a bare BaseReq carrying only the settings session key.
 */
using telvolia.Properties;
using telvolia.Services.Models;
using System.Threading.Tasks;

namespace telvolia.Services
{
    public static class DashboardSrv
    {
        public static async Task<DashboardOverviewResp> GetOverviewAsync()
        {
            var req = new BaseReq { SessionKey = Settings.Default.SessionKey };
            return await ApiClient.PostAsync<DashboardOverviewResp>("/api/dashboard/overview", req);
        }
    }
}
