using System;
using System.Collections.Generic;

namespace telvolia.Services.Models
{
    public class CustomerListResp
    {
        public int Total { get; set; }
        public List<CustomerInfo> Datas { get; set; } = new List<CustomerInfo>();
    }

    public class CustomerInfo
    {
        public long CustomerNo { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Phone { get; set; } = string.Empty;
        public long CreateTime { get; set; }
    }

    public class CustomerEventListResp
    {
        public int Total { get; set; }
        public List<CustomerEventInfo> Datas { get; set; } = new List<CustomerEventInfo>();
    }

    public class CustomerEventInfo
    {
        public long EventNo { get; set; }
        public long CustomerNo { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Phone { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public int Status { get; set; }                 // 0 待处理, 1 处理中, 2 已完成, 3 已拒绝
        public string Remark { get; set; } = string.Empty;
        public string Operator { get; set; } = string.Empty;
        public long? CreateTime { get; set; }
        public long? CompleteTime { get; set; }         // null = 未完成
    }

    public class CustomerEventLogResp
    {
        public List<CustomerEventLogInfo> Datas { get; set; } = new List<CustomerEventLogInfo>();
    }

    public class CustomerEventLogInfo
    {
        public long EventNo { get; set; }
        public int Status { get; set; }
        public string Remark { get; set; } = string.Empty;
        public string Operator { get; set; } = string.Empty;
        public long CreateTime { get; set; }
        public DateTime CreateTimeDisplay => DateTimeOffset.FromUnixTimeMilliseconds(CreateTime).DateTime.ToLocalTime();
    }

    public class CustomerOverviewResp
    {
        public long CustomerNo { get; set; }            // 0 = 尚未查到客户
        public string Name { get; set; } = string.Empty;
        public string Phone { get; set; } = string.Empty;
        public List<CustomerEventInfo> Datas { get; set; } = new List<CustomerEventInfo>();
    }
}
