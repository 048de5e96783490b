/*
 * Log severity levels with lowercase Description keys; 1 to 4 match DialogLevel's numbering, and
 * All is -1.
 */
using System.ComponentModel;

namespace telvolia.Constants
{
    public enum LogLevel
    {
        [Description("")]
        All = -1,

        [Description("info")]
        Info = 1,

        [Description("success")]
        Success = 2,

        [Description("warning")]
        Warning = 3,

        [Description("error")]
        Error = 4
    }
}
