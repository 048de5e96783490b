// Stand-in server: the notices that events send to an account (state.Notify), listed and marked read.
using telvolia.Services.Models;

namespace ApiServer;

public static partial class StubServer
{
    static partial void MapNotification(WebApplication app, StubState state)
    {
        app.Post<NotificationListReq>(state, "/api/notification/list", (account, req) =>
        {
            var rows = state.Notifications
                .Where(n => n.Account == account && (req.NotificationType <= 0 || (int)n.Type == req.NotificationType))
                .OrderByDescending(n => n.CreateTime).ThenByDescending(n => n.NotificationNo).ToList();
            return new NotificationListResp
            {
                Total = rows.Count,
                Datas = rows.Page(req.PageIndex, req.PageSize).Select(n => new NotificationInfo
                {
                    NotificationNo = n.NotificationNo,
                    NotificationType = (int)n.Type,
                    Title = n.Title,
                    Content = n.Content,
                    IsRead = n.IsRead,
                    CreateTime = n.CreateTime,
                }).ToList()
            };
        });
        app.Post<NotificationReadReq>(state, "/api/notification/read", (account, req) =>
        {
            var notification = state.Notifications.FirstOrDefault(n => n.NotificationNo == req.NotificationNo && n.Account == account)
                ?? throw new StubError(404, "通知不存在");
            notification.IsRead = true;
            return null;
        });
        app.Post<BaseReq>(state, "/api/notification/readall", (account, _) =>
        {
            foreach (var notification in state.Notifications.Where(n => n.Account == account))
                notification.IsRead = true;
            return null;
        });
    }
}
