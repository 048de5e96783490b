/*
 * Ad list reply holding entries, each with a number, title, image link and target link.
 */
using System.Collections.Generic;
using telvolia.Constants;
using telvolia.Helper;

namespace telvolia.Services.Models
{
    public class AdsListResp
    {
        /// <summary>
        /// Read from Datas, so it always matches the list length and cannot be set.
        /// </summary>
        public int Count => Datas.Count;
        public List<AdsInfo> Datas { get; set; } = new List<AdsInfo>();
    }

    public class AdsInfo
    {
        public long AdsNo { get; set; }
        public string Title { get; set; } = string.Empty;
        public string ImageUrl { get; set; } = string.Empty;
        public string LinkUrl { get; set; } = string.Empty;
    }
}
