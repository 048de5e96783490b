/*
 * Fetches the marquee messages with one POST whose request is null, so, unlike the other service
 * classes, this code attaches no session key.
 */
using telvolia.Services.Models;
using System;
using System.Threading.Tasks;

namespace telvolia.Services
{
    public static class MessagesSrv
    {
        #region Message
        public     static async Task<MessagesMarqueeResp>               GetMessagesMarqueeAsync()
        {
            var resp                                                   = await ApiClient
                                                                        .PostAsync<MessagesMarqueeResp>("/api/messages/marquee", null);

            return resp;
        }        
        #endregion
    }
}
