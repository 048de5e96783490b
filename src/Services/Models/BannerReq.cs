namespace telvolia.Services.Models
{
    public class BannerJsonListReq : BaseReq
    {
    }

    public class BannerJsonAddReq : BaseReq
    {
        public string Title { get; set; } = string.Empty;
        public string JsonContent { get; set; } = string.Empty;
    }

    public class BannerJsonUpdateReq : BaseReq
    {
        public long BannerJsonNo { get; set; }
        public string Title { get; set; } = string.Empty;
        public string JsonContent { get; set; } = string.Empty;
    }

    public class BannerJsonDeleteReq : BaseReq
    {
        public long BannerJsonNo { get; set; }
    }
}
