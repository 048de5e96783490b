using System.Collections.Generic;

namespace telvolia.Services.Models
{
    public class MessagesMarqueeResp
    {
        public int Count => Datas.Count;
        public List<MessagesMarqueeInfo> Datas { get; set; } = new List<MessagesMarqueeInfo>();
    }

    public class MessagesMarqueeInfo
    {
        public long MessageNo { get; set; }
        public string Content { get; set; } = string.Empty;
    }
}
