using System.Collections.Generic;

namespace telvolia.Services.Models
{
    public class DomainListResp
    {
        public int Total { get; set; }
        public List<DomainInfo> Datas { get; set; } = new List<DomainInfo>();
    }

    public class DomainInfo
    {
        public long DomainNo { get; set; }
        public string DomainName { get; set; } = string.Empty;
        public string Remark { get; set; } = string.Empty;
    }
}
