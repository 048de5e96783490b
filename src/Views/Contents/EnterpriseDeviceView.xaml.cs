/*
 * Wraps a hosted device view, Devices, and adds batch actions and employee assignment for its
 * selected machines. Batch reboot, shutdown, restore and terminate all go through RunBatch, which
 * reads the selected machine IDs and hands a confirmation text and the matching MachineSrv call to
 * Devices.RunConfirmed. Employee assignment opens an overlay for one machine or for a batch. The
 * machine IDs and the mode are stored when the overlay opens and are read back by
 * BtnSaveEmployee_Click, so a save must follow a successful open.
 */
using telvolia.Constants;
using telvolia.Helper;
using telvolia.Services;
using telvolia.Services.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace telvolia.Views.Contents
{
    /// <summary>
    /// 企业的设备：BasicDeviceView 的全部功能，加上多选机器的批量操作与员工分配
    /// </summary>
    public partial class EnterpriseDeviceView : UserControl, IMenuChangeSource
    {
        public event Action<MenuType> MenuChanged;

        /// <summary>
        /// The machines the open employee overlay saves to: one machine, or the selected ones
        /// in batch mode.
        /// </summary>
        private List<string> _employeeMachineIds = new List<string>();
        /// <summary>
        /// Chooses the batch or the single assign call on save; it is set together with
        /// _employeeMachineIds only after the overlay's data has loaded.
        /// </summary>
        private bool _employeeBatch;

        public EnterpriseDeviceView()
        {
            InitializeComponent();
            // MainView subscribes to this view, so the hosted view's 连接 is passed on.
            Devices.MenuChanged += menu => MenuChanged?.Invoke(menu);
        }

        /// <summary>
        /// Warns when nothing is selected and still returns the empty list, so callers only need to
        /// check Count.
        /// </summary>
        private List<string> SelectedIdsOrWarn()
        {
            var ids = Devices.SelectedMachines.Select(m => m.MachineId).ToList();
            if (ids.Count == 0)
                DialogHelper.Warning("请先选择机器");
            return ids;
        }

        /// <summary>
        /// The confirmation includes the count, e.g. action 重启 with 3 machines gives 确定要重启选中的 3
        /// 台机器吗？; the IDs captured here are the ones passed to the call after confirming.
        /// </summary>
        private void RunBatch(string action, Func<List<string>, Task> call)
        {
            var ids = SelectedIdsOrWarn();
            if (ids.Count > 0)
                Devices.RunConfirmed($"确定要{action}选中的 {ids.Count} 台机器吗？", () => call(ids));
        }

        private void BtnRebootBatch_Click(object sender, RoutedEventArgs e) => RunBatch("重启", MachineSrv.MachineRebootBatchAsync);

        private void BtnShutdownBatch_Click(object sender, RoutedEventArgs e) => RunBatch("关闭", MachineSrv.MachineShutdownBatchAsync);

        private void BtnRestoreBatch_Click(object sender, RoutedEventArgs e) => RunBatch("还原", MachineSrv.MachineRestoreBatchAsync);

        private void BtnTerminateBatch_Click(object sender, RoutedEventArgs e) => RunBatch("销毁", MachineSrv.MachineTerminateBatchAsync);

        private async void BtnOpenEmployee_Click(object sender, RoutedEventArgs e)
        {
            var ids = SelectedIdsOrWarn();
            if (ids.Count == 0) return;
            // Single mode preselects that machine's current staff, which only fits one machine, so
            // more than one is refused and the batch button is suggested.
            if (ids.Count > 1)
            {
                DialogHelper.Warning("请只选择一台机器，或使用批量分配员工");
                return;
            }
            await OpenEmployeeAsync(ids, false);
        }

        private async void BtnOpenEmployeeBatch_Click(object sender, RoutedEventArgs e)
        {
            var ids = SelectedIdsOrWarn();
            if (ids.Count > 0)
                await OpenEmployeeAsync(ids, true);
        }

        /// <summary>
        /// The choices are the enterprise's staff; for one machine its current staff start
        /// selected, for a batch none do and the saved choice replaces each machine's staff.
        /// </summary>
        private async Task OpenEmployeeAsync(List<string> ids, bool batch)
        {
            try
            {
                // In both modes the choices come from the query for the first selected machine.
                var choices = await MachineSrv.MachineEmployeeAsync(ids[0]);
                LstEmployees.ItemsSource = choices?.Datas ?? new List<EmployeeInfo>();
                // Clears selections left over from an earlier opening before any preselecting.
                LstEmployees.SelectedItems.Clear();
                if (!batch)
                {
                    var allocated = await MachineSrv.MachineEmployeeAllocatedAsync(ids[0]);
                    var nos = (allocated?.Datas ?? new List<EmployeeInfo>()).Select(x => x.MemberNo).ToHashSet();
                    // Matches by MemberNo rather than by object, since the allocated list is a
                    // separate response; allocated staff missing from the choices are not shown.
                    foreach (var employee in LstEmployees.Items.Cast<EmployeeInfo>().Where(x => nos.Contains(x.MemberNo)))
                        LstEmployees.SelectedItems.Add(employee);
                }
                _employeeMachineIds = ids;
                _employeeBatch = batch;
                TextEmployeeTitle.Text = batch ? $"为选中的 {ids.Count} 台机器分配员工（替换原有分配）" : "分配员工";
                EmployeeOverlay.Visibility = Visibility.Visible;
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

        private void BtnCloseEmployee_Click(object sender, RoutedEventArgs e)
        {
            EmployeeOverlay.Visibility = Visibility.Collapsed;
        }

        private async void BtnSaveEmployee_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With nothing selected, an empty list is sent.
                var nos = LstEmployees.SelectedItems.Cast<EmployeeInfo>().Select(x => x.MemberNo).ToList();
                if (_employeeBatch)
                    await MachineSrv.MachineEmployeeAssignToBatchAsync(_employeeMachineIds, nos);
                else
                    await MachineSrv.MachineEmployeeAssignToAsync(_employeeMachineIds[0], nos);
                EmployeeOverlay.Visibility = Visibility.Collapsed;
                DialogHelper.Success("员工分配已保存");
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
    }
}
