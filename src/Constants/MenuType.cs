/*
 * Menu sections numbered implicitly from 0 in declared order, so reordering members shifts their
 * values.
 */
namespace telvolia.Constants
{
    public enum MenuType
    {
        MyDevices,
        Wallet,
        Logs,
        Security,
        Settings,
        Notifications,
        RDP,
        Attendance,
        Monitor,
        Business,
        Domain,
        Banner,
    }
}
