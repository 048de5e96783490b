/*
 * Adds staff security settings to the account security page: login lock, IP whitelist, Telegram
 * notification and blocked time periods. Each setting has a load method that fills its controls
 * from SecuritySrv, treating a null response as an empty default, and a save handler that builds a
 * request from the controls. Calls run through SafeManageView.RunAsync, and a save shows its
 * message and reloads that one setting only when RunAsync returns true. The whitelist and blocked
 * times are edited in local collections and sent whole, so added or removed rows reach the server
 * only when saved.
 */
using telvolia.Helper;
using telvolia.Services;
using telvolia.Services.Models;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace telvolia.Views.Contents
{
    /// <summary>
    /// 企业安全管理：帐户安全（SafeManageView）加员工安全规则（登录锁定、IP 白名单、Telegram 通知、禁用时间段）
    /// </summary>
    public partial class EnterpriseSafeManageView : UserControl, IPasswordChangeSource
    {
        /// <summary>
        /// The hosted SafeManageView's event, so MainView signs out after a password change made here.
        /// </summary>
        public event Action PasswordChanged
        {
            add => AccountSafeManage.PasswordChanged += value;
            remove => AccountSafeManage.PasswordChanged -= value;
        }

        // The staff whitelist and blocked times are edited here and saved as whole lists.
        private ObservableCollection<WhitelistInfo> _employeeWhitelist = new ObservableCollection<WhitelistInfo>();
        private ObservableCollection<SecurityBlockedTimeInfo> _employeeBlockedTimes = new ObservableCollection<SecurityBlockedTimeInfo>();

        public EnterpriseSafeManageView()
        {
            InitializeComponent();
            this.Loaded += EnterpriseSafeManageView_Loaded;
        }

        private async void EnterpriseSafeManageView_Loaded(object sender, RoutedEventArgs e)
        {
            // Unhooks first so the settings load once, not on every Loaded.
            this.Loaded -= EnterpriseSafeManageView_Loaded;
            // The four loads run one after another inside a single RunAsync call, so an exception
            // in one keeps the later ones from running.
            await SafeManageView.RunAsync(async () =>
            {
                await LoadEmployeeLoginLockAsync();
                await LoadEmployeeWhitelistAsync();
                await LoadEmployeeTgNotifyAsync();
                await LoadEmployeeBlockedTimeAsync();
            });
        }

        private async Task LoadEmployeeLoginLockAsync()
        {
            var resp = await SecuritySrv.GetLoginLockEmployeeAsync() ?? new SecurityLoginLockEmployeeResp();
            ChkEmployeeLoginLock.IsChecked = resp.IsEnabled;
            TxtEmployeeLoginLockFailCount.Text = resp.FailCount.ToString();
            // The combo has two positions: UnlockMode 2 selects the second item, and any other
            // value, such as 0 or 1, selects the first; saving reads the chosen item's tag back
            // through SelectedTag.
            CmbEmployeeLoginLockUnlockMode.SelectedIndex = resp.UnlockMode == 2 ? 1 : 0;
            TxtEmployeeLoginLockHours.Text = resp.LockHours.ToString();
            TxtEmployeeLoginLockPin.Text = resp.Pin;
        }

        private async void BtnSaveEmployeeLoginLock_Click(object sender, RoutedEventArgs e)
        {
            // Both boxes must parse as int: "5" and "24" pass, while "5次" or an empty box stops
            // the save; negative numbers still parse and are sent as typed.
            if (!int.TryParse(TxtEmployeeLoginLockFailCount.Text, out var failCount) || !int.TryParse(TxtEmployeeLoginLockHours.Text, out var lockHours))
            {
                DialogHelper.Warning("失败次数和锁定时长须为数字");
                return;
            }

            var req = new SecurityLoginLockEmployeeUpdateReq
            {
                IsEnabled = ChkEmployeeLoginLock.IsChecked == true,
                FailCount = failCount,
                UnlockMode = SafeManageView.SelectedTag(CmbEmployeeLoginLockUnlockMode),
                LockHours = lockHours,
                Pin = TxtEmployeeLoginLockPin.Text.Trim()
            };
            if (await SafeManageView.RunAsync(() => SecuritySrv.SaveLoginLockEmployeeAsync(req)))
            {
                DialogHelper.Success("员工登录锁定已保存");
                // Reloading makes the controls show what the server stored rather than what was
                // typed.
                await SafeManageView.RunAsync(LoadEmployeeLoginLockAsync);
            }
        }

        private async Task LoadEmployeeWhitelistAsync()
        {
            var resp = await SecuritySrv.GetWhitelistEmployeeAsync() ?? new SecurityWhitelistEmployeeResp();
            ChkEmployeeWhitelist.IsChecked = resp.IsEnabled;
            // A new collection replaces the old one, so unsaved adds and deletes are discarded;
            // the add and delete handlers use the field, so they act on this current list.
            _employeeWhitelist = new ObservableCollection<WhitelistInfo>(resp.Datas);
            GridEmployeeWhitelist.ItemsSource = _employeeWhitelist;
        }

        private void BtnEmployeeWhitelistAdd_Click(object sender, RoutedEventArgs e)
        {
            var ip = TxtEmployeeWhitelistIp.Text.Trim();
            if (ip.Length == 0)
            {
                DialogHelper.Warning("请输入 IP");
                return;
            }
            // Duplicates are checked on the trimmed text with exact, case-sensitive comparison, so
            // the same IP typed with surrounding spaces is still caught.
            if (_employeeWhitelist.Any(x => x.Ip == ip))
            {
                DialogHelper.Warning("该 IP 已在列表中");
                return;
            }

            // Kept in the list until 保存白名单 sends it; the server checks each IP then.
            _employeeWhitelist.Add(new WhitelistInfo { Ip = ip, Remark = TxtEmployeeWhitelistRemark.Text.Trim() });
            TxtEmployeeWhitelistIp.Clear();
            TxtEmployeeWhitelistRemark.Clear();
        }

        private void BtnEmployeeWhitelistDelete_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's DataContext is the row item it sits in; a sender without a
            // WhitelistInfo context is ignored.
            if ((sender as FrameworkElement)?.DataContext is WhitelistInfo item)
                _employeeWhitelist.Remove(item);
        }

        private async void BtnSaveEmployeeWhitelist_Click(object sender, RoutedEventArgs e)
        {
            // The whole list, including rows added locally, is sent together with the enabled
            // flag.
            var req = new SecurityWhitelistEmployeeUpdateReq
            {
                IsEnabled = ChkEmployeeWhitelist.IsChecked == true,
                WhitelistDatas = _employeeWhitelist.ToList()
            };
            if (await SafeManageView.RunAsync(() => SecuritySrv.SaveWhitelistkEmployeeAsync(req)))
            {
                DialogHelper.Success("员工 IP 白名单已保存");
                await SafeManageView.RunAsync(LoadEmployeeWhitelistAsync);
            }
        }

        private async Task LoadEmployeeTgNotifyAsync()
        {
            var resp = await SecuritySrv.GetTgNotifyEmployeeAsync() ?? new SecurityTgNotifyEmployeeResp();
            ChkEmployeeTgNotify.IsChecked = resp.IsEnabled;
            TxtEmployeeTgNotifyId.Text = resp.TgNotifyId;
        }

        private async void BtnSaveEmployeeTgNotify_Click(object sender, RoutedEventArgs e)
        {
            var req = new SecurityTgNotifyEmployeeUpdateReq
            {
                IsEnabled = ChkEmployeeTgNotify.IsChecked == true,
                TgNotifyId = TxtEmployeeTgNotifyId.Text.Trim()
            };
            if (await SafeManageView.RunAsync(() => SecuritySrv.SaveTgNotifyEmployeeAsync(req)))
            {
                DialogHelper.Success("员工 Telegram 通知已保存");
                await SafeManageView.RunAsync(LoadEmployeeTgNotifyAsync);
            }
        }

        private async Task LoadEmployeeBlockedTimeAsync()
        {
            var resp = await SecuritySrv.GetBlockedTimeEmployeeAsync() ?? new SecurityBlockedTimeEmployeeResp();
            // Rebinding the grid to a new collection discards unsaved local changes, as with the
            // whitelist.
            _employeeBlockedTimes = new ObservableCollection<SecurityBlockedTimeInfo>(resp.Datas);
            GridEmployeeBlockedTime.ItemsSource = _employeeBlockedTimes;
        }

        private void BtnEmployeeBlockedTimeAdd_Click(object sender, RoutedEventArgs e)
        {
            var name = TxtEmployeeBlockedTimeName.Text.Trim();
            var start = TxtEmployeeBlockedTimeStart.Text.Trim();
            var end = TxtEmployeeBlockedTimeEnd.Text.Trim();
            // All three fields are required; the times are kept as text and their format is not
            // checked here.
            if (name.Length == 0 || start.Length == 0 || end.Length == 0)
            {
                DialogHelper.Warning("请填写名称、开始和结束时间");
                return;
            }

            // A new row has no number yet; the server gives it one when the list is saved.
            _employeeBlockedTimes.Add(new SecurityBlockedTimeInfo { Name = name, StartTime = start, EndTime = end });
            TxtEmployeeBlockedTimeName.Clear();
            TxtEmployeeBlockedTimeStart.Clear();
            TxtEmployeeBlockedTimeEnd.Clear();
        }

        private void BtnEmployeeBlockedTimeDelete_Click(object sender, RoutedEventArgs e)
        {
            // The row to remove is the DataContext of the clicked button, as in the whitelist
            // grid.
            if ((sender as FrameworkElement)?.DataContext is SecurityBlockedTimeInfo item)
                _employeeBlockedTimes.Remove(item);
        }

        private async void BtnSaveEmployeeBlockedTime_Click(object sender, RoutedEventArgs e)
        {
            // Commits an edit still in progress in the grid, so typed changes are in
            // _employeeBlockedTimes before the list is copied into the request.
            GridEmployeeBlockedTime.CommitEdit(DataGridEditingUnit.Row, true);
            var req = new SecurityBlockedTimeEmployeeUpdateReq { BlockedTimeDatas = _employeeBlockedTimes.ToList() };
            if (await SafeManageView.RunAsync(() => SecuritySrv.SaveBlockedTimeEmployeeAsync(req)))
            {
                DialogHelper.Success("员工禁用时间段已保存");
                await SafeManageView.RunAsync(LoadEmployeeBlockedTimeAsync);
            }
        }
    }
}
