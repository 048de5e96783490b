/*
 * Data shapes for the monitoring screens: groups, tasks, check logs, response-time points, stats,
 * node and proxy menus, route summaries and the reply from a one-off agent test. Paged lists pair
 * a Total with a Datas list. Every list starts empty, so a new instance never holds a null list.
 * Times are Unix milliseconds, and the computed properties turn them into local time and turn
 * status codes into Chinese display text. The detail classes extend the list row classes, so a
 * detail view gets the row's fields and display properties plus its own extra fields.
 */
using System;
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
        public string NodeName { get; set; } = string.Empty;
        /// <summary>
        /// Nullable, so a group can carry no proxy number at all.
        /// </summary>
        public long? ProxyNo { get; set; }
        public string ProxyName { get; set; } = string.Empty;  // 不使用代理时为空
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
        public string GroupName { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Target { get; set; } = string.Empty;
        public int MonitorType { get; set; }            // 1 HTTP, 2 Ping, 3 TCP
        public int IntervalSeconds { get; set; }
        public int Status { get; set; }                 // 1 监控中, 0 已暂停
        public long? LastCheckTime { get; set; }        // null = 尚未检测
        public long CreateTime { get; set; }

        /// <summary>
        /// Maps the type code to a label, e.g. 2 gives "Ping"; any code other than 1, 2 or 3 gives
        /// an empty string.
        /// </summary>
        public string MonitorTypeDesc => MonitorType == 1 ? "HTTP" : MonitorType == 2 ? "Ping" : MonitorType == 3 ? "TCP" : string.Empty;

        /// <summary>
        /// Only 1 reads as monitoring; 0 and every other value show the paused label.
        /// </summary>
        public string StatusDesc => Status == 1 ? "监控中" : "已暂停";

        /// <summary>
        /// Formats the millisecond timestamp in local time on a 24-hour clock, e.g. 0 becomes
        /// 1970-01-01 00:00:00 UTC shifted to the local offset; null shows the not-yet-checked text
        /// instead.
        /// </summary>
        public string LastCheckTimeText => LastCheckTime.HasValue ? DateTimeOffset.FromUnixTimeMilliseconds(LastCheckTime.Value).LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss") : "尚未检测";
    }

    /// <summary>
    /// Adds node, proxy and last message to the task row's fields and inherits the row's display
    /// properties.
    /// </summary>
    public class MonitorTaskDetailResp : MonitorTaskInfo
    {
        public string NodeName { get; set; } = string.Empty;
        public string ProxyName { get; set; } = string.Empty;
        public string LastMessage { get; set; } = string.Empty;  // 最近一次检测的结果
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

        public string ResultDesc => IsSuccess ? "正常" : "失败";

        /// <summary>
        /// FromUnixTimeMilliseconds yields a zero offset; .DateTime drops it as an Unspecified
        /// DateTime, which ToLocalTime treats as UTC, so the result is local time.
        /// </summary>
        public DateTime CreateTimeDisplay => DateTimeOffset.FromUnixTimeMilliseconds(CreateTime).DateTime.ToLocalTime();
    }

    /// <summary>
    /// Inherits the log row's fields and display properties.
    /// </summary>
    public class MonitorLogDetailResp : MonitorLogInfo
    {
        public string Target { get; set; } = string.Empty;     // 检测时的目标
        public string NodeName { get; set; } = string.Empty;
        public string ProxyName { get; set; } = string.Empty;
    }

    public class MonitorResponseTimeResp
    {
        public List<MonitorResponseTimeInfo> Datas { get; set; } = new List<MonitorResponseTimeInfo>();
    }

    public class MonitorResponseTimeInfo
    {
        public long CheckTime { get; set; }
        public long ResponseMs { get; set; }
        public bool IsSuccess { get; set; }

        public string ResultDesc => IsSuccess ? "正常" : "失败";

        /// <summary>
        /// Same conversion as MonitorLogInfo.CreateTimeDisplay.
        /// </summary>
        public DateTime CheckTimeDisplay => DateTimeOffset.FromUnixTimeMilliseconds(CheckTime).DateTime.ToLocalTime();
    }

    public class MonitorStatsResp
    {
        public int CheckCount { get; set; }
        public int FailCount { get; set; }
        public double UptimePercent { get; set; }
        public long AvgResponseMs { get; set; }         // 成功检测的平均响应时间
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

    /// <summary>
    /// 该任务的检测走过的线路（节点与代理），由检测日志统计
    /// </summary>
    public class MonitorConnectionsResp
    {
        public List<MonitorConnectionInfo> Datas { get; set; } = new List<MonitorConnectionInfo>();
    }

    public class MonitorConnectionInfo
    {
        public string NodeId { get; set; } = string.Empty;
        public string NodeName { get; set; } = string.Empty;
        public long? ProxyNo { get; set; }
        public string ProxyName { get; set; } = string.Empty;
        public int CheckCount { get; set; }
        public int SuccessCount { get; set; }
        public long LastCheckTime { get; set; }

        public DateTime LastCheckTimeDisplay => DateTimeOffset.FromUnixTimeMilliseconds(LastCheckTime).DateTime.ToLocalTime();
    }

    /// <summary>
    /// 每个节点可用的代理
    /// </summary>
    public class MonitorNodeProxyMenuResp
    {
        public List<MonitorNodeProxyInfo> Datas { get; set; } = new List<MonitorNodeProxyInfo>();
    }

    public class MonitorNodeProxyInfo
    {
        public string NodeId { get; set; } = string.Empty;
        public List<long> ProxyNos { get; set; } = new List<long>();
    }

    /// <summary>
    /// Carries the same result fields as MonitorLogInfo but none of its display properties.
    /// </summary>
    public class MonitorAgentTestReply
    {
        public long LogSn { get; set; }                 // 本次检测写入的日志
        public bool IsSuccess { get; set; }
        public int StatusCode { get; set; }
        public long ResponseMs { get; set; }
        public string Message { get; set; } = string.Empty;
    }
}
