/*
 * Request bases: every request carries the session key, paged requests add a page index and size,
 * and timed requests add a start and end, both marked Required.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace telvolia.Services.Models
{
    public class BaseReq
    {
        public string SessionKey { get; set; } = string.Empty;
    }

    public class BasePageReq : BaseReq
    {
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }

    public class TimePageReq : BasePageReq
    {
        [Required]
        [DefaultValue(1714000000000)]
        public long StartTime { get; set; }

        [Required]
        [DefaultValue(1770000000000)]
        public long EndTime { get; set; }
    }
}
