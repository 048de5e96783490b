using telvolia.Constants;
using telvolia.Helper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace telvolia.Services.Models
{
    public class MachineListResp
    {
        public int Total { get; set; }
        public List<MachineInfo> Datas { get; set; } = new List<MachineInfo>();
    }

    public class MachineInfo
    {
        public string MachineId { get; set; } = string.Empty;
        public string MachineName { get; set; } = string.Empty;
        public string MachineIp { get; set; } = string.Empty;
        public int Status { get; set; }                 // MachineStatus 的整数值, 1 = 运行中
        public bool AutoRenewal { get; set; }
        public long ExpireTime { get; set; }
        public long CreateTime { get; set; }
        public decimal RenewalPrice { get; set; }       // 续约一个付款周期的价格
        public List<TagInfo> Tags { get; set; } = new List<TagInfo>();

        public string StatusText => ((MachineStatus)Status).GetDescription();

        public string ExpireText => DateTimeOffset.FromUnixTimeMilliseconds(ExpireTime).LocalDateTime.ToString("yyyy-MM-dd HH:mm");

        public string TagsText => string.Join(", ", Tags.Select(t => t.TagName));
    }

    public class MachineAccessResp
    {
        public string MachineId { get; set; } = string.Empty;
        public string MachineIp { get; set; } = string.Empty;
        public int MachinePort { get; set; }
        public string MachineUsername { get; set; } = string.Empty;
        public string MachinePassword { get; set; } = string.Empty;     // RSA 加密后 base64, 由 MachineSrv 就地解密
    }

    public class MachineRecentResp
    {
        public List<MachineInfo> Datas { get; set; } = new List<MachineInfo>();
    }

    public class MachineTagsResp
    {
        public List<TagInfo> Datas { get; set; } = new List<TagInfo>();
    }

    public class MachineEmployeeResp
    {
        public List<EmployeeInfo> Datas { get; set; } = new List<EmployeeInfo>();
    }

    public class MachineEmployeeAllocatedResp
    {
        public List<EmployeeInfo> Datas { get; set; } = new List<EmployeeInfo>();
    }

    public class MachineMonitorResp
    {
        public string MachineId { get; set; } = string.Empty;
        public double CpuUsage { get; set; }            // 百分比
        public double MemoryUsage { get; set; }
        public double DiskUsage { get; set; }
        public long UpdateTime { get; set; }
    }

    public class MachineMonitorCollectResp
    {
        public string MachineId { get; set; } = string.Empty;
        public List<MachineMonitorInfo> Datas { get; set; } = new List<MachineMonitorInfo>();
    }

    public class MachineMonitorInfo
    {
        public long CollectTime { get; set; }
        public double CpuUsage { get; set; }
        public double MemoryUsage { get; set; }
        public double DiskUsage { get; set; }

        public string CollectTimeText => DateTimeOffset.FromUnixTimeMilliseconds(CollectTime).LocalDateTime.ToString("HH:mm:ss");
    }

    public class MachineMonitorScreenshotResp
    {
        public string MachineId { get; set; } = string.Empty;
        public string Base64Data { get; set; } = string.Empty;         // 截图图片的 base64
        public long CaptureTime { get; set; }
    }

    public class MachinePveMenuResp
    {
        public List<MachinePveMenuInfo> Datas { get; set; } = new List<MachinePveMenuInfo>();
    }

    public class MachinePveMenuInfo
    {
        public long PveNo { get; set; }
        public string Name { get; set; } = string.Empty;
        public decimal MonthPrice { get; set; }         // 每月价格, 季 = 3 个月, 年 = 12 个月
    }
}
