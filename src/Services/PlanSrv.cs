/*
 * Fetches the plan list with one POST that carries only the session key from
 * Properties.Settings.Default, and returns the parsed PlanListResp as ApiClient produced it.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using telvolia.Services.Models;

namespace telvolia.Services
{
    public static class PlanSrv
    {
        /// <summary>
        /// No paging or filter is sent, so the result is whatever list the endpoint returns for
        /// this session.
        /// </summary>
        public static async Task<PlanListResp> GetPlanListAsync()
        {
            var req                                                     = new BaseReq()
                                                                          {
                                                                             SessionKey = Properties.Settings.Default.SessionKey
                                                                          };
            var resp                                                    = await ApiClient
                                                                         .PostAsync<PlanListResp>("/api/plan/list", req);
            return resp;
        }
    }
}
