using System.Collections.Generic;

namespace telvolia.Services.Models
{
    public class MonitorGroupListResp
    {
        public int Total { get; set; }
        public List<MonitorGroupInfo> Datas { get; set; } = new List<MonitorGroupInfo>();
    }

    public class MonitorGroupInfo
    {
        public long GroupNo { get; set; }
        public string Name { get; set; } = string.Empty;
        public string NodeId { get; set; } = string.Empty;
        public long? ProxyNo { get; set; }
        public long CreateTime { get; set; }
    }

    public class MonitorTaskListResp
    {
        public int Total { get; set; }
        public List<MonitorTaskInfo> Datas { get; set; } = new List<MonitorTaskInfo>();
    }

    public class MonitorTaskInfo
    {
        public long TaskNo { get; set; }
        public long GroupNo { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Target { get; set; } = string.Empty;
        public int MonitorType { get; set; }
        public int IntervalSeconds { get; set; }
        public int Status { get; set; }
        public long? LastCheckTime { get; set; }        // null = 尚未检测
        public long? LastResponseMs { get; set; }
        public long CreateTime { get; set; }
    }

    public class MonitorTaskDetailResp : MonitorTaskInfo
    {
    }

    public class MonitorLogResp
    {
        public int Total { get; set; }
        public List<MonitorLogInfo> Datas { get; set; } = new List<MonitorLogInfo>();
    }

    public class MonitorLogInfo
    {
        public long LogSn { get; set; }
        public long TaskNo { get; set; }
        public bool IsSuccess { get; set; }
        public int StatusCode { get; set; }
        public long ResponseMs { get; set; }
        public string Message { get; set; } = string.Empty;
        public long CreateTime { get; set; }
    }

    public class MonitorLogDetailResp : MonitorLogInfo
    {
        public string ResponseBody { get; set; } = string.Empty;
    }

    public class MonitorResponseTimeResp
    {
        public List<MonitorResponseTimeInfo> Datas { get; set; } = new List<MonitorResponseTimeInfo>();
    }

    public class MonitorResponseTimeInfo
    {
        public long CheckTime { get; set; }
        public long ResponseMs { get; set; }
    }

    public class MonitorStatsResp
    {
        public int CheckCount { get; set; }
        public int FailCount { get; set; }
        public double UptimePercent { get; set; }
        public long AvgResponseMs { get; set; }
    }

    public class MonitorNodeMenuResp
    {
        public List<MonitorNodeInfo> Datas { get; set; } = new List<MonitorNodeInfo>();
    }

    public class MonitorNodeInfo
    {
        public string NodeId { get; set; } = string.Empty;
        public string NodeName { get; set; } = string.Empty;
    }

    public class MonitorProxyListResp
    {
        public int Total { get; set; }
        public List<MonitorProxyInfo> Datas { get; set; } = new List<MonitorProxyInfo>();
    }

    public class MonitorProxyInfo
    {
        public long ProxyNo { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Address { get; set; } = string.Empty;
    }

    public class MonitorConnectionsResp
    {
        public List<MonitorConnectionInfo> Datas { get; set; } = new List<MonitorConnectionInfo>();
    }

    public class MonitorConnectionInfo
    {
        public string NodeId { get; set; } = string.Empty;
        public string NodeName { get; set; } = string.Empty;
        public bool IsOnline { get; set; }
        public long LastSeenTime { get; set; }
    }

    public class MonitorNodeProxyMenuResp
    {
        public List<MonitorNodeInfo> Nodes { get; set; } = new List<MonitorNodeInfo>();
        public List<MonitorProxyInfo> Proxies { get; set; } = new List<MonitorProxyInfo>();
    }

    public class MonitorAgentTestReply
    {
        public bool IsSuccess { get; set; }
        public int StatusCode { get; set; }
        public long ResponseMs { get; set; }
        public string Message { get; set; } = string.Empty;
    }
}
