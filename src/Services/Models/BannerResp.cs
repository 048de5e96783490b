using System.Collections.Generic;

namespace telvolia.Services.Models
{
    public class BannerJsonListResp
    {
        public int Total { get; set; }
        public List<BannerJsonInfo> Datas { get; set; } = new List<BannerJsonInfo>();
    }

    public class BannerJsonInfo
    {
        public long BannerJsonNo { get; set; }
        public string Title { get; set; } = string.Empty;
        public string JsonContent { get; set; } = string.Empty;
    }
}
