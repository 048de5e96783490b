// Stand-in for the uptime-monitoring service. Its nodes and proxies are seeded data, and a check
// probes nothing on the network (these machines have no monitoring nodes): it logs that the target
// was not reached. Response times, stats and connections are computed from those logs.
using telvolia.Constants;
using telvolia.Services.Models;

namespace ApiServer;

public static partial class StubServer
{
    static partial void MapMonitor(WebApplication app, StubState state)
    {
        app.Post(state, "/api/monitor/v2/group/list", EnterpriseOnly<MonitorGroupListReq>((account, _) =>
        {
            var groups = state.MonitorGroups.Where(g => g.Owner == account.Owner).OrderBy(g => g.CreateTime).ToList();
            return new MonitorGroupListResp { Total = groups.Count, Datas = groups.Select(state.GroupInfo).ToList() };
        }));
        app.Post(state, "/api/monitor/group/add", EnterpriseOnly<MonitorGroupAddReq>((account, req) =>
        {
            var name = state.CheckMonitorGroup(req.Name, req.NodeId, req.ProxyNo);
            state.Charge(account, StubState.MonitorGroupPrice, TradeType.BuyMachine, $"监控分组：{name}");
            state.MonitorGroups.Add(new MonitorGroup { GroupNo = state.NextNo(), Owner = account.Owner, Name = name, NodeId = req.NodeId, ProxyNo = req.ProxyNo, CreateTime = StubState.Now() });
            return null;
        }));
        app.Put(state, "/api/monitor/group/update", EnterpriseOnly<MonitorGroupUpdateReq>((account, req) =>
        {
            var group = state.FindMonitorGroup(account, req.GroupNo);
            group.Name = state.CheckMonitorGroup(req.Name, req.NodeId, req.ProxyNo);
            group.NodeId = req.NodeId;
            group.ProxyNo = req.ProxyNo;
            return null;
        }));
        app.Delete(state, "/api/monitor/v2/group/delete", EnterpriseOnly<MonitorGroupDeleteReq>((account, req) =>
        {
            var group = state.FindMonitorGroup(account, req.GroupNo);
            if (state.MonitorTasks.Any(t => t.Group == group))
                throw new StubError(409, "分组下还有监控任务，请先删除任务");
            state.MonitorGroups.Remove(group);
            return null;
        }));

        app.Post(state, "/api/monitor/v2/task/add", EnterpriseOnly<MonitorTaskAddReq>((account, req) =>
        {
            var task = new MonitorTask { TaskNo = state.NextNo(), Status = 1, CreateTime = StubState.Now() };
            state.FillMonitorTask(account, task, req.GroupNo, req.Name, req.Target, req.MonitorType, req.IntervalSeconds);
            state.MonitorTasks.Add(task);
            return null;
        }));
        app.Put(state, "/api/monitor/v2/task/update", EnterpriseOnly<MonitorTaskUpdateReq>((account, req) =>
        {
            state.FillMonitorTask(account, state.FindMonitorTask(account, req.TaskNo), req.GroupNo, req.Name, req.Target, req.MonitorType, req.IntervalSeconds);
            return null;
        }));
        app.Post(state, "/api/monitor/v2/task/list", EnterpriseOnly<MonitorTaskListReq>((account, _) =>
        {
            var tasks = state.MonitorTasks.Where(t => t.Group.Owner == account.Owner).OrderBy(t => t.CreateTime).ToList();
            return new MonitorTaskListResp { Total = tasks.Count, Datas = tasks.Select(t => state.TaskInfo(t, new MonitorTaskInfo())).ToList() };
        }));
        app.Post(state, "/api/monitor/v2/task/detail", EnterpriseOnly<MonitorTaskDetailReq>((account, req) =>
        {
            var task = state.FindMonitorTask(account, req.TaskNo);
            var detail = state.TaskInfo(task, new MonitorTaskDetailResp());
            detail.NodeName = state.NodeName(task.Group.NodeId);
            detail.ProxyName = state.ProxyName(task.Group.ProxyNo);
            detail.LastMessage = state.LogsOf(task).LastOrDefault()?.Message ?? string.Empty;
            return detail;
        }));
        app.Delete(state, "/api/monitor/v2/task/delete", EnterpriseOnly<MonitorTaskDeleteReq>((account, req) =>
        {
            var task = state.FindMonitorTask(account, req.TaskNo);
            state.MonitorLogs.RemoveAll(l => l.Task == task);
            state.MonitorTasks.Remove(task);
            return null;
        }));
        app.Put(state, "/api/monitor/task/status/update", EnterpriseOnly<MonitorTaskStatusUpdateReq>((account, req) =>
        {
            var task = state.FindMonitorTask(account, req.TaskNo);
            if (req.Status != 0 && req.Status != 1)
                throw new StubError(400, "状态无效");
            task.Status = req.Status;
            return null;
        }));

        app.Post(state, "/api/monitor/v2/agent/run", EnterpriseOnly<MonitorAgentTestReq>((account, req) =>
        {
            var task = state.FindMonitorTask(account, req.TaskNo);
            // Nothing is probed: the stand-in has no node to send the check from.
            var log = new MonitorLogEntry
            {
                LogSn = state.NextNo(), Task = task, NodeId = task.Group.NodeId, ProxyNo = task.Group.ProxyNo, Target = task.Target,
                IsSuccess = false, Message = "目标未到达", CreateTime = StubState.Now()
            };
            state.MonitorLogs.Add(log);
            return new MonitorAgentTestReply { LogSn = log.LogSn, IsSuccess = log.IsSuccess, StatusCode = log.StatusCode, ResponseMs = log.ResponseMs, Message = log.Message };
        }));
        app.Post(state, "/api/monitor/log", EnterpriseOnly<MonitorLogReq>((account, req) =>
        {
            var logs = state.LogsOf(state.FindMonitorTask(account, req.TaskNo)).OrderByDescending(l => l.LogSn).ToList();
            return new MonitorLogResp { Total = logs.Count, Datas = logs.Page(req.PageIndex, req.PageSize).Select(l => LogInfo(l, new MonitorLogInfo())).ToList() };
        }));
        app.Post(state, "/api/monitor/log/detail", EnterpriseOnly<MonitorLogDetailReq>((account, req) =>
        {
            var log = state.MonitorLogs.FirstOrDefault(l => l.LogSn == req.LogSn && l.Task.Group.Owner == account.Owner)
                ?? throw new StubError(404, "日志不存在");
            var detail = LogInfo(log, new MonitorLogDetailResp());
            detail.Target = log.Target;
            detail.NodeName = state.NodeName(log.NodeId);
            detail.ProxyName = state.ProxyName(log.ProxyNo);
            return detail;
        }));
        app.Delete(state, "/api/monitor/log/delete", EnterpriseOnly<MonitorLogDeleteReq>((account, req) =>
        {
            var task = state.FindMonitorTask(account, req.TaskNo);
            state.MonitorLogs.RemoveAll(l => l.Task == task);
            return null;
        }));
        app.Post(state, "/api/monitor/responsetime", EnterpriseOnly<MonitorResponseTimeReq>((account, req) =>
        {
            var task = state.FindMonitorTask(account, req.TaskNo);
            if (req.EndTime < req.StartTime)
                throw new StubError(400, "结束时间早于开始时间");
            return new MonitorResponseTimeResp
            {
                Datas = state.LogsOf(task).Where(l => l.CreateTime >= req.StartTime && l.CreateTime <= req.EndTime)
                    .Select(l => new MonitorResponseTimeInfo { CheckTime = l.CreateTime, ResponseMs = l.ResponseMs, IsSuccess = l.IsSuccess }).ToList()
            };
        }));
        app.Post(state, "/api/monitor/stats", EnterpriseOnly<MonitorStatsReq>((account, req) =>
        {
            var logs = state.LogsOf(state.FindMonitorTask(account, req.TaskNo));
            var reached = logs.Where(l => l.IsSuccess).ToList();
            return new MonitorStatsResp
            {
                CheckCount = logs.Count,
                FailCount = logs.Count - reached.Count,
                UptimePercent = logs.Count == 0 ? 0 : Math.Round(100.0 * reached.Count / logs.Count, 2),
                AvgResponseMs = reached.Count == 0 ? 0 : (long)reached.Average(l => l.ResponseMs),
            };
        }));
        app.Post(state, "/api/monitor/v2/connections", EnterpriseOnly<MonitorConnectionsReq>((account, req) => new MonitorConnectionsResp
        {
            Datas = state.LogsOf(state.FindMonitorTask(account, req.TaskNo)).GroupBy(l => (l.NodeId, l.ProxyNo)).Select(g => new MonitorConnectionInfo
            {
                NodeId = g.Key.NodeId, NodeName = state.NodeName(g.Key.NodeId), ProxyNo = g.Key.ProxyNo, ProxyName = state.ProxyName(g.Key.ProxyNo),
                CheckCount = g.Count(), SuccessCount = g.Count(l => l.IsSuccess), LastCheckTime = g.Max(l => l.CreateTime),
            }).ToList()
        }));

        app.Post(state, "/api/monitor/node/menu", EnterpriseOnly<MonitorNodeMenuReq>((_, _) => new MonitorNodeMenuResp { Datas = state.MonitorNodes.ToList() }));
        app.Post(state, "/api/monitor/proxy/list", EnterpriseOnly<MonitorProxyListReq>((_, _) => new MonitorProxyListResp
        {
            Total = state.MonitorProxies.Count,
            Datas = state.MonitorProxies.Select(p => new MonitorProxyInfo { ProxyNo = p.ProxyNo, Name = p.Name, Address = p.Address }).ToList()
        }));
        app.Post(state, "/api/monitor/v2/nodeproxy/menu", EnterpriseOnly<MonitorNodeProxyMenuReq>((_, _) => new MonitorNodeProxyMenuResp
        {
            Datas = state.MonitorNodes.Select(n => new MonitorNodeProxyInfo { NodeId = n.NodeId, ProxyNos = state.MonitorProxies.Where(p => p.NodeIds.Contains(n.NodeId)).Select(p => p.ProxyNo).ToList() }).ToList()
        }));
    }

    /// <summary>The monitor belongs to the enterprise's main account: others are refused with 403.</summary>
    private static Func<Account, TReq, object> EnterpriseOnly<TReq>(Func<Account, TReq, object> handler) => (account, req) =>
    {
        StubState.RequireEnterprise(account);
        return handler(account, req);
    };

    private static T LogInfo<T>(MonitorLogEntry log, T info) where T : MonitorLogInfo
    {
        info.LogSn = log.LogSn;
        info.TaskNo = log.Task.TaskNo;
        info.IsSuccess = log.IsSuccess;
        info.StatusCode = log.StatusCode;
        info.ResponseMs = log.ResponseMs;
        info.Message = log.Message;
        info.CreateTime = log.CreateTime;
        return info;
    }
}

public class MonitorProxy
{
    public long ProxyNo { get; set; }
    public string Name { get; set; }
    public string Address { get; set; }
    /// <summary>The nodes that can send checks through this proxy.</summary>
    public List<string> NodeIds { get; set; } = new();
}

public class MonitorGroup
{
    public long GroupNo { get; set; }
    public Account Owner { get; set; }
    public string Name { get; set; }
    public string NodeId { get; set; }
    public long? ProxyNo { get; set; }
    public long CreateTime { get; set; }
}

public class MonitorTask
{
    public long TaskNo { get; set; }
    public MonitorGroup Group { get; set; }
    public string Name { get; set; }
    public string Target { get; set; }
    public int MonitorType { get; set; }
    public int IntervalSeconds { get; set; }
    /// <summary>1 monitoring, 0 paused.</summary>
    public int Status { get; set; }
    public long CreateTime { get; set; }
}

/// <summary>One check of a task, with the node, proxy and target it was sent with.</summary>
public class MonitorLogEntry
{
    public long LogSn { get; set; }
    public MonitorTask Task { get; set; }
    public string NodeId { get; set; }
    public long? ProxyNo { get; set; }
    public string Target { get; set; }
    public bool IsSuccess { get; set; }
    public int StatusCode { get; set; }
    public long ResponseMs { get; set; }
    public string Message { get; set; }
    public long CreateTime { get; set; }
}

public partial class StubState
{
    /// <summary>The price of one monitor group, taken from the balance when it is added.</summary>
    public const decimal MonitorGroupPrice = 10m;

    public List<MonitorNodeInfo> MonitorNodes { get; } = new();
    public List<MonitorProxy> MonitorProxies { get; } = new();
    public List<MonitorGroup> MonitorGroups { get; } = new();
    public List<MonitorTask> MonitorTasks { get; } = new();
    public List<MonitorLogEntry> MonitorLogs { get; } = new();

    partial void SeedMonitor()
    {
        MonitorNodes.Add(new MonitorNodeInfo { NodeId = "hk", NodeName = "香港节点" });
        MonitorNodes.Add(new MonitorNodeInfo { NodeId = "sg", NodeName = "新加坡节点" });
        MonitorNodes.Add(new MonitorNodeInfo { NodeId = "us-west", NodeName = "美国西部节点" });
        // Documentation addresses (RFC 5737): nothing ever connects to them.
        MonitorProxies.Add(new MonitorProxy { ProxyNo = NextNo(), Name = "香港代理", Address = "192.0.2.11:1080", NodeIds = { "hk" } });
        MonitorProxies.Add(new MonitorProxy { ProxyNo = NextNo(), Name = "新加坡代理", Address = "192.0.2.12:1080", NodeIds = { "sg" } });
        MonitorProxies.Add(new MonitorProxy { ProxyNo = NextNo(), Name = "通用代理", Address = "192.0.2.13:1080", NodeIds = { "hk", "sg", "us-west" } });

        // The demo enterprise has one group and task, as the running client cannot pay for a group.
        var group = new MonitorGroup { GroupNo = NextNo(), Owner = FindAccount("enterprise"), Name = "官网", NodeId = "hk", CreateTime = Now() };
        MonitorGroups.Add(group);
        MonitorTasks.Add(new MonitorTask { TaskNo = NextNo(), Group = group, Name = "官网首页", Target = "https://example.com", MonitorType = 1, IntervalSeconds = 60, Status = 1, CreateTime = Now() });
    }

    public MonitorGroup FindMonitorGroup(Account account, long groupNo) =>
        MonitorGroups.FirstOrDefault(g => g.GroupNo == groupNo && g.Owner == account.Owner) ?? throw new StubError(404, "监控分组不存在");

    public MonitorTask FindMonitorTask(Account account, long taskNo) =>
        MonitorTasks.FirstOrDefault(t => t.TaskNo == taskNo && t.Group.Owner == account.Owner) ?? throw new StubError(404, "监控任务不存在");

    public List<MonitorLogEntry> LogsOf(MonitorTask task) => MonitorLogs.Where(l => l.Task == task).OrderBy(l => l.LogSn).ToList();

    public string NodeName(string nodeId) => MonitorNodes.FirstOrDefault(n => n.NodeId == nodeId)?.NodeName ?? string.Empty;

    public string ProxyName(long? proxyNo) => MonitorProxies.FirstOrDefault(p => p.ProxyNo == proxyNo)?.Name ?? string.Empty;

    /// <summary>Checks a group's name, node and proxy (the proxy, if any, must serve the node); answers the trimmed name.</summary>
    public string CheckMonitorGroup(string name, string nodeId, long? proxyNo)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new StubError(400, "分组名称不能为空");
        if (MonitorNodes.All(n => n.NodeId != nodeId))
            throw new StubError(400, "请选择监控节点");
        if (proxyNo != null && !MonitorProxies.Any(p => p.ProxyNo == proxyNo && p.NodeIds.Contains(nodeId)))
            throw new StubError(400, "该节点不能使用所选代理");
        return name.Trim();
    }

    /// <summary>Checks and writes a task's fields: HTTP needs an http(s) address, TCP a host:port.</summary>
    public void FillMonitorTask(Account account, MonitorTask task, long groupNo, string name, string target, int monitorType, int intervalSeconds)
    {
        var group = FindMonitorGroup(account, groupNo);
        if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(target))
            throw new StubError(400, "任务名称和监控目标不能为空");
        target = target.Trim();
        var valid = monitorType switch
        {
            1 => Uri.TryCreate(target, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps),
            2 => !target.Contains(' '),
            3 => target.LastIndexOf(':') > 0 && int.TryParse(target[(target.LastIndexOf(':') + 1)..], out var port) && port is > 0 and < 65536,
            _ => false,
        };
        if (!valid)
            throw new StubError(400, "检测类型或监控目标无效");
        if (intervalSeconds < 30 || intervalSeconds > 86400)
            throw new StubError(400, "检测间隔须在 30 到 86400 秒之间");
        task.Group = group;
        task.Name = name.Trim();
        task.Target = target;
        task.MonitorType = monitorType;
        task.IntervalSeconds = intervalSeconds;
    }

    public MonitorGroupInfo GroupInfo(MonitorGroup group) => new MonitorGroupInfo
    {
        GroupNo = group.GroupNo, Name = group.Name, NodeId = group.NodeId, NodeName = NodeName(group.NodeId),
        ProxyNo = group.ProxyNo, ProxyName = ProxyName(group.ProxyNo), CreateTime = group.CreateTime,
    };

    public T TaskInfo<T>(MonitorTask task, T info) where T : MonitorTaskInfo
    {
        info.TaskNo = task.TaskNo;
        info.GroupNo = task.Group.GroupNo;
        info.GroupName = task.Group.Name;
        info.Name = task.Name;
        info.Target = task.Target;
        info.MonitorType = task.MonitorType;
        info.IntervalSeconds = task.IntervalSeconds;
        info.Status = task.Status;
        info.LastCheckTime = LogsOf(task).LastOrDefault()?.CreateTime;
        info.CreateTime = task.CreateTime;
        return info;
    }
}
