/*
 * Machine lifecycle states numbered 0 to 7, each with a Chinese Description label for display.
 */
using telvolia.Helper;
using System.ComponentModel;

namespace telvolia.Constants
{
    public enum MachineStatus
    {
        /// <summary>
        /// Closed is 0, so a default-initialized value reads as Closed.
        /// </summary>
        [Description("已关机")]
        Closed = 0,

        [Description("运行中")]
        Running = 1,

        [Description("配置中")]
        Configuring = 2,

        [Description("重启中")]
        Rebooting = 3,

        [Description("等待中")]
        Restoring = 4,

        [Description("已销毁")]
        Terminated = 5,

        [Description("已锁定")]
        Locked = 6,

        [Description("已过期")]
        Expired = 7
    }
}
