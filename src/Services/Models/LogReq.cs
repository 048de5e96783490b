using System.ComponentModel;

namespace telvolia.Services.Models
{
    public class MemberActionLogReq : BasePageReq
    {
        [DefaultValue("")]
        public string SearchText { get; set; } = string.Empty;

        /// <summary>
        /// MemberActionType and LogLevel values; -1 means all.
        /// </summary>
        [DefaultValue(-1)]
        public int ActionType { get; set; }

        [DefaultValue(-1)]
        public int Level { get; set; }

        [DefaultValue("")]
        public string Username { get; set; } = string.Empty;
    }

    public class MemberDepositLogReq : BasePageReq
    {
        [DefaultValue("")]
        public string Keyword { get; set; } = string.Empty;
    }

    public class MemberConsumeLogReq : BasePageReq
    {
        [DefaultValue("")]
        public string Keyword { get; set; } = string.Empty;
    }
}
