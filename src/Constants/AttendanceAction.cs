/*
 * Attendance actions, each with a Description action label and, except All, a StatusDescription
 * resulting-state label.
 */
using System.ComponentModel;
using telvolia.Helper;

namespace telvolia.Constants
{
    public enum AttendanceAction
    {
        [Description("全部")]
        All = -1,

        [Description("上班")]
        [StatusDescription("上班中")]
        WorkStart = 1,

        [Description("下班")]
        [StatusDescription("已下班")]
        WorkEnd = 2,

        [Description("休息")]
        [StatusDescription("休息")]
        Break = 3,

        /// <summary>
        /// Has the same StatusDescription as WorkStart, so both show one state.
        /// </summary>
        [Description("回座位")]
        [StatusDescription("上班中")]
        BackToWork = 4,
    }
}
