/*
 * Tests the monitoring service for a paid-up enterprise: groups charged against the balance on a
 * node and optional proxy, and HTTP tasks inside a group. It checks pausing and resuming a task,
 * check runs with their logs, stats, response times and connections, and deleting logs, tasks and
 * groups. NewTaskAsync builds the shared starting point of one group and one task. Refusals are
 * checked by their HTTP status codes, including what another enterprise may read.
 */
using ApiServer;
using System.Linq;
using System.Threading.Tasks;
using telvolia.Constants;
using telvolia.Properties;
using telvolia.Services;
using telvolia.Services.Models;
using Xunit;

namespace telvolia.Tests
{
    public class MonitorTests
    {
        /// <summary>A fresh paid-up enterprise with one group on the first node and one HTTP task in it.</summary>
        private static async Task<MonitorTaskInfo> NewTaskAsync()
        {
            await Stub.NewAccountAsync((int)UserRole.UserRole_Operator);
            // The deposit is needed because adding a group charges the balance.
            await Stub.PayAsync(100);
            var node = (await MonitorSrv.MonitorNodeMenuAsync()).Datas[0];
            await MonitorSrv.MonitorGroupAddAsync("网站", node.NodeId, null);
            var group = (await MonitorSrv.MonitorGroupListAsync()).Datas.Single();
            // MonitorType 1 is the HTTP check, so the target must be an http(s) address.
            await MonitorSrv.MonitorTaskAddAsync(new MonitorTaskAddReq { GroupNo = group.GroupNo, Name = "官网", Target = "https://example.com", MonitorType = 1, IntervalSeconds = 60 });
            return (await MonitorSrv.MonitorTaskListAsync()).Datas.Single();
        }

        private static Task<MonitorLogResp> LogsAsync(long taskNo) =>
            MonitorSrv.MonitorLogAsync(new MonitorLogReq { TaskNo = taskNo, PageIndex = 1, PageSize = 10 });

        [Fact]
        public async Task GroupIsRefusedAtZeroBalanceAndAddedOnceADepositIsPaid()
        {
            await Stub.NewAccountAsync((int)UserRole.UserRole_Operator);
            var node = (await MonitorSrv.MonitorNodeMenuAsync()).Datas[0];
            // At zero balance the group is refused with 402.
            var ex = await Assert.ThrowsAsync<ApiException>(() => MonitorSrv.MonitorGroupAddAsync("网站", node.NodeId, null));
            Assert.Equal(402, ex.StatusCode);

            await Stub.PayAsync(100);
            // A proxy the node cannot use is refused, and nothing is charged for it.
            var usable = (await MonitorSrv.MonitorNodeProxyMenuAsync()).Datas.Single(n => n.NodeId == node.NodeId).ProxyNos;
            // Takes the first proxy that is not in the node's usable list.
            var foreign = (await MonitorSrv.MonitorProxyListAsync()).Datas.First(p => !usable.Contains(p.ProxyNo));
            ex = await Assert.ThrowsAsync<ApiException>(() => MonitorSrv.MonitorGroupAddAsync("网站", node.NodeId, foreign.ProxyNo));
            Assert.Equal(400, ex.StatusCode);

            await MonitorSrv.MonitorGroupAddAsync("网站", node.NodeId, usable[0]);
            // Only one group price is charged, so the refused proxy attempt above cost nothing.
            Assert.Equal(100 - StubState.MonitorGroupPrice, Settings.Default.Balance);
            var group = Assert.Single((await MonitorSrv.MonitorGroupListAsync()).Datas);
            Assert.Equal(usable[0], group.ProxyNo);
        }

        [Fact]
        public async Task TaskPausedAndResumedShowsItsStatusAndKeepsItsGroupUntilDeleted()
        {
            var task = await NewTaskAsync();
            // A newly added task is active, with status 1; setting 0 pauses it and 1 resumes it.
            Assert.Equal(1, task.Status);
            await MonitorSrv.MonitorTaskStatusUpdateAsync(new MonitorTaskStatusUpdateReq { TaskNo = task.TaskNo, Status = 0 });
            Assert.Equal(0, (await MonitorSrv.MonitorTaskDetailAsync(task.TaskNo)).Status);
            await MonitorSrv.MonitorTaskStatusUpdateAsync(new MonitorTaskStatusUpdateReq { TaskNo = task.TaskNo, Status = 1 });
            Assert.Equal(1, (await MonitorSrv.MonitorTaskListAsync()).Datas.Single().Status);

            // An HTTP check needs an http(s) address.
            var edit = new MonitorTaskUpdateReq { TaskNo = task.TaskNo, GroupNo = task.GroupNo, Name = "官网", Target = "example.com", MonitorType = 1, IntervalSeconds = 60 };
            var ex = await Assert.ThrowsAsync<ApiException>(() => MonitorSrv.MonitorTaskUpdateAsync(edit));
            Assert.Equal(400, ex.StatusCode);

            var delete = new MonitorGroupDeleteReq { GroupNo = task.GroupNo };
            // A group that still holds a task cannot be deleted: 409.
            ex = await Assert.ThrowsAsync<ApiException>(() => MonitorSrv.MonitorGroupDeleteAsync(delete));
            Assert.Equal(409, ex.StatusCode);
            await MonitorSrv.MonitorTaskDeleteAsync(task.TaskNo);
            await MonitorSrv.MonitorGroupDeleteAsync(delete);
            Assert.Empty((await MonitorSrv.MonitorGroupListAsync()).Datas);
        }

        [Fact]
        public async Task CheckRunLogsTargetNotReachedAndTheStatsCountIt()
        {
            var task = await NewTaskAsync();
            // The owner's name is kept so the test can sign back in after switching to another
            // enterprise.
            var owner = Settings.Default.Username;
            var reply = await MonitorSrv.MonitorAgentTestAsync(new MonitorAgentTestReq { TaskNo = task.TaskNo });
            // The check run does not reach the target and reports failure.
            Assert.False(reply.IsSuccess);

            var log = Assert.Single((await LogsAsync(task.TaskNo)).Datas);
            Assert.Equal(reply.LogSn, log.LogSn);
            Assert.Equal("https://example.com", (await MonitorSrv.MonitorLogDetailAsync(log.LogSn)).Target);
            var stats = await MonitorSrv.MonitorStatsAsync(new MonitorStatsReq { TaskNo = task.TaskNo });
            // One check that failed gives an uptime of 0 percent.
            Assert.Equal((1, 1, 0d), (stats.CheckCount, stats.FailCount, stats.UptimePercent));
            // Start and end are both the log's time, so the range is inclusive and holds that one
            // check.
            var times = await MonitorSrv.MonitorResponseTimeAsync(new MonitorResponseTimeReq { TaskNo = task.TaskNo, StartTime = log.CreateTime, EndTime = log.CreateTime });
            Assert.False(Assert.Single(times.Datas).IsSuccess);
            var connection = Assert.Single((await MonitorSrv.MonitorConnectionsAsync(new MonitorConnectionsReq { TaskNo = task.TaskNo })).Datas);
            Assert.Equal((1, 0), (connection.CheckCount, connection.SuccessCount));

            // Another enterprise cannot read it.
            await Stub.NewAccountAsync((int)UserRole.UserRole_Operator);
            // Another enterprise gets 404, as if the log did not exist.
            var ex = await Assert.ThrowsAsync<ApiException>(() => MonitorSrv.MonitorLogDetailAsync(log.LogSn));
            Assert.Equal(404, ex.StatusCode);

            // Its owner deletes the task's logs, and the stats and last check go with them.
            await Stub.LoginAsync(owner, "pass123");
            await MonitorSrv.MonitorLogDeleteAsync(task.TaskNo);
            Assert.Equal(0, (await LogsAsync(task.TaskNo)).Total);
            Assert.Equal(0, (await MonitorSrv.MonitorStatsAsync(new MonitorStatsReq { TaskNo = task.TaskNo })).CheckCount);
            // Deleting the logs also clears the task's last check time.
            Assert.Null((await MonitorSrv.MonitorTaskListAsync()).Datas.Single().LastCheckTime);
        }
    }
}
