/*
 * Trade kinds numbered 1 to 5, each with a Chinese Description label; All is -1, outside that
 * range.
 */
using System.ComponentModel;

namespace telvolia.Constants
{
    public enum TradeType
    {
        [Description("全部")]
        All = -1,

        [Description("充值")]
        Deposit = 1,

        [Description("升级企业版")]
        UpgradeEnterprise = 2,

        [Description("升级旗舰版")]
        UpgradeFlagship = 3,

        [Description("购买机器")]
        BuyMachine = 4,

        [Description("续约")]
        RenewalMachine = 5
    }
}
