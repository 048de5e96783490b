/*
 * Wraps the monitoring API: groups, tasks, logs, response time and statistics, node and proxy
 * menus, connections and agent test runs. Each method stamps the session key from
 * Properties.Settings.Default onto a request, either one it builds from scalar arguments or one
 * the caller passes in, then awaits ApiClient and returns the parsed response or nothing. Queries
 * go out as POST, updates as PUT and removals as DELETE with a body. Paths mix /api/monitor/v2/
 * and /api/monitor/ prefixes, so each method carries its own full path. Adding a group also
 * refreshes the wallet balance.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using telvolia.Services.Models;

namespace telvolia.Services
{
    public static class MonitorSrv
    {
        /// <summary>
        /// Lists monitor groups from the v2 endpoint, sending only the session key, so no filter or
        /// paging applies.
        /// </summary>
        public static async Task<MonitorGroupListResp> MonitorGroupListAsync()
        {
            var req                                                     = new MonitorGroupListReq()
                                                                          {
                                                                             SessionKey = Properties.Settings.Default.SessionKey
                                                                          };
            var resp                                                    = await ApiClient
                                                                         .PostAsync<MonitorGroupListResp>("/api/monitor/v2/group/list", req);
            return resp;
        }

        /// <summary>
        /// Creates a group named name on node nodeId. proxyNo is nullable and is passed through, so
        /// a null leaves the request without a proxy number. As with buying a machine, a balance
        /// refresh follows the add.
        /// </summary>
        public static async Task MonitorGroupAddAsync(string name, string nodeId, long? proxyNo)
        {
            var req                                                     = new MonitorGroupAddReq()
                                                                          {
                                                                             SessionKey = Properties.Settings.Default.SessionKey,
                                                                             Name       = name,
                                                                             NodeId     = nodeId,
                                                                             ProxyNo    = proxyNo
                                                                          };
            await ApiClient.PostAsync<object>("/api/monitor/group/add", req);
            // Runs only after the add request finishes without throwing; the balance result is not
            // used here.
            await WalletSrv.GetBalanceAsync();          
        }

        /// <summary>
        /// Updates a group from a caller-built request; the session key is written into the
        /// caller's object before sending.
        /// </summary>
        public static async Task MonitorGroupUpdateAsync(MonitorGroupUpdateReq req)
        {
            req.SessionKey                                              = Properties.Settings.Default.SessionKey;
            await ApiClient.PutAsync<object>("/api/monitor/group/update", req);
        }

        public static async Task MonitorGroupDeleteAsync(MonitorGroupDeleteReq req)
        {
            req.SessionKey                                              = Properties.Settings.Default.SessionKey;
            // Uses DELETE with a request body, so the group removed is whatever the caller set on
            // req.
            await ApiClient.DeleteAsync<object>("/api/monitor/v2/group/delete", req);
        }

        /// <summary>
        /// Adds a task from a caller-built request; only SessionKey is touched here, and every
        /// other field is sent as the caller set it.
        /// </summary>
        public static async Task MonitorTaskAddAsync(MonitorTaskAddReq req)
        {
            req.SessionKey                                              = Properties.Settings.Default.SessionKey;
            await ApiClient.PostAsync<object>("/api/monitor/v2/task/add", req);
        }

        /// <summary>
        /// Updates a task with the caller's fields via PUT on the v2 path, after overwriting
        /// SessionKey.
        /// </summary>
        public static async Task MonitorTaskUpdateAsync(MonitorTaskUpdateReq req)
        {
            req.SessionKey                                              = Properties.Settings.Default.SessionKey;
            await ApiClient.PutAsync<object>("/api/monitor/v2/task/update", req);
        }

        /// <summary>
        /// Lists all tasks, sending only the session key, so no paging or filter is applied on this
        /// side.
        /// </summary>
        public static async Task<MonitorTaskListResp> MonitorTaskListAsync()
        {
            var req                                                     = new MonitorTaskListReq()
                                                                          {
                                                                             SessionKey = Properties.Settings.Default.SessionKey
                                                                          };
            var resp                                                    = await ApiClient
                                                                         .PostAsync<MonitorTaskListResp>("/api/monitor/v2/task/list", req);
            return resp;

        }

        /// <summary>
        /// Fetches one task, selected by the number no.
        /// </summary>
        public static async Task<MonitorTaskDetailResp> MonitorTaskDetailAsync(long no)
        {
            var req                                                     = new MonitorTaskDetailReq()
                                                                          {
                                                                             SessionKey = Properties.Settings.Default.SessionKey,
                                                                             TaskNo     = no
                                                                          };
            var resp                                                    = await ApiClient
                                                                         .PostAsync<MonitorTaskDetailResp>("/api/monitor/v2/task/detail", req);
            return resp;

        }

        /// <summary>
        /// Deletes one task by number via DELETE on the v2 path; nothing is read back.
        /// </summary>
        public static async Task MonitorTaskDeleteAsync(long no)
        {
            var req                                                     = new MonitorTaskDeleteReq()
                                                                          {
                                                                             SessionKey = Properties.Settings.Default.SessionKey,
                                                                             TaskNo     = no
                                                                          };
            await ApiClient.DeleteAsync<object>("/api/monitor/v2/task/delete", req);
        }

        /// <summary>
        /// Changes a task's status via PUT on the non-v2 task path, using the fields set on the
        /// caller's request.
        /// </summary>
        public static async Task MonitorTaskStatusUpdateAsync(MonitorTaskStatusUpdateReq req)
        {
            req.SessionKey                                              = Properties.Settings.Default.SessionKey;
            await ApiClient.PutAsync<object>("/api/monitor/task/status/update", req);
        }

        /// <summary>
        /// Queries logs with the caller's filters, overwriting SessionKey on req before sending.
        /// </summary>
        public static async Task<MonitorLogResp> MonitorLogAsync(MonitorLogReq req)
        {
            req.SessionKey                                              = Properties.Settings.Default.SessionKey;
            var resp                                                    = await ApiClient
                                                                         .PostAsync<MonitorLogResp>("/api/monitor/log", req);
            return resp;

        }

        /// <summary>
        /// Fetches one log entry, selected by its serial number sn.
        /// </summary>
        public static async Task<MonitorLogDetailResp> MonitorLogDetailAsync(long sn)
        {
            var req                                                     = new MonitorLogDetailReq()
                                                                          {
                                                                             SessionKey = Properties.Settings.Default.SessionKey,
                                                                             LogSn      = sn,
                                                                          };
            var resp                                                    = await ApiClient
                                                                         .PostAsync<MonitorLogDetailResp>("/api/monitor/log/detail", req);
            return resp;

        }

        /// <summary>
        /// Posts the caller's response-time query and returns the parsed result; the caller's
        /// request keeps the session key afterwards.
        /// </summary>
        public static async Task<MonitorResponseTimeResp> MonitorResponseTimeAsync(MonitorResponseTimeReq req)
        {
            req.SessionKey                                              = Properties.Settings.Default.SessionKey;
            var resp                                                    = await ApiClient
                                                                         .PostAsync<MonitorResponseTimeResp>("/api/monitor/responsetime", req);
            return resp;

        }

        /// <summary>
        /// Same pattern for statistics: SessionKey is overwritten on the caller's request, which is
        /// then posted unchanged.
        /// </summary>
        public static async Task<MonitorStatsResp> MonitorStatsAsync(MonitorStatsReq req)
        {
            req.SessionKey                                              = Properties.Settings.Default.SessionKey;
            var resp                                                    = await ApiClient
                                                                         .PostAsync<MonitorStatsResp>("/api/monitor/stats", req);
            return resp;
        }

        /// <summary>
        /// Fetches the node menu with a session-key-only request.
        /// </summary>
        public static async Task<MonitorNodeMenuResp> MonitorNodeMenuAsync()
        {
            var req                                                     = new MonitorNodeMenuReq()
                                                                          {
                                                                             SessionKey = Properties.Settings.Default.SessionKey
                                                                          };
            var resp                                                    = await ApiClient
                                                                         .PostAsync<MonitorNodeMenuResp>("/api/monitor/node/menu", req);
            return resp;

        }

        /// <summary>
        /// Fetches the proxy list with a session-key-only request.
        /// </summary>
        public static async Task<MonitorProxyListResp> MonitorProxyListAsync()
        {
            var req                                                     = new MonitorProxyListReq()
                                                                          {
                                                                             SessionKey = Properties.Settings.Default.SessionKey
                                                                          };
            var resp                                                    = await ApiClient
                                                                         .PostAsync<MonitorProxyListResp>("/api/monitor/proxy/list", req);
            return resp;

        }

        /// <summary>
        /// The request carries only TaskNo, so removal is keyed by task number rather than by a
        /// single log serial.
        /// </summary>
        public static async Task MonitorLogDeleteAsync(long taskNo)
        {
            var req                                                     = new MonitorLogDeleteReq()
                                                                          {
                                                                             SessionKey = Properties.Settings.Default.SessionKey,
                                                                             TaskNo     = taskNo
                                                                          };
            await ApiClient.DeleteAsync<object>("/api/monitor/log/delete", req);
        }

        /// <summary>
        /// Queries connections on the v2 path with the caller's request, after writing SessionKey
        /// into it.
        /// </summary>
        public static async Task<MonitorConnectionsResp> MonitorConnectionsAsync(MonitorConnectionsReq req)
        {
            req.SessionKey                                              = Properties.Settings.Default.SessionKey;
            var resp                                                    = await ApiClient
                                                                         .PostAsync<MonitorConnectionsResp>("/api/monitor/v2/connections", req);
            return resp;

        }

        /// <summary>
        /// Fetches the combined node and proxy menu from the v2 path with a session-key-only
        /// request.
        /// </summary>
        public static async Task<MonitorNodeProxyMenuResp> MonitorNodeProxyMenuAsync()
        {
            var req                                                     = new MonitorNodeProxyMenuReq()
                                                                          {
                                                                             SessionKey = Properties.Settings.Default.SessionKey
                                                                          };
            var resp                                                    = await ApiClient
                                                                         .PostAsync<MonitorNodeProxyMenuResp>("/api/monitor/v2/nodeproxy/menu", req);
            return resp;

        }

		/// <summary>
		/// Runs an agent test from the caller's request at the v2 agent run path and returns
		/// MonitorAgentTestReply, the only return type in this class named Reply rather than Resp.
		/// </summary>
		public static async Task<MonitorAgentTestReply> MonitorAgentTestAsync(MonitorAgentTestReq req)
		{

			req.SessionKey                                              = Properties.Settings.Default.SessionKey;
            var resp                                                    = await ApiClient
                                                                         .PostAsync<MonitorAgentTestReply>("/api/monitor/v2/agent/run", req);
            return resp;
		}
	}
}
