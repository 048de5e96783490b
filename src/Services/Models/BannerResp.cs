using System.Collections.Generic;

namespace telvolia.Services.Models
{
    public class BannerJsonListResp
    {
        public List<BannerJsonInfo> Datas { get; set; } = new List<BannerJsonInfo>();
    }

    public class BannerJsonInfo
    {
        public long BannerJsonNo { get; set; }
        public string Title { get; set; } = string.Empty;
        /// <summary>
        /// The banner's ads: an AdsListResp serialized with Newtonsoft.
        /// </summary>
        public string JsonContent { get; set; } = string.Empty;
    }
}
