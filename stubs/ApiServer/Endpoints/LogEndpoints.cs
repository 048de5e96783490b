// Stand-in server: the member action log that the other endpoints write (state.Log).
using telvolia.Constants;
using telvolia.Services.Models;

namespace ApiServer;

public static partial class StubServer
{
    static partial void MapLogs(WebApplication app, StubState state)
    {
        app.Post<MemberActionLogReq>(state, "/api/log/member/action", (account, req) =>
        {
            // An enterprise sees its own entries and its staff's, and may filter them by user name.
            var enterprise = account.AccountRole == (int)UserRole.UserRole_Operator;
            var rows = state.ActionLogs
                .Where(l => l.Account == account || (enterprise && l.Account.Enterprise == account))
                .Where(l => req.ActionType <= 0 || (int)l.ActionType == req.ActionType)
                .Where(l => req.Level <= 0 || (int)l.Level == req.Level)
                .Where(l => Matches(req.SearchText, l.Content))
                .Where(l => !enterprise || Matches(req.Username, l.Account.Username))
                .OrderByDescending(l => l.CreateTime).ThenByDescending(l => l.LogNo).ToList();
            return new MemberActionLogResp
            {
                Total = rows.Count,
                Datas = rows.Page(req.PageIndex, req.PageSize).Select(l => new MemberActionLogInfo
                {
                    CreateTime = l.CreateTime,
                    ActionType = (int)l.ActionType,
                    Level = (int)l.Level,
                    Content = l.Content,
                    Username = l.Account.Username,
                }).ToList()
            };
        });
    }
}
