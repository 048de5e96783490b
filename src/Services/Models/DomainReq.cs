namespace telvolia.Services.Models
{
    public class DomainListReq : BasePageReq
    {
    }

    public class DomainAddReq : BaseReq
    {
        public string DomainName { get; set; } = string.Empty;
        public string Remark { get; set; } = string.Empty;
    }

    public class DomainUpdateReq : BaseReq
    {
        public long DomainNo { get; set; }
        public string DomainName { get; set; } = string.Empty;
        public string Remark { get; set; } = string.Empty;
    }

    public class DomainDeleteReq : BaseReq
    {
        public long DomainNo { get; set; }
    }
}
