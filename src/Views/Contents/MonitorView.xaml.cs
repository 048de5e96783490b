/*
 * Monitors targets through groups and tasks: the view lists both, and its tabs show the selected
 * task's paged log, its response times over the last 24 hours, its stats and its connections.
 * Groups and tasks are added or edited in overlays whose mode is chosen by whether _editGroup or
 * _editTask is null. The group overlay offers only the proxies the chosen node can use, filtering
 * the cached _proxies through _nodeProxies on each node change. After changes to tasks or logs the
 * code calls LoadTasksAsync, which reselects the same task by TaskNo so TaskList_SelectionChanged
 * reloads its tabs from page 1. Tab loads remember the task they started for and drop answers that
 * arrive after the selection has moved on.
 */
using telvolia.Helper;
using telvolia.Properties;
using telvolia.Services;
using telvolia.Services.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace telvolia.Views.Contents
{
    /// <summary>
    /// 监控：分组、任务，以及所选任务的日志、响应时间、统计和连接
    /// </summary>
    public partial class MonitorView : UserControl
    {
        /// <summary>
        /// Log rows per page, sent with each log request and used to compute the page count.
        /// </summary>
        private const int PageSize = 10;

        /// <summary>
        /// 1-based page of the selected task's log; reset to 1 on every task selection.
        /// </summary>
        private int _pageIndex = 1;

        /// <summary>
        /// Log page count from the last log answer, never below 1.
        /// </summary>
        private int _totalPages = 1;

        /// <summary>
        /// The task whose log, response times, stats and connections the tabs show; null when none
        /// is selected.
        /// </summary>
        private MonitorTaskInfo _task;

        /// <summary>
        /// The group or task the open overlay edits; null while it adds one.
        /// </summary>
        private MonitorGroupInfo _editGroup;

        private MonitorTaskInfo _editTask;

        /// <summary>
        /// Cached on each group load; feeds the group list, the task overlay's group box and the
        /// check that a group exists before adding a task.
        /// </summary>
        private List<MonitorGroupInfo> _groups = new List<MonitorGroupInfo>();

        /// <summary>
        /// Every proxy, refreshed each time the group overlay opens; CmbGroupNode_SelectionChanged
        /// filters it per node.
        /// </summary>
        private List<MonitorProxyInfo> _proxies = new List<MonitorProxyInfo>();

        /// <summary>
        /// For each node, the proxy numbers it may use; read on every node selection.
        /// </summary>
        private List<MonitorNodeProxyInfo> _nodeProxies = new List<MonitorNodeProxyInfo>();

        public MonitorView()
        {
            InitializeComponent();
            this.Loaded += MonitorView_Loaded;
        }

        private async void MonitorView_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree; unsubscribing
            // keeps the first load from repeating.
            this.Loaded -= MonitorView_Loaded;
            // Groups load first because adding a task depends on _groups.
            await LoadGroupsAsync();
            await LoadTasksAsync();
        }

        private async Task LoadGroupsAsync()
        {
            try
            {
                var resp = await MonitorSrv.MonitorGroupListAsync();
                // A null response becomes an empty list, so later checks on _groups never see
                // null.
                _groups = resp?.Datas ?? new List<MonitorGroupInfo>();
                GroupList.ItemsSource = _groups;
            }
            catch (ApiException ex)
            {
                DialogHelper.Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch
            {
                DialogHelper.Error("系统异常");
            }
        }

        private async Task LoadTasksAsync()
        {
            try
            {
                var resp = await MonitorSrv.MonitorTaskListAsync();
                var list = resp?.Datas ?? new List<MonitorTaskInfo>();
                // Taken before the list is replaced so the selection can be restored; with no task
                // selected it is null and nothing gets selected.
                var taskNo = _task?.TaskNo;
                TaskList.ItemsSource = list;
                // Selecting the same task again reloads its tabs through TaskList_SelectionChanged.
                TaskList.SelectedItem = list.FirstOrDefault(t => t.TaskNo == taskNo);
            }
            catch (ApiException ex)
            {
                DialogHelper.Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch
            {
                DialogHelper.Error("系统异常");
            }
        }

        #region 分组

        private async void BtnOpenGroupAdd_Click(object sender, RoutedEventArgs e)
        {
            // Null marks add mode for BtnSaveGroup_Click.
            _editGroup = null;
            TextGroupOverlayTitle.Text = "新增分组";
            // The charge note is shown only when adding.
            TextGroupCharge.Visibility = Visibility.Visible;
            TxtGroupName.Text = "";
            // With no node or proxy given, the first node and "不使用代理" end up selected.
            await OpenGroupOverlayAsync(null, null);
        }

        private async void BtnOpenGroupEdit_Click(object sender, RoutedEventArgs e)
        {
            var group = (sender as FrameworkElement)?.DataContext as MonitorGroupInfo;
            if (group == null)
            {
                return;
            }

            _editGroup = group;
            TextGroupOverlayTitle.Text = "编辑分组";
            TextGroupCharge.Visibility = Visibility.Collapsed;
            TxtGroupName.Text = group.Name;
            // Passes the group's current node and proxy so the overlay opens on them.
            await OpenGroupOverlayAsync(group.NodeId, group.ProxyNo);
        }

        /// <summary>
        /// Loads the nodes, the proxies and which proxies each node can use, then selects the given
        /// node (the first when none) and proxy.
        /// </summary>
        private async Task OpenGroupOverlayAsync(string nodeId, long? proxyNo)
        {
            try
            {
                // Three requests in sequence; any failure skips the rest and leaves the overlay
                // hidden.
                var nodes = await MonitorSrv.MonitorNodeMenuAsync();
                var proxies = await MonitorSrv.MonitorProxyListAsync();
                var nodeProxies = await MonitorSrv.MonitorNodeProxyMenuAsync();
                // Stored before CmbGroupNode gets its items, because setting its source and
                // selection raises CmbGroupNode_SelectionChanged, which reads these two lists.
                _proxies = proxies?.Datas ?? new List<MonitorProxyInfo>();
                _nodeProxies = nodeProxies?.Datas ?? new List<MonitorNodeProxyInfo>();

                // Each node selection refills the proxy list through CmbGroupNode_SelectionChanged.
                CmbGroupNode.ItemsSource = nodes?.Datas;
                CmbGroupNode.SelectedValue = nodeId;
                // No node matches when adding (nodeId is null) or when the group's node is not in
                // the menu; the first node is taken instead.
                if (CmbGroupNode.SelectedIndex < 0)
                {
                    CmbGroupNode.SelectedIndex = 0;
                }
                // Set after the node, since choosing the node refills this box and resets it to
                // index 0; 0L is boxed as a long so it can match the ProxyNo of the "不使用代理" entry.
                CmbGroupProxy.SelectedValue = proxyNo ?? 0L;

                GroupOverlay.Visibility = Visibility.Visible;
            }
            catch (ApiException ex)
            {
                DialogHelper.Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch
            {
                DialogHelper.Error("系统异常");
            }
        }

        /// <summary>
        /// Offers "不使用代理" (ProxyNo 0) and the proxies the selected node can use.
        /// </summary>
        private void CmbGroupNode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Null when no node is selected, which finds no usable proxies.
            var nodeId = CmbGroupNode.SelectedValue as string;
            // A node missing from _nodeProxies offers only "不使用代理".
            var usable = _nodeProxies.FirstOrDefault(n => n.NodeId == nodeId)?.ProxyNos ?? new List<long>();
            // Example: proxies 1, 3 and 5 with usable numbers [3, 5] give entries 0, 3, 5, in the
            // order of _proxies.
            var items = new List<MonitorProxyInfo> { new MonitorProxyInfo { ProxyNo = 0, Name = "不使用代理" } };
            items.AddRange(_proxies.Where(p => usable.Contains(p.ProxyNo)));
            CmbGroupProxy.ItemsSource = items;
            // Each node change resets the proxy, so a proxy picked for another node is not carried
            // over.
            CmbGroupProxy.SelectedIndex = 0;
        }

        private void BtnCloseGroup_Click(object sender, RoutedEventArgs e)
        {
            GroupOverlay.Visibility = Visibility.Collapsed;
        }

        private async void BtnSaveGroup_Click(object sender, RoutedEventArgs e)
        {
            var name = (TxtGroupName.Text ?? "").Trim();
            var nodeId = CmbGroupNode.SelectedValue as string;
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(nodeId))
            {
                DialogHelper.Warning("请填写名称并选择节点");
                return;
            }

            // The "不使用代理" entry (0) or no selection at all is sent as a null proxy.
            long? proxyNo = CmbGroupProxy.SelectedValue is long no && no > 0 ? no : (long?)null;

            try
            {
                if (_editGroup == null)
                {
                    // The service refreshes the balance after adding, because the group is paid from it.
                    await MonitorSrv.MonitorGroupAddAsync(name, nodeId, proxyNo);
                    // Read after the await so the message shows the balance as the service left
                    // it.
                    DialogHelper.Success($"分组已新增，当前余额：{Settings.Default.Balance:0.00}");
                }
                else
                {
                    // Editing sends every field, changed or not.
                    await MonitorSrv.MonitorGroupUpdateAsync(new MonitorGroupUpdateReq { GroupNo = _editGroup.GroupNo, Name = name, NodeId = nodeId, ProxyNo = proxyNo });
                }

                GroupOverlay.Visibility = Visibility.Collapsed;
                await LoadGroupsAsync();
                // The task rows show their group's name.
                await LoadTasksAsync();
            }
            catch (ApiException ex)
            {
                DialogHelper.Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch
            {
                DialogHelper.Error("系统异常");
            }
        }

        private void BtnDeleteGroup_Click(object sender, RoutedEventArgs e)
        {
            var group = (sender as FrameworkElement)?.DataContext as MonitorGroupInfo;
            if (group == null)
            {
                return;
            }

            // The callback runs only after the user answers; group was captured beforehand, so the
            // group named in the question is the one deleted.
            DialogHelper.Confirm($"确定要删除分组「{group.Name}」吗？", async (ok) =>
            {
                if (!ok)
                {
                    return;
                }

                try
                {
                    await MonitorSrv.MonitorGroupDeleteAsync(new MonitorGroupDeleteReq { GroupNo = group.GroupNo });
                    // Only the group list is reloaded after a deletion.
                    await LoadGroupsAsync();
                }
                catch (ApiException ex)
                {
                    DialogHelper.Warning(ErrorHandling.ApiMessage(ex.StatusCode));
                }
                catch
                {
                    DialogHelper.Error("系统异常");
                }
            });
        }

        #endregion

        #region 任务

        private void BtnOpenTaskAdd_Click(object sender, RoutedEventArgs e)
        {
            // _groups is from the last group load; with no group there is nothing to put a task
            // in.
            if (_groups.Count == 0)
            {
                DialogHelper.Warning("请先新增分组");
                return;
            }

            _editTask = null;
            TextTaskOverlayTitle.Text = "新增任务";
            CmbTaskGroup.ItemsSource = _groups;
            // Add mode starts on the first group, the first monitor type and an interval of 60.
            CmbTaskGroup.SelectedIndex = 0;
            TxtTaskName.Text = "";
            TxtTaskTarget.Text = "";
            CmbTaskType.SelectedIndex = 0;
            TxtTaskInterval.Text = "60";
            TaskOverlay.Visibility = Visibility.Visible;
        }

        private void BtnOpenTaskEdit_Click(object sender, RoutedEventArgs e)
        {
            var task = (sender as FrameworkElement)?.DataContext as MonitorTaskInfo;
            if (task == null)
            {
                return;
            }

            _editTask = task;
            TextTaskOverlayTitle.Text = "编辑任务";
            CmbTaskGroup.ItemsSource = _groups;
            // Matched by group number; if the group is not in _groups nothing is selected and
            // saving asks for a group.
            CmbTaskGroup.SelectedValue = task.GroupNo;
            TxtTaskName.Text = task.Name;
            TxtTaskTarget.Text = task.Target;
            // Matched against the Int32 Tag values 1 to 3.
            CmbTaskType.SelectedValue = task.MonitorType;
            TxtTaskInterval.Text = task.IntervalSeconds.ToString();
            TaskOverlay.Visibility = Visibility.Visible;
        }

        private void BtnCloseTask_Click(object sender, RoutedEventArgs e)
        {
            TaskOverlay.Visibility = Visibility.Collapsed;
        }

        private async void BtnSaveTask_Click(object sender, RoutedEventArgs e)
        {
            // Rejects a missing group (SelectedValue null), a blank name or target, and an
            // interval that is empty or beyond Int32, for example 3000000000; an interval of 0
            // passes.
            if (!(CmbTaskGroup.SelectedValue is long groupNo) || string.IsNullOrWhiteSpace(TxtTaskName.Text)
                || string.IsNullOrWhiteSpace(TxtTaskTarget.Text) || !int.TryParse(TxtTaskInterval.Text, out var interval))
            {
                DialogHelper.Warning("请填写分组、名称、目标和检测间隔");
                return;
            }

            var name = TxtTaskName.Text.Trim();
            var target = TxtTaskTarget.Text.Trim();
            // A direct unbox, which only works when the selected value is a boxed Int32.
            var monitorType = (int)CmbTaskType.SelectedValue;

            try
            {
                if (_editTask == null)
                {
                    await MonitorSrv.MonitorTaskAddAsync(new MonitorTaskAddReq { GroupNo = groupNo, Name = name, Target = target, MonitorType = monitorType, IntervalSeconds = interval });
                }
                else
                {
                    // Keeps the TaskNo of the task the overlay was opened for.
                    await MonitorSrv.MonitorTaskUpdateAsync(new MonitorTaskUpdateReq { TaskNo = _editTask.TaskNo, GroupNo = groupNo, Name = name, Target = target, MonitorType = monitorType, IntervalSeconds = interval });
                }

                TaskOverlay.Visibility = Visibility.Collapsed;
                // The reload reselects the current task, refreshing its tabs.
                await LoadTasksAsync();
            }
            catch (ApiException ex)
            {
                DialogHelper.Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch
            {
                DialogHelper.Error("系统异常");
            }
        }

        private async void BtnTaskDetail_Click(object sender, RoutedEventArgs e)
        {
            var task = (sender as FrameworkElement)?.DataContext as MonitorTaskInfo;
            if (task == null)
            {
                return;
            }

            try
            {
                // The overlay binds to the detail answer and is shown only when the request
                // succeeds.
                TaskDetailOverlay.DataContext = await MonitorSrv.MonitorTaskDetailAsync(task.TaskNo);
                TaskDetailOverlay.Visibility = Visibility.Visible;
            }
            catch (ApiException ex)
            {
                DialogHelper.Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch
            {
                DialogHelper.Error("系统异常");
            }
        }

        private void BtnCloseTaskDetail_Click(object sender, RoutedEventArgs e)
        {
            TaskDetailOverlay.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Pauses a task that is monitoring (Status 1) and resumes a paused one (Status 0).
        /// </summary>
        private async void BtnToggleTaskStatus_Click(object sender, RoutedEventArgs e)
        {
            var task = (sender as FrameworkElement)?.DataContext as MonitorTaskInfo;
            if (task == null)
            {
                return;
            }

            try
            {
                // The new status is derived from the row as last loaded; any value other than 1
                // sends 1.
                await MonitorSrv.MonitorTaskStatusUpdateAsync(new MonitorTaskStatusUpdateReq { TaskNo = task.TaskNo, Status = task.Status == 1 ? 0 : 1 });
                await LoadTasksAsync();
            }
            catch (ApiException ex)
            {
                DialogHelper.Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch
            {
                DialogHelper.Error("系统异常");
            }
        }

        private async void BtnRunCheck_Click(object sender, RoutedEventArgs e)
        {
            var task = (sender as FrameworkElement)?.DataContext as MonitorTaskInfo;
            if (task == null)
            {
                return;
            }

            try
            {
                var reply = await MonitorSrv.MonitorAgentTestAsync(new MonitorAgentTestReq { TaskNo = task.TaskNo });
                // A failed check comes back in the reply with a message rather than as an
                // exception.
                if (reply.IsSuccess)
                {
                    DialogHelper.Success($"检测正常，响应时间 {reply.ResponseMs} ms");
                }
                else
                {
                    DialogHelper.Warning($"检测失败：{reply.Message}");
                }

                // The check wrote a log entry: the last check time and the selected task's tabs change.
                await LoadTasksAsync();
            }
            catch (ApiException ex)
            {
                DialogHelper.Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch
            {
                DialogHelper.Error("系统异常");
            }
        }

        private void BtnDeleteTask_Click(object sender, RoutedEventArgs e)
        {
            var task = (sender as FrameworkElement)?.DataContext as MonitorTaskInfo;
            if (task == null)
            {
                return;
            }

            // task was captured before the dialog, so the confirmed deletion removes the task
            // named in the question.
            DialogHelper.Confirm($"确定要删除任务「{task.Name}」及其日志吗？", async (ok) =>
            {
                if (!ok)
                {
                    return;
                }

                try
                {
                    await MonitorSrv.MonitorTaskDeleteAsync(task.TaskNo);
                    await LoadTasksAsync();
                }
                catch (ApiException ex)
                {
                    DialogHelper.Warning(ErrorHandling.ApiMessage(ex.StatusCode));
                }
                catch
                {
                    DialogHelper.Error("系统异常");
                }
            });
        }

        #endregion

        #region 所选任务

        private async void TaskList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _task = TaskList.SelectedItem as MonitorTaskInfo;
            // The tabs are disabled while no task is selected.
            TaskTabs.IsEnabled = _task != null;
            // Every selection, including a reselection after a reload, starts the log at page 1.
            _pageIndex = 1;

            if (_task == null)
            {
                // Clears every tab so data of the previous task does not stay on screen.
                TextLogCount.Text = "";
                LogList.ItemsSource = null;
                ResponseTimeList.ItemsSource = null;
                StatsPanel.DataContext = null;
                ConnectionList.ItemsSource = null;
                return;
            }

            // Sequential: the log page first, then the remaining tabs.
            await LoadLogsAsync();
            await LoadTaskDataAsync();
        }

        private async Task LoadLogsAsync()
        {
            // Task and page are captured before the await; the check after it compares this
            // reference with the current _task.
            var task = _task;
            int pageIndex = _pageIndex;
            if (task == null)
            {
                return;
            }

            try
            {
                var resp = await MonitorSrv.MonitorLogAsync(new MonitorLogReq { TaskNo = task.TaskNo, PageIndex = pageIndex, PageSize = PageSize });
                // A later selection wins over an answer that arrives late.
                if (task != _task)
                {
                    return;
                }

                // A null response shows an empty log with a count of 0.
                int total = resp?.Total ?? 0;
                LogList.ItemsSource = resp?.Datas ?? new List<MonitorLogInfo>();
                TextLogCount.Text = $"{total} 条记录";

                // Example: 95 entries give ceil(95 / 10.0) = 10 pages; none gives 1.
                _totalPages = total <= 0 ? 1 : (int)Math.Ceiling(total / (double)PageSize);
                // Clamps the index into 1.._totalPages, so a page beyond the new total is shown as
                // the last one.
                _pageIndex = Math.Min(Math.Max(pageIndex, 1), _totalPages);
                TextLogPageIndex.Text = _pageIndex.ToString();
                TextLogTotalPages.Text = _totalPages.ToString();
                // With a single page both buttons are disabled; the click handlers also check the
                // bounds.
                BtnLogPrev.IsEnabled = _pageIndex > 1;
                BtnLogNext.IsEnabled = _pageIndex < _totalPages;
            }
            catch (ApiException ex)
            {
                DialogHelper.Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch
            {
                DialogHelper.Error("系统异常");
            }
        }

        /// <summary>
        /// The response times of the last 24 hours, the stats and the connections of the selected task.
        /// </summary>
        private async Task LoadTaskDataAsync()
        {
            var task = _task;
            if (task == null)
            {
                return;
            }

            try
            {
                // UTC Unix milliseconds; the window starts 24L * 3600 * 1000 = 86,400,000 ms
                // earlier, computed in long arithmetic.
                long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                var times = await MonitorSrv.MonitorResponseTimeAsync(new MonitorResponseTimeReq { TaskNo = task.TaskNo, StartTime = now - 24L * 3600 * 1000, EndTime = now });
                var stats = await MonitorSrv.MonitorStatsAsync(new MonitorStatsReq { TaskNo = task.TaskNo });
                var connections = await MonitorSrv.MonitorConnectionsAsync(new MonitorConnectionsReq { TaskNo = task.TaskNo });
                // One check after all three answers; if the selection changed during any of them,
                // none of them is shown.
                if (task != _task)
                {
                    return;
                }

                // A null answer sets the source to null, which shows no rows.
                ResponseTimeList.ItemsSource = times?.Datas;
                StatsPanel.DataContext = stats;
                ConnectionList.ItemsSource = connections?.Datas;
            }
            catch (ApiException ex)
            {
                DialogHelper.Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch
            {
                DialogHelper.Error("系统异常");
            }
        }

        private async void BtnLogPrev_Click(object sender, RoutedEventArgs e)
        {
            // Stops at page 1; the button is also disabled there.
            if (_pageIndex <= 1) return;
            _pageIndex--;
            await LoadLogsAsync();
        }

        private async void BtnLogNext_Click(object sender, RoutedEventArgs e)
        {
            // Bounded by the page count of the last log answer.
            if (_pageIndex >= _totalPages) return;
            _pageIndex++;
            await LoadLogsAsync();
        }

        private async void BtnLogDetail_Click(object sender, RoutedEventArgs e)
        {
            var log = (sender as FrameworkElement)?.DataContext as MonitorLogInfo;
            if (log == null)
            {
                return;
            }

            try
            {
                // The detail is fetched by the log's LogSn and bound to the overlay.
                LogDetailOverlay.DataContext = await MonitorSrv.MonitorLogDetailAsync(log.LogSn);
                LogDetailOverlay.Visibility = Visibility.Visible;
            }
            catch (ApiException ex)
            {
                DialogHelper.Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch
            {
                DialogHelper.Error("系统异常");
            }
        }

        private void BtnCloseLogDetail_Click(object sender, RoutedEventArgs e)
        {
            LogDetailOverlay.Visibility = Visibility.Collapsed;
        }

        private void BtnDeleteLogs_Click(object sender, RoutedEventArgs e)
        {
            // Captured before the dialog, so the confirmed deletion targets the task named in the
            // question even if the selection changes meanwhile.
            var task = _task;
            if (task == null)
            {
                return;
            }

            DialogHelper.Confirm($"确定要清空任务「{task.Name}」的全部日志吗？", async (ok) =>
            {
                if (!ok)
                {
                    return;
                }

                try
                {
                    await MonitorSrv.MonitorLogDeleteAsync(task.TaskNo);
                    // Reloads the last check time and, through the reselection, the tabs.
                    await LoadTasksAsync();
                }
                catch (ApiException ex)
                {
                    DialogHelper.Warning(ErrorHandling.ApiMessage(ex.StatusCode));
                }
                catch
                {
                    DialogHelper.Error("系统异常");
                }
            });
        }

        #endregion

        /// <summary>
        /// Setting Handled to true stops the text from reaching the text box; when any character in
        /// e.Text is not a digit, the whole input is rejected.
        /// </summary>
        private void Digits_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // 仅允许数字
            e.Handled = !Regex.IsMatch(e.Text, "^[0-9]+$");
        }
    }
}
