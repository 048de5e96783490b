/*
 * Builds paged log queries for member actions, deposits and consumption. Each query carries the
 * settings session key and is posted through ApiClient. Paging values are forwarded without
 * validation.
 */
using telvolia.Constants;
using telvolia.Properties;
using telvolia.Services.Models;
using System.Threading.Tasks;

namespace telvolia.Services
{
    public static class LogSrv
    {
        public static async Task<MemberActionLogResp> GetActionLogAsync(
            MemberActionType type,
            LogLevel level,
            string searchText,
            string username,
            int pageIndex,
            int pageSize)
        {
            // Only searchText is defaulted to an empty string, while username keeps null. Both
            // enums are sent as their underlying integer values, so renumbering either enum
            // changes what the server receives.
            var req = new MemberActionLogReq
            {
                SessionKey = Settings.Default.SessionKey,
                SearchText = searchText ?? "",
                ActionType = (int)type,
                Level = (int)level,
                Username = username,
                PageIndex = pageIndex,
                PageSize = pageSize
            };
            return await ApiClient.PostAsync<MemberActionLogResp>("/api/log/member/action", req);
        }

        public static async Task<MemberDepositLogResp> GetDepositLogAsync(string keyword, int pageIndex, int pageSize)
        {
            // Unlike searchText, keyword is not defaulted, so a null keyword goes out as JSON
            // null.
            var req = new MemberDepositLogReq
            {
                SessionKey = Settings.Default.SessionKey,
                Keyword = keyword,
                PageIndex = pageIndex,
                PageSize = pageSize
            };
            return await ApiClient.PostAsync<MemberDepositLogResp>("/api/log/member/deposit", req);
        }

        public static async Task<MemberConsumeLogResp> GetConsumeLogAsync(string keyword, int pageIndex, int pageSize)
        {
            var req = new MemberConsumeLogReq
            {
                SessionKey = Settings.Default.SessionKey,
                Keyword = keyword,
                PageIndex = pageIndex,
                PageSize = pageSize
            };
            return await ApiClient.PostAsync<MemberConsumeLogResp>("/api/log/member/consume", req);
        }
    }
}
