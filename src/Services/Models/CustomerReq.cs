using System.ComponentModel;

namespace telvolia.Services.Models
{
    public class CustomerEventListReq : BasePageReq
    {
        [DefaultValue("")]
        public string Name { get; set; } = string.Empty;

        [DefaultValue("")]
        public string Phone { get; set; } = string.Empty;

        [DefaultValue("")]
        public string Title { get; set; } = string.Empty;

        [DefaultValue(-1)]
        public int Status { get; set; } = -1;           // -1 = 全部

        [DefaultValue("")]
        public string CompleteStartDate { get; set; } = string.Empty;     // yyyy-MM-dd, 空字符串 = 不限

        [DefaultValue("")]
        public string CompleteEndDate { get; set; } = string.Empty;
    }

    public class CustomerEventLogReq : BaseReq
    {
        public long EventNo { get; set; }
    }

    public class CustomerOverviewReq : BaseReq
    {
        public string Name { get; set; } = string.Empty;
        public string Phone { get; set; } = string.Empty;
    }

    public class CustomerEventAddReq : BaseReq
    {
        public long CustomerNo { get; set; }
        public string Title { get; set; } = string.Empty;
        public string Remark { get; set; } = string.Empty;
        public int Status { get; set; }
    }

    public class CustomerEventUpdateReq : BaseReq
    {
        public long EventNo { get; set; }
        public string Remark { get; set; } = string.Empty;
        public int Status { get; set; }
    }

    public class CustomerEventExportReq : BaseReq
    {
        [DefaultValue("")]
        public string Name { get; set; } = string.Empty;

        [DefaultValue("")]
        public string Phone { get; set; } = string.Empty;

        [DefaultValue("")]
        public string Title { get; set; } = string.Empty;

        [DefaultValue(-1)]
        public int Status { get; set; } = -1;           // -1 = 全部

        [DefaultValue("")]
        public string CompleteStartDate { get; set; } = string.Empty;     // yyyy-MM-dd, 空字符串 = 不限

        [DefaultValue("")]
        public string CompleteEndDate { get; set; } = string.Empty;
    }

    public class CustomerEventImportReq : BaseReq
    {
        public string EventTitle { get; set; } = string.Empty;
        public string Base64Data { get; set; } = string.Empty;         // 导入文件内容的 base64
    }
}
