/*
 * Account tag list: a Total and the tags, each with a number, name and color.
 */
using System.Collections.Generic;

namespace telvolia.Services.Models
{
    public class TagListResp
    {
        public int Total { get; set; }
        public List<TagInfo> Datas { get; set; } = new List<TagInfo>();
    }

    public class TagInfo
    {
        public long TagNo { get; set; }
        public string TagName { get; set; } = string.Empty;
        public string Color { get; set; } = string.Empty;
    }
}
