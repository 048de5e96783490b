/*
 * Member action categories numbered 1 to 8, each with a Chinese Description label for display; All
 * is -1, outside that range, as in LogLevel and TradeType.
 */
using System.ComponentModel;

namespace telvolia.Constants
{
    public enum MemberActionType
    {
        [Description("")]
        All = -1,

        [Description("会员登入")]
        MemberLogin = 1,

        [Description("建立机器")]
        MachineSetup = 2,

        [Description("远程连接")]
        RemoteConnection = 3,

        [Description("帐户升级")]
        AccountUpgrade = 4,

        [Description("标签管理")]
        TagManagement = 5,

        [Description("员工管理")]
        EmployeeManagement = 6,

        [Description("机器管理")]
        MachineManagement = 7,

        [Description("安全管理")]
        SecuritySetting = 8,
    }
}
