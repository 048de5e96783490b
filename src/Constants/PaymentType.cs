/*
 * Payment billing periods numbered 1 to 3, each with a Description unit label.
 */
using System.ComponentModel;

namespace telvolia.Constants
{
    public enum PaymentType
    {
        [Description("月")]
        Month = 1,

        [Description("季")]
        Quarter = 2,

        [Description("年")]
        Year = 3
    }
}
