/*
 * Manages an enterprise's employees in a paged, searchable list, with overlays to add, edit, reset
 * passwords, assign machines and set tags, and check boxes that switch per-employee features. Row
 * buttons act on the employee bound to the button's DataContext, and batch buttons act on the
 * list's selected rows. Each overlay-opening handler either sets _employee for one row or clears
 * it and fills _batchNos, and the matching save handler picks the single or batch service call by
 * whether _employee is null. Every save goes through RunAsync, which closes all overlays on
 * success and then reloads the current page whatever the outcome. List loads that overlap a
 * running one are dropped, and each answer clamps the page index to the server's total.
 */
using telvolia.Helper;
using telvolia.Services;
using telvolia.Services.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace telvolia.Views.Contents
{
    /// <summary>
    /// 企业设置：帐户设置页即 SettingView，另加员工管理
    /// </summary>
    public partial class EnterpriseSettingView : UserControl
    {
        /// <summary>
        /// Rows per page, sent with each request and used to turn the server's total into a page
        /// count.
        /// </summary>
        private const int PageSize = 10;
        /// <summary>
        /// 1-based page being shown; handlers change it before calling LoadEmployeesAsync, which
        /// clamps it to 1.._totalPages after each answer.
        /// </summary>
        private int _pageIndex = 1;
        /// <summary>
        /// Never below 1, even for an empty list, because LoadEmployeesAsync maps a total of 0 or
        /// less to one page.
        /// </summary>
        private int _totalPages = 1;
        /// <summary>
        /// True from the start of a list request until its finally block runs, including when the
        /// request fails.
        /// </summary>
        private bool _employeeLoading;

        /// <summary>
        /// The employee a row's overlay works on. Null when the overlay works on the selected
        /// rows, whose numbers are then in _batchNos.
        /// </summary>
        private EmployeeInfo _employee;
        /// <summary>
        /// Keeps the last batch selection after a row action; only _employee decides the mode a
        /// save uses, so an old list here is ignored while _employee is set.
        /// </summary>
        private List<long> _batchNos = new List<long>();

        public EnterpriseSettingView()
        {
            InitializeComponent();
            this.Loaded += EnterpriseSettingView_Loaded;
        }

        private async void EnterpriseSettingView_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again each time the control re-enters the visual tree; unsubscribing
            // here makes the first page load only once.
            this.Loaded -= EnterpriseSettingView_Loaded;
            await LoadEmployeesAsync();
        }

        #region 员工列表
        private async Task LoadEmployeesAsync()
        {
            // A load asked for while one runs is dropped, as in the other list views.
            if (_employeeLoading) return;
            _employeeLoading = true;

            // The page asked for; the total in the answer decides below whether that page still
            // exists.
            int pageIndex = _pageIndex;
            try
            {
                var req = new EmployeeListReq
                {
                    SearchText = (TxtSearchEmployee.Text ?? "").Trim(),
                    PageIndex = pageIndex,
                    PageSize = PageSize
                };
                var resp = await EmployeeSrv.GetEmployeeListAsync(req);
                int total = resp?.Total ?? 0;
                // A null response shows an empty list and a count of 0 instead of failing.
                EmployeeList.ItemsSource = resp?.Datas ?? new List<EmployeeInfo>();
                TextEmployeeCount.Text = $"{total} 名员工";

                // Example: a total of 23 gives ceil(23 / 10.0) = 3 pages, and a total of 0 gives
                // 1; dividing by a double keeps the fraction that integer division would drop.
                _totalPages = total <= 0 ? 1 : (int)Math.Ceiling(total / (double)PageSize);
                // Clamps the index into 1.._totalPages: if page 4 was asked for and the total is
                // now 23, the index shown becomes 3.
                _pageIndex = Math.Min(Math.Max(pageIndex, 1), _totalPages);
                TextEmployeePageIndex.Text = _pageIndex.ToString();
                TextEmployeeTotalPages.Text = _totalPages.ToString();
                // With a single page both buttons are disabled; the click handlers also check the
                // bounds themselves.
                BtnEmployeePrev.IsEnabled = _pageIndex > 1;
                BtnEmployeeNext.IsEnabled = _pageIndex < _totalPages;
            }
            catch (ApiException ex)
            {
                // Server refusals show a warning mapped from the status code; any other exception
                // shows a generic error, and the previous rows stay in place.
                DialogHelper.Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch
            {
                DialogHelper.Error("系统异常");
            }
            finally
            {
                // Cleared in finally so one failed request does not block every later load.
                _employeeLoading = false;
            }
        }

        private async void BtnSearchEmployee_Click(object sender, RoutedEventArgs e)
        {
            // Back to page 1, since the new filter may have fewer pages than the current index.
            _pageIndex = 1;
            await LoadEmployeesAsync();
        }

        private async void TxtSearchEmployee_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter searches; other keys are not handled and reach the text box as usual.
            if (e.Key != Key.Return) return;
            _pageIndex = 1;
            await LoadEmployeesAsync();
        }

        private async void BtnEmployeePrev_Click(object sender, RoutedEventArgs e)
        {
            if (_pageIndex <= 1) return;
            _pageIndex--;
            await LoadEmployeesAsync();
        }

        private async void BtnEmployeeNext_Click(object sender, RoutedEventArgs e)
        {
            // _totalPages comes from the last answer, so Next stops at the last page that answer
            // reported.
            if (_pageIndex >= _totalPages) return;
            _pageIndex++;
            await LoadEmployeesAsync();
        }

        /// <summary>
        /// The row a button belongs to, read from its DataContext; null when the sender is not a
        /// FrameworkElement or its data is not an EmployeeInfo, and callers then do nothing.
        /// </summary>
        private static EmployeeInfo RowOf(object sender) => (sender as FrameworkElement)?.DataContext as EmployeeInfo;

        /// <summary>
        /// The selected rows for a batch action; warns and answers an empty list when none is
        /// selected.
        /// </summary>
        private List<long> SelectedEmployeeNos()
        {
            // ToList copies the numbers, so the caller's list does not follow later selection
            // changes.
            var nos = EmployeeList.SelectedItems.Cast<EmployeeInfo>().Select(x => x.MemberNo).ToList();
            if (nos.Count == 0)
                DialogHelper.Warning("请先选择员工");
            return nos;
        }

        private void BtnCloseOverlay_Click(object sender, RoutedEventArgs e)
        {
            // Collapses every overlay, whichever one is open; RunAsync calls it with null
            // arguments, which it does not use.
            EmployeeAddOverlay.Visibility = Visibility.Collapsed;
            EmployeeEditOverlay.Visibility = Visibility.Collapsed;
            PasswordOverlay.Visibility = Visibility.Collapsed;
            MachinesOverlay.Visibility = Visibility.Collapsed;
            TagsOverlay.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Runs one service call, then closes the overlays and reloads the list so it shows the
        /// server's state; a refusal leaves the overlay open.
        /// </summary>
        private async Task RunAsync(Func<Task> call, string successMessage = null)
        {
            try
            {
                await call();
                BtnCloseOverlay_Click(null, null);
                // Only the password saves pass a message; the other actions close the overlay
                // without one.
                if (successMessage != null)
                    DialogHelper.Success(successMessage);
            }
            catch (ApiException ex)
            {
                DialogHelper.Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch
            {
                DialogHelper.Error("系统异常");
            }
            // Reached after success and failure alike, so a failed feature switch or status change
            // is redrawn from the server's state.
            await LoadEmployeesAsync();
        }
        #endregion

        #region 新增与编辑
        private void BtnAddEmployee_Click(object sender, RoutedEventArgs e)
        {
            // Clears input left from the previous add so it is not submitted again.
            TxtAddUsername.Text = string.Empty;
            PwdAddPassword.Password = string.Empty;
            TxtAddName.Text = string.Empty;
            EmployeeAddOverlay.Visibility = Visibility.Visible;
        }

        private async void BtnSaveEmployeeAdd_Click(object sender, RoutedEventArgs e)
        {
            var username = (TxtAddUsername.Text ?? "").Trim();
            // The username is checked after trimming and the password as typed, so a password of
            // only spaces passes this check.
            if (username.Length == 0 || PwdAddPassword.Password.Length == 0)
            {
                DialogHelper.Warning("请输入用户名和密码");
                return;
            }
            var req = new EmployeeCreateReq
            {
                Username = username,
                Password = PwdAddPassword.Password.ToMD5(),
                Name = (TxtAddName.Text ?? "").Trim()
            };
            await RunAsync(() => EmployeeSrv.EmployeeCreateAsync(req));
        }

        private void BtnEditEmployee_Click(object sender, RoutedEventArgs e)
        {
            // Stored so BtnSaveEmployeeEdit_Click knows which employee the open overlay edits.
            _employee = RowOf(sender);
            if (_employee == null) return;
            TxtEditTitle.Text = $"编辑员工 {_employee.Username}";
            TxtEditName.Text = _employee.Name;
            // Status 1 selects the first entry and any other status the second; saving maps back
            // first to 1 and second to 0.
            CmbEditStatus.SelectedIndex = _employee.Status == 1 ? 0 : 1;
            EmployeeEditOverlay.Visibility = Visibility.Visible;
        }

        private async void BtnSaveEmployeeEdit_Click(object sender, RoutedEventArgs e)
        {
            // Copied before the await so the call keeps the employee the overlay was opened for.
            var employee = _employee;
            int status = CmbEditStatus.SelectedIndex == 0 ? 1 : 0;
            await RunAsync(() => EmployeeSrv.EmployeeInfoUpdateAsync(employee.MemberNo, (TxtEditName.Text ?? "").Trim(), status));
        }
        #endregion

        #region 功能开关
        private async void ChkAttendance_Click(object sender, RoutedEventArgs e) =>
            await UpdateFeatureAsync(sender, EmployeeSrv.EmployeeAttendanceUpdateAsync);

        private async void ChkBusiness_Click(object sender, RoutedEventArgs e) =>
            await UpdateFeatureAsync(sender, EmployeeSrv.EmployeeBusinessUpdateAsync);

        private async void ChkDomain_Click(object sender, RoutedEventArgs e) =>
            await UpdateFeatureAsync(sender, EmployeeSrv.EmployeeDomainUpdateAsync);

        private async Task UpdateFeatureAsync(object sender, Func<long, bool, Task> update)
        {
            var employee = RowOf(sender);
            if (employee == null) return;
            // Read after the click has already toggled the box, so this is the state the user
            // chose; if the call fails, the reload in RunAsync resets the box from the server.
            bool enabled = (sender as CheckBox)?.IsChecked == true;
            await RunAsync(() => update(employee.MemberNo, enabled));
        }
        #endregion

        #region 启用与停用（选中的员工）
        /// <summary>
        /// Status 1 enables and 0 disables; the action word only fills the confirmation text.
        /// </summary>
        private void BtnBatchEnable_Click(object sender, RoutedEventArgs e) => UpdateStatus(1, "启用");

        private void BtnBatchDisable_Click(object sender, RoutedEventArgs e) => UpdateStatus(0, "停用");

        private void UpdateStatus(int status, string action)
        {
            var nos = SelectedEmployeeNos();
            // SelectedEmployeeNos has already warned when nothing is selected.
            if (nos.Count == 0) return;
            // The callback runs after the user answers; nos and status were captured before the
            // dialog, so the batch is the selection at click time.
            DialogHelper.Confirm($"确定要{action}选中的 {nos.Count} 名员工吗？", async (ok) =>
            {
                if (!ok) return;
                await RunAsync(() => EmployeeSrv.EmployeeStatusBatchUpdateAsync(nos, status));
            });
        }
        #endregion

        #region 重置密码
        private void BtnResetPassword_Click(object sender, RoutedEventArgs e)
        {
            _employee = RowOf(sender);
            if (_employee == null) return;
            ShowPasswordOverlay($"重置 {_employee.Username} 的密码");
        }

        private void BtnBatchPassword_Click(object sender, RoutedEventArgs e)
        {
            _batchNos = SelectedEmployeeNos();
            if (_batchNos.Count == 0) return;
            // Clearing _employee makes the save handler use the batch call.
            _employee = null;
            ShowPasswordOverlay($"重置选中的 {_batchNos.Count} 名员工的密码");
        }

        private void ShowPasswordOverlay(string title)
        {
            TxtPasswordTitle.Text = title;
            // Cleared each time so a password typed for one employee is not offered for the next.
            PwdNewPassword.Password = string.Empty;
            PasswordOverlay.Visibility = Visibility.Visible;
        }

        private async void BtnSavePassword_Click(object sender, RoutedEventArgs e)
        {
            var password = PwdNewPassword.Password;
            if (password.Length == 0)
            {
                DialogHelper.Warning("请输入新密码");
                return;
            }
            var employee = _employee;
            // Copies taken before the await, so the call keeps the mode chosen when the overlay
            // opened.
            var nos = _batchNos;
            if (employee != null)
                await RunAsync(() => EmployeeSrv.EmployeePasswordAsync(employee.MemberNo, password), "密码已重置");
            else
                await RunAsync(() => EmployeeSrv.EmployeePasswordBatchAsync(nos, password), "密码已重置");
        }
        #endregion

        #region 分配机器
        /// <summary>
        /// A row's machines start from those allocated to it; the selected rows start from none,
        /// since saving gives each of them exactly the chosen machines.
        /// </summary>
        private async void BtnEmployeeMachines_Click(object sender, RoutedEventArgs e)
        {
            _employee = RowOf(sender);
            if (_employee == null) return;
            await ShowMachinesOverlayAsync(_employee.MemberNo, $"{_employee.Username} 的机器", true);
        }

        private async void BtnBatchMachines_Click(object sender, RoutedEventArgs e)
        {
            _batchNos = SelectedEmployeeNos();
            if (_batchNos.Count == 0) return;
            _employee = null;
            // The choices are those offered for the first selected employee; passing false leaves
            // all of them unselected.
            await ShowMachinesOverlayAsync(_batchNos[0], $"为选中的 {_batchNos.Count} 名员工分配机器", false);
        }

        private async Task ShowMachinesOverlayAsync(long memberNo, string title, bool selectAllocated)
        {
            try
            {
                // A null response becomes an empty list of choices.
                var choices = (await EmployeeSrv.EmployeeMachinesAsync(memberNo))?.Datas ?? new List<MachineInfo>();
                MachineChoices.ItemsSource = choices;
                // Drops the previous overlay's selection before the new one is applied.
                MachineChoices.SelectedItems.Clear();
                if (selectAllocated)
                {
                    var allocated = (await EmployeeSrv.EmployeeMachinesAllocatedAsync(memberNo))?.Datas ?? new List<MachineInfo>();
                    // Matched by MachineId and added from choices, not from allocated, because the
                    // list box can only select objects that are in its ItemsSource.
                    foreach (var machine in choices.Where(c => allocated.Any(a => a.MachineId == c.MachineId)))
                        MachineChoices.SelectedItems.Add(machine);
                }
                // Set only after both requests succeed; a failure leaves the overlay hidden.
                TxtMachinesTitle.Text = title;
                MachinesOverlay.Visibility = Visibility.Visible;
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

        private async void BtnSaveMachines_Click(object sender, RoutedEventArgs e)
        {
            // An empty selection is sent as an empty list of machine ids.
            var ids = MachineChoices.SelectedItems.Cast<MachineInfo>().Select(m => m.MachineId).ToList();
            var employee = _employee;
            var nos = _batchNos;
            if (employee != null)
                await RunAsync(() => EmployeeSrv.EmployeeMachinesUpdateAsync(employee.MemberNo, ids));
            else
                await RunAsync(() => EmployeeSrv.EmployeeMachinesBatchUpdateAsync(nos, ids));
        }
        #endregion

        #region 员工标签
        private async void BtnEmployeeTags_Click(object sender, RoutedEventArgs e)
        {
            _employee = RowOf(sender);
            if (_employee == null) return;
            await ShowTagsOverlayAsync($"{_employee.Username} 的标签", _employee.MemberNo);
        }

        private async void BtnBatchTags_Click(object sender, RoutedEventArgs e)
        {
            _batchNos = SelectedEmployeeNos();
            if (_batchNos.Count == 0) return;
            _employee = null;
            // A null member number means no tag starts selected.
            await ShowTagsOverlayAsync($"为选中的 {_batchNos.Count} 名员工设置标签", null);
        }

        /// <summary>
        /// Lists the enterprise's tags; for one employee, those it has are selected.
        /// </summary>
        private async Task ShowTagsOverlayAsync(string title, long? memberNo)
        {
            try
            {
                // A null response becomes an empty tag list.
                var tags = (await TagSrv.GetTagListAsync())?.Datas ?? new List<TagInfo>();
                TagChoices.ItemsSource = tags;
                TagChoices.SelectedItems.Clear();
                if (memberNo.HasValue)
                {
                    var own = (await EmployeeSrv.EmployeeTagsAsync(memberNo.Value))?.Datas ?? new List<TagInfo>();
                    // Matched by TagNo and added from tags, since only objects in TagChoices'
                    // ItemsSource can be selected.
                    foreach (var tag in tags.Where(t => own.Any(o => o.TagNo == t.TagNo)))
                        TagChoices.SelectedItems.Add(tag);
                }
                TxtTagsTitle.Text = title;
                TagsOverlay.Visibility = Visibility.Visible;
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

        private async void BtnSaveTags_Click(object sender, RoutedEventArgs e)
        {
            // Tag numbers are read from the selection at click time; an empty selection sends an
            // empty list.
            var tagNos = TagChoices.SelectedItems.Cast<TagInfo>().Select(t => t.TagNo).ToList();
            var employee = _employee;
            var nos = _batchNos;
            if (employee != null)
                await RunAsync(() => EmployeeSrv.EmployeeTagsUpdateAsync(employee.MemberNo, tagNos));
            else
                await RunAsync(() => EmployeeSrv.EmployeeTagsBatchUpdateAsync(nos, tagNos));
        }
        #endregion
    }
}
