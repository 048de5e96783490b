/*
 * Dialog severity levels, numbered 1 to 4 from Info to Error.
 */
namespace telvolia.Constants
{
    public enum DialogLevel
    {
        Info = 1,

        Success = 2,

        Warning = 3,

        Error = 4
    }
}
