/*
 * Requests to add, update and delete account tags. Update and delete identify a tag by TagNo, and
 * Color travels as a plain string.
 */
namespace telvolia.Services.Models
{
    public class TagAddReq : BaseReq
    {
        public string TagName { get; set; } = string.Empty;
        public string Color { get; set; } = string.Empty;
    }

    public class TagUpdateReq : BaseReq
    {
        public long TagNo { get; set; }
        public string TagName { get; set; } = string.Empty;
        public string Color { get; set; } = string.Empty;
    }

    public class TagDeleteReq : BaseReq
    {
        public long TagNo { get; set; }
    }
}
