using System.ComponentModel;

namespace telvolia.Services.Models
{
    public class NotificationListReq : BasePageReq
    {
        /// <summary>
        /// A NotificationType value; -1 means all types.
        /// </summary>
        [DefaultValue(-1)]
        public int NotificationType { get; set; }
    }

    public class NotificationReadReq : BaseReq
    {
        public long NotificationNo { get; set; }
    }
}
