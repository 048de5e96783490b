namespace telvolia.Services.Models
{
    public class MonitorGroupListReq : BaseReq
    {
    }

    public class MonitorGroupAddReq : BaseReq
    {
        public string Name { get; set; } = string.Empty;
        public string NodeId { get; set; } = string.Empty;
        public long? ProxyNo { get; set; }              // null = 不使用代理
    }

    public class MonitorGroupUpdateReq : BaseReq
    {
        public long GroupNo { get; set; }
        public string Name { get; set; } = string.Empty;
        public string NodeId { get; set; } = string.Empty;
        public long? ProxyNo { get; set; }
    }

    public class MonitorGroupDeleteReq : BaseReq
    {
        public long GroupNo { get; set; }
    }

    public class MonitorTaskAddReq : BaseReq
    {
        public long GroupNo { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Target { get; set; } = string.Empty;             // 监控的网址或主机
        public int MonitorType { get; set; }            // 1 HTTP, 2 Ping, 3 TCP
        public int IntervalSeconds { get; set; }
    }

    public class MonitorTaskUpdateReq : BaseReq
    {
        public long TaskNo { get; set; }
        public long GroupNo { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Target { get; set; } = string.Empty;
        public int MonitorType { get; set; }
        public int IntervalSeconds { get; set; }
    }

    public class MonitorTaskListReq : BaseReq
    {
    }

    public class MonitorTaskDetailReq : BaseReq
    {
        public long TaskNo { get; set; }
    }

    public class MonitorTaskDeleteReq : BaseReq
    {
        public long TaskNo { get; set; }
    }

    public class MonitorTaskStatusUpdateReq : BaseReq
    {
        public long TaskNo { get; set; }
        public int Status { get; set; }                 // 1 监控中, 0 已暂停
    }

    public class MonitorLogReq : BasePageReq
    {
        public long TaskNo { get; set; }
    }

    public class MonitorLogDetailReq : BaseReq
    {
        public long LogSn { get; set; }
    }

    public class MonitorResponseTimeReq : BaseReq
    {
        public long TaskNo { get; set; }
        public long StartTime { get; set; }             // Unix 毫秒
        public long EndTime { get; set; }
    }

    public class MonitorStatsReq : BaseReq
    {
        public long TaskNo { get; set; }
    }

    public class MonitorNodeMenuReq : BaseReq
    {
    }

    public class MonitorProxyListReq : BaseReq
    {
    }

    public class MonitorLogDeleteReq : BaseReq
    {
        public long TaskNo { get; set; }                // 删除该任务的全部日志
    }

    public class MonitorConnectionsReq : BaseReq
    {
        public long TaskNo { get; set; }
    }

    public class MonitorNodeProxyMenuReq : BaseReq
    {
    }

    public class MonitorAgentTestReq : BaseReq
    {
        public long TaskNo { get; set; }                // 由任务所在分组的节点与代理立即检测一次
    }
}
