/*
 * Lists notifications of one type page by page and marks them read, either one by number or all at
 * once. Each call attaches the session key from Properties.Settings.Default and posts through
 * ApiClient.
 */
using telvolia.Constants;
using telvolia.Services.Models;
using System;
using System.Threading.Tasks;

namespace telvolia.Services
{
    public static class NotificationSrv
    {
        /// <summary>
        /// The NotificationType value is cast to int for the request, so what is sent is the enum
        /// member's numeric value; pageIndex and pageSize pass through unchecked.
        /// </summary>
        public      static async Task<NotificationListResp>             GetNotificationListAsync(NotificationType type, int pageIndex, int pageSize)
        {
            var req                                                     = new NotificationListReq {
                                                                             SessionKey                         = Properties.Settings.Default.SessionKey,
                                                                             NotificationType                   = (int)type,
                                                                             PageIndex                          = pageIndex,
                                                                             PageSize                           = pageSize,
                                                                          };
            var resp                                                    = await ApiClient
                                                                         .PostAsync<NotificationListResp>("/api/notification/list",req);
            return resp;
        }

        /// <summary>
        /// Marks one notification, selected by its number, as read; the response is typed as object
        /// and is not used.
        /// </summary>
        public      static async Task                                   NotificatonReadAsync(long no)
        {
            var req                                                     = new NotificationReadReq {
                                                                             SessionKey                         = Properties.Settings.Default.SessionKey,
                                                                             NotificationNo                     = no,
                                                                          };
            await ApiClient.PostAsync<object>("/api/notification/read", req);
        }

        /// <summary>
        /// Marks all notifications read with a request holding only the session key, so no type
        /// filter is sent and every type is covered by the one call.
        /// </summary>
        public      static async Task                                   NotificationReadAllAsync()
        {
            var req                                                     = new BaseReq {
                                                                             SessionKey                         = Properties.Settings.Default.SessionKey,
                                                                          };
            await ApiClient.PostAsync<object>("/api/notification/readall", req);
        }
    }
}
