/*
 * Notification categories numbered 1 to 3, with All at -1.
 */
namespace telvolia.Constants
{
    public enum NotificationType
    {
        All = -1,

        System = 1,

        Order = 2,

        Telegram = 3
    }
}
