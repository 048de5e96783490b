using telvolia.Constants;
using telvolia.Helper;
using System;
using System.Collections.Generic;

namespace telvolia.Services.Models
{
    public class MemberActionLogResp
    {
        public int Total { get; set; }
        public List<MemberActionLogInfo> Datas { get; set; } = new List<MemberActionLogInfo>();
    }

    public class MemberActionLogInfo
    {
        public long CreateTime { get; set; }            // Unix 毫秒
        public int ActionType { get; set; }             // MemberActionType 整数
        public int Level { get; set; }                  // LogLevel 整数
        public string Content { get; set; } = string.Empty;
        public string Username { get; set; } = string.Empty;

        public DateTime CreateTimeDisplay => DateTimeOffset.FromUnixTimeMilliseconds(CreateTime).DateTime.ToLocalTime();

        // Unknown codes give an empty description.
        public string ActionTypeDesc => Enum.IsDefined(typeof(MemberActionType), ActionType) ? ((MemberActionType)ActionType).GetDescription() : string.Empty;

        public string LevelDesc => Enum.IsDefined(typeof(LogLevel), Level) ? ((LogLevel)Level).GetDescription() : string.Empty;
    }

    public class MemberDepositLogResp
    {
        public int Total { get; set; }
        public List<MemberDepositLogInfo> Datas { get; set; } = new List<MemberDepositLogInfo>();
    }

    public class MemberDepositLogInfo
    {
        public long DepositNo { get; set; }
        public decimal Amount { get; set; }
        public string Address { get; set; } = string.Empty;
        public bool IsPaid { get; set; }
        public long CreateTime { get; set; }            // Unix 毫秒

        public DateTime CreateTimeDisplay => DateTimeOffset.FromUnixTimeMilliseconds(CreateTime).DateTime.ToLocalTime();
    }

    public class MemberConsumeLogResp
    {
        public int Total { get; set; }
        public List<MemberConsumeLogInfo> Datas { get; set; } = new List<MemberConsumeLogInfo>();
    }

    public class MemberConsumeLogInfo
    {
        public int TradeType { get; set; }              // TradeType 整数
        public decimal Amount { get; set; }
        public string Remark { get; set; } = string.Empty;
        public long CreateTime { get; set; }            // Unix 毫秒

        public DateTime CreateTimeDisplay => DateTimeOffset.FromUnixTimeMilliseconds(CreateTime).DateTime.ToLocalTime();

        /// <summary>
        /// Unknown codes give an empty description rather than the "all" filter text.
        /// </summary>
        public string TradeTypeDesc => Enum.IsDefined(typeof(Constants.TradeType), TradeType) && TradeType != (int)Constants.TradeType.All
            ? ((Constants.TradeType)TradeType).GetDescription()
            : string.Empty;
    }
}
