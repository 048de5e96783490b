/*
 * Drives the security settings page: on first load it fetches the progress summary and six
 * protection panels from SecuritySrv one after another, and every later edit goes back through the
 * same loaders. All server calls run through RunAsync, which turns an ApiException into a warning
 * with the status message and any other exception into a generic error. It reports success as a
 * bool, so handlers clear inputs or confirm only when the call succeeded. ReloadAsync pairs a
 * panel reload with a progress reload, since changing any protection can change the percentage and
 * the list of enabled items.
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

namespace telvolia.Views.Contents
{
    /// <summary>
    /// 安全管理：安全进度、修改密码、IP 白名单、登录锁定、特殊密码、Telegram 通知、禁用时间段、一次性验证码
    /// </summary>
    public partial class SafeManageView : UserControl, IPasswordChangeSource
    {
        /// <summary>
        /// Raised after the password was changed; MainView then signs out (the server has ended the session).
        /// </summary>
        public event Action PasswordChanged;

        public SafeManageView()
        {
            InitializeComponent();
            this.Loaded += SafeManageView_Loaded;
        }

        private async void SafeManageView_Loaded(object sender, RoutedEventArgs e)
        {
            // Unhooked so that re-adding the view to the visual tree does not load again.
            this.Loaded -= SafeManageView_Loaded;
            // All seven loads share one RunAsync, so the first one that throws shows one dialog
            // and skips the rest; those panels keep whatever the XAML set until a later reload.
            await RunAsync(async () =>
            {
                await LoadProgressAsync();
                await LoadWhitelistAsync();
                await LoadLoginLockAsync();
                await LoadSpecialPasswordAsync();
                await LoadTgNotifyAsync();
                await LoadBlockedTimeAsync();
                await LoadOtpAsync();
            });
        }

        /// <summary>
        /// Runs a call, showing a failure as the other views do; true when it succeeded.
        /// </summary>
        internal static async Task<bool> RunAsync(Func<Task> action)
        {
            try
            {
                await action();
                return true;
            }
            catch (ApiException ex)
            {
                DialogHelper.Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch
            {
                DialogHelper.Error("系统异常");
            }
            // Reached only after one of the catches has shown its dialog; no exception leaves this
            // method, so callers branch on the result instead of catching.
            return false;
        }

        /// <summary>
        /// The number in the Tag of the selected item (1 when none).
        /// </summary>
        internal static int SelectedTag(ComboBox comboBox) =>
            comboBox.SelectedItem is ComboBoxItem item && int.TryParse(item.Tag?.ToString(), out var value) ? value : 1;

        /// <summary>
        /// Reloads one panel and the progress after a change.
        /// </summary>
        private Task<bool> ReloadAsync(Func<Task> load) => RunAsync(async () =>
        {
            // If the panel load throws, the progress is not reloaded and RunAsync shows the single
            // failure.
            await load();
            await LoadProgressAsync();
        });

        private async Task LoadProgressAsync()
        {
            // A null answer is replaced by an empty response, so the bar and text show the model's
            // defaults instead of failing.
            var resp = await SecuritySrv.SecurityProgressAsync() ?? new SecurityProgressResp();
            BarSecurityProgress.Value = resp.Progress;
            TextSecurityProgress.Text = $"{resp.Progress}%";

            var items = new List<string>();
            if (resp.WhitelistEnabled) items.Add("IP 白名单");
            if (resp.LoginLockEnabled) items.Add("登录锁定");
            if (resp.SpecialPasswordEnabled) items.Add("特殊密码");
            if (resp.TgNotifyEnabled) items.Add("Telegram 通知");
            if (resp.BlockedTimeEnabled) items.Add("禁用时间段");
            if (resp.OtpEnabled) items.Add("一次性验证码");
            // For example, with only the whitelist and OTP on, the text reads 已开启：IP 白名单、一次性验证码;
            // with none on, it shows the fallback sentence.
            TextSecurityProgressItems.Text = items.Count == 0 ? "尚未开启任何防护" : "已开启：" + string.Join("、", items);
        }

        private async void BtnEditPassword_Click(object sender, RoutedEventArgs e)
        {
            // Both checks happen before any call, so an empty field or a mismatched confirmation
            // never reaches the server.
            if (PwdOld.Password.Length == 0 || PwdNew.Password.Length == 0)
            {
                DialogHelper.Warning("请输入原密码和新密码");
                return;
            }
            if (PwdNew.Password != PwdConfirm.Password)
            {
                DialogHelper.Warning("两次输入的新密码不一致");
                return;
            }

            if (await RunAsync(() => SecuritySrv.EditPasswordAsync(PwdOld.Password, PwdNew.Password)))
            {
                DialogHelper.Success("密码已修改，请重新登录");
                // Raised only when RunAsync reported success; a refused old password leaves the
                // view as it is.
                PasswordChanged?.Invoke();
            }
        }

        private async Task LoadWhitelistAsync()
        {
            var resp = await SecuritySrv.GetWhitelistListAsync();
            // A null response turns the switch off and binds an empty list, so the grid does not
            // keep rows from an earlier load.
            ChkWhitelist.IsChecked = resp?.IsEnabled == true;
            GridWhitelist.ItemsSource = resp?.Datas ?? new List<WhitelistInfo>();
        }

        private async void ChkWhitelist_Click(object sender, RoutedEventArgs e)
        {
            // The Click handler runs after the check box has already toggled, so IsChecked is the
            // state the user asked for.
            var enabled = ChkWhitelist.IsChecked == true;
            await RunAsync(() => SecuritySrv.SaveWhitelistAsync(enabled));
            // Reloaded either way, so a refused switch shows the stored state again.
            await ReloadAsync(LoadWhitelistAsync);
        }

        private async void BtnWhitelistAdd_Click(object sender, RoutedEventArgs e)
        {
            var ip = TxtWhitelistIp.Text.Trim();
            if (ip.Length == 0)
            {
                DialogHelper.Warning("请输入 IP");
                return;
            }

            // The remark is trimmed and may be empty; only the IP is required.
            if (await RunAsync(() => SecuritySrv.WhitelistAddAsync(ip, TxtWhitelistRemark.Text.Trim())))
            {
                // Inputs are cleared only after a successful add, so a refused entry stays in the
                // boxes for correction.
                TxtWhitelistIp.Clear();
                TxtWhitelistRemark.Clear();
                await ReloadAsync(LoadWhitelistAsync);
            }
        }

        private void BtnWhitelistDelete_Click(object sender, RoutedEventArgs e)
        {
            // Each row's button inherits the row's WhitelistInfo as DataContext; any other sender
            // is ignored.
            if ((sender as FrameworkElement)?.DataContext is not WhitelistInfo item) return;

            DialogHelper.Confirm($"确定要删除 IP「{item.Ip}」吗？", async ok =>
            {
                if (!ok) return;
                // The entry is deleted by its IP, and the list reloads only when the delete
                // succeeded.
                if (await RunAsync(() => SecuritySrv.WhitelistDeleteAsync(item.Ip)))
                    await ReloadAsync(LoadWhitelistAsync);
            });
        }

        private async Task LoadLoginLockAsync()
        {
            var resp = await SecuritySrv.GetLoginLockListAsync() ?? new SecurityLoginLockResp();
            ChkLoginLock.IsChecked = resp.IsEnabled;
            TxtLoginLockFailCount.Text = resp.FailCount.ToString();
            // Maps the stored mode onto the two combo items: 2 selects the second item and every
            // other value the first; saving reads the value back from the item's Tag, not from
            // this index.
            CmbLoginLockUnlockMode.SelectedIndex = resp.UnlockMode == 2 ? 1 : 0;
            TxtLoginLockHours.Text = resp.LockHours.ToString();
            TxtLoginLockPin.Text = resp.Pin;
        }

        private async void BtnSaveLoginLock_Click(object sender, RoutedEventArgs e)
        {
            // Only that both texts parse as integers is checked: "5" and "24" pass, while an empty
            // box or "2.5" shows the warning and nothing is sent.
            if (!int.TryParse(TxtLoginLockFailCount.Text, out var failCount) || !int.TryParse(TxtLoginLockHours.Text, out var lockHours))
            {
                DialogHelper.Warning("失败次数和锁定时长须为数字");
                return;
            }

            var enabled = ChkLoginLock.IsChecked == true;
            // SelectedTag reads the item's Tag, not its index: a Tag of "2" gives 2, while a
            // missing or non-numeric Tag, or no selection, falls back to 1.
            var unlockMode = SelectedTag(CmbLoginLockUnlockMode);
            if (await RunAsync(() => SecuritySrv.SaveLoginLockAsync(enabled, failCount, unlockMode, lockHours, TxtLoginLockPin.Text.Trim())))
            {
                DialogHelper.Success("登录锁定已保存");
                await ReloadAsync(LoadLoginLockAsync);
            }
        }

        private async Task LoadSpecialPasswordAsync()
        {
            var resp = await SecuritySrv.GetSpecialPwdListAsync() ?? new SecuritySpecialPasswordResp();
            ChkSpecialPassword.IsChecked = resp.IsEnabled;
            // The stored special password itself is never shown, only whether one exists.
            TextSpecialPasswordState.Text = resp.HasPassword ? "已设置特殊密码" : "尚未设置特殊密码";
            CmbSpecialPasswordMode.SelectedIndex = resp.Mode == 2 ? 1 : 0;
            TxtSpecialPasswordLockHours.Text = resp.LockHours.ToString();
            // The box is emptied on every load, so after a save it no longer holds the password
            // just sent.
            PwdSpecialPassword.Clear();
        }

        private async void BtnSaveSpecialPassword_Click(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(TxtSpecialPasswordLockHours.Text, out var lockHours))
            {
                DialogHelper.Warning("锁定时长须为数字");
                return;
            }

            var enabled = ChkSpecialPassword.IsChecked == true;
            var mode = SelectedTag(CmbSpecialPasswordMode);
            // The password box's content is sent as typed, untrimmed, even when it is empty.
            if (await RunAsync(() => SecuritySrv.SaveSpecialPwdAsync(enabled, mode, lockHours, PwdSpecialPassword.Password)))
            {
                DialogHelper.Success("特殊密码已保存");
                await ReloadAsync(LoadSpecialPasswordAsync);
            }
        }

        private async Task LoadTgNotifyAsync()
        {
            var resp = await SecuritySrv.GetTgNotifyListAsync() ?? new SecurityTgNotifyResp();
            ChkTgNotify.IsChecked = resp.IsEnabled;
            TxtTgNotifyId.Text = resp.TgNotifyId;
            ChkAttendanceTelegram.IsChecked = resp.AttendanceTelegramEnabled;
            TxtAttendanceTelegramNotifyId.Text = resp.AttendanceTelegramNotifyId;
            ChkMonitorTelegram.IsChecked = resp.MonitorTelegramEnabled;
            TxtMonitorTelegramNotifyId.Text = resp.MonitorTelegramNotifyId;
        }

        private async void BtnSaveTgNotify_Click(object sender, RoutedEventArgs e)
        {
            // All three switch and id pairs travel in one call, so one save stores the general,
            // attendance and monitor settings together.
            var saved = await RunAsync(() => SecuritySrv.SaveTgNotifyAsync(
                ChkTgNotify.IsChecked == true, TxtTgNotifyId.Text.Trim(),
                ChkAttendanceTelegram.IsChecked == true, TxtAttendanceTelegramNotifyId.Text.Trim(),
                ChkMonitorTelegram.IsChecked == true, TxtMonitorTelegramNotifyId.Text.Trim()));
            if (saved)
            {
                DialogHelper.Success("Telegram 通知已保存");
                await ReloadAsync(LoadTgNotifyAsync);
            }
        }

        private async Task LoadBlockedTimeAsync()
        {
            var resp = await SecuritySrv.GetBlockedTimeAsync();
            // This List is the object the save handler reads back through ItemsSource, so grid
            // edits to its items are what get saved.
            GridBlockedTime.ItemsSource = resp?.Datas ?? new List<SecurityBlockedTimeInfo>();
        }

        private async void BtnBlockedTimeAdd_Click(object sender, RoutedEventArgs e)
        {
            var name = TxtBlockedTimeName.Text.Trim();
            var start = TxtBlockedTimeStart.Text.Trim();
            var end = TxtBlockedTimeEnd.Text.Trim();
            // Start and end are sent as trimmed text; no time format is checked here, only that
            // all three fields are filled.
            if (name.Length == 0 || start.Length == 0 || end.Length == 0)
            {
                DialogHelper.Warning("请填写名称、开始和结束时间");
                return;
            }

            if (await RunAsync(() => SecuritySrv.BlockedTimeAddAsync(name, start, end)))
            {
                TxtBlockedTimeName.Clear();
                TxtBlockedTimeStart.Clear();
                TxtBlockedTimeEnd.Clear();
                await ReloadAsync(LoadBlockedTimeAsync);
            }
        }

        private void BtnBlockedTimeDelete_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is not SecurityBlockedTimeInfo item) return;

            DialogHelper.Confirm($"确定要删除禁用时间段「{item.Name}」吗？", async ok =>
            {
                if (!ok) return;
                // Deleted by BlockedTimeNo, while the confirmation names the row by Name.
                if (await RunAsync(() => SecuritySrv.BlockedTimeDeleteAsync(item.BlockedTimeNo)))
                    await ReloadAsync(LoadBlockedTimeAsync);
            });
        }

        private async void BtnSaveBlockedTime_Click(object sender, RoutedEventArgs e)
        {
            // Rows edited in the grid are committed first, then the whole list is saved.
            GridBlockedTime.CommitEdit(DataGridEditingUnit.Row, true);
            // ToList copies the bound list into a new list holding the same item objects; when
            // ItemsSource is null or not such a sequence, an empty list is sent.
            var list = (GridBlockedTime.ItemsSource as IEnumerable<SecurityBlockedTimeInfo>)?.ToList() ?? new List<SecurityBlockedTimeInfo>();
            if (await RunAsync(() => SecuritySrv.SaveBlockedTimeAsync(list)))
            {
                DialogHelper.Success("禁用时间段已保存");
                await ReloadAsync(LoadBlockedTimeAsync);
            }
        }

        private async Task LoadOtpAsync()
        {
            var resp = await SecuritySrv.GetOtpAsync() ?? new SecurityOtpResp();
            TxtOtpSecret.Text = resp.OtpSecret;
            ChkOtp.IsChecked = resp.IsEnabled;
        }

        private async void BtnVerifyOtp_Click(object sender, RoutedEventArgs e)
        {
            var code = TxtOtpCode.Text.Trim();
            if (code.Length == 0)
            {
                DialogHelper.Warning("请输入验证器上的验证码");
                return;
            }

            // Verifying only sends the code; the switch and secret are left as they are and
            // nothing is reloaded.
            if (await RunAsync(() => SecuritySrv.VerifyOtpAsync(code)))
            {
                TxtOtpCode.Clear();
                DialogHelper.Success("验证码正确");
            }
        }

        private async void ChkOtp_Click(object sender, RoutedEventArgs e)
        {
            var enabled = ChkOtp.IsChecked == true;
            await RunAsync(() => SecuritySrv.SaveOtpAsync(enabled));
            // Reloaded either way, so a refused switch (no code verified yet) shows the stored state again.
            await ReloadAsync(LoadOtpAsync);
        }
    }
}
