/*
 * Code-behind for the device page: it shows a machine overview, a paged and searchable machine
 * grid and a recent-machines list, and runs per-machine actions and a purchase dialog. ReloadAsync
 * is the single loader, and search, paging and the changes that alter the list all go back through
 * it. _pageIndex and _totalPages hold the shared paging state, and _loading stops loads from
 * overlapping. Actions that need only a yes go through RunConfirmed, while the rename, password,
 * tags and monitor overlays keep their target in _machine from the moment they open. Connecting
 * stores the machine id in the app settings and raises MenuChanged so the host switches to the RDP
 * tab. Service errors end in a warning or error dialog rather than escaping the handlers.
 */
using telvolia.Constants;
using telvolia.Helper;
using telvolia.Properties;
using telvolia.Services;
using telvolia.Services.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace telvolia.Views.Contents
{
    /// <summary>
    /// 我的设备：概览、机器列表（搜索、分页）、最近连接，以及所选机器的操作和购买
    /// </summary>
    public partial class BasicDeviceView : UserControl, IMenuChangeSource
    {
        /// <summary>
        /// Raised with MenuType.RDP only after PrepareRdp has stored the machine, so the host can
        /// switch to the RDP tab for it.
        /// </summary>
        public event Action<MenuType> MenuChanged;

        /// <summary>
        /// Used both as the request page size and to turn Total into a page count.
        /// </summary>
        private const int PageSize = 10;
        /// <summary>
        /// One-based page that the next load asks for; ReloadAsync pulls it back into 1..page
        /// count.
        /// </summary>
        private int _pageIndex = 1;
        private int _totalPages = 1;
        /// <summary>
        /// True while ReloadAsync runs; a second call then returns at once, so it is dropped rather
        /// than queued.
        /// </summary>
        private bool _loading;

        /// <summary>
        /// The machine the open overlay works on, kept when the overlay opens so a reload of the
        /// list behind it does not change its target.
        /// </summary>
        private MachineInfo _machine;

        public BasicDeviceView()
        {
            InitializeComponent();
            // Each item keeps its PaymentType in Tag, and ShowBuyPrice and BtnBuy_Click read the
            // choice back from there.
            foreach (var type in new[] { PaymentType.Month, PaymentType.Quarter, PaymentType.Year })
                CmbPaymentType.Items.Add(new ComboBoxItem { Content = type.GetDescription(), Tag = type });
            // Starting with a selection keeps the ComboBoxItem casts in ShowBuyPrice and
            // BtnBuy_Click from meeting a null item.
            CmbPaymentType.SelectedIndex = 0;
            Loaded += BasicDeviceView_Loaded;
        }

        /// <summary>
        /// Lets several rows be selected at once (the enterprise view's batch actions). The single
        /// actions here work on the current row.
        /// </summary>
        public bool MultiSelect
        {
            // Extended allows many rows; any other mode reads as single selection.
            get => MachineGrid.SelectionMode == DataGridSelectionMode.Extended;
            set => MachineGrid.SelectionMode = value ? DataGridSelectionMode.Extended : DataGridSelectionMode.Single;
        }

        /// <summary>
        /// A new list of the selected rows on each call, empty when nothing is selected; the cast
        /// holds for the MachineInfo lists that ReloadAsync sets.
        /// </summary>
        public List<MachineInfo> SelectedMachines => MachineGrid.SelectedItems.Cast<MachineInfo>().ToList();

        private async void BasicDeviceView_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires again when the view is re-added to the tree; the list loads once.
            Loaded -= BasicDeviceView_Loaded;
            await ReloadAsync();
        }

        /// <summary>
        /// Loads the overview, the current page of the list and the recent machines.
        /// </summary>
        public async Task ReloadAsync()
        {
            if (_loading) return;
            _loading = true;
            // The page is captured before the awaits. A Next click during a load raises
            // _pageIndex, but its reload is dropped, and the clamp below then restores the page
            // actually loaded: while page 1 loads, a click still leaves the counter at 1.
            int pageIndex = _pageIndex;
            try
            {
                // The overview goes first; if it throws, the grid and recent list keep their old
                // contents and only the message appears.
                var overview = await DashboardSrv.GetOverviewAsync();
                TextOverview.Text = $"机器 {overview.MachineTotal} 台，运行中 {overview.MachineRunning} 台，已过期 {overview.MachineExpired} 台";

                var resp = await MachineSrv.GetMyMachinesAsync(new MachineListReq
                {
                    SearchText = (TxtSearch.Text ?? "").Trim(),
                    PageIndex = pageIndex,
                    PageSize = PageSize,
                });
                // A null response shows an empty grid rather than the previous page.
                MachineGrid.ItemsSource = resp?.Datas ?? new List<MachineInfo>();

                // 23 machines at 10 per page give 3 pages; none still counts as one page.
                int total = resp?.Total ?? 0;
                _totalPages = total <= 0 ? 1 : (int)Math.Ceiling(total / (double)PageSize);
                // Keeps the counter within 1..page count, e.g. asking for page 3 when only 2 pages
                // remain shows 2.
                _pageIndex = Math.Max(1, Math.Min(pageIndex, _totalPages));
                TxtPageIndex.Text = _pageIndex.ToString();
                TextTotalPages.Text = _totalPages.ToString();
                // Prev and Next are enabled only where a neighbouring page exists; with one page
                // both are off.
                BtnPrev.IsEnabled = _pageIndex > 1;
                BtnNext.IsEnabled = _pageIndex < _totalPages;

                // Loaded last, so a failure here leaves the grid and pager already updated.
                var recent = await MachineSrv.MachineRecentAsync();
                RecentList.ItemsSource = recent?.Datas ?? new List<MachineInfo>();
            }
            catch (ApiException ex)
            {
                DialogHelper.Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch
            {
                DialogHelper.Error("系统异常");
            }
            finally
            {
                // Cleared even after a failure, so the next load is not blocked.
                _loading = false;
            }
        }

        private async void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            // A new search starts on page 1, because the old page may lie beyond the new result's
            // last page.
            _pageIndex = 1;
            await ReloadAsync();
        }

        private async void TxtSearch_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Return runs the search; other keys pass through to the box.
            if (e.Key != Key.Return) return;
            _pageIndex = 1;
            await ReloadAsync();
        }

        private async void BtnPrev_Click(object sender, RoutedEventArgs e)
        {
            // Rechecks the bound, since the button's enabled state is refreshed only when a load
            // finishes.
            if (_pageIndex <= 1) return;
            _pageIndex--;
            await ReloadAsync();
        }

        private async void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            // Same bound check, against the page count from the last load.
            if (_pageIndex >= _totalPages) return;
            _pageIndex++;
            await ReloadAsync();
        }

        private async void TxtPageIndex_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;
            // Marks Return as handled so it goes no further than this box.
            e.Handled = true;
            // Text too long for an int falls back to the current page; the load writes it back.
            if (int.TryParse(TxtPageIndex.Text, out int val))
                _pageIndex = Math.Max(1, Math.Min(val, _totalPages));
            await ReloadAsync();
        }

        private void PageIndex_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // 仅允许数字
            e.Handled = !Regex.IsMatch(e.Text, "^[0-9]+$");
        }

        /// <summary>
        /// The current row, or a warning when there is none.
        /// </summary>
        private MachineInfo SelectedOrWarn()
        {
            // Callers check for null, which comes back after the warning when no row is current.
            if (MachineGrid.SelectedItem is MachineInfo machine)
                return machine;
            DialogHelper.Warning("请先选择机器");
            return null;
        }

        /// <summary>
        /// Stores the machine for MainView's RDP tab; a machine that is not running is refused.
        /// StaffDeviceView connects through it too.
        /// </summary>
        internal static bool PrepareRdp(MachineInfo machine)
        {
            // Compares the stored int with Running; any other status is refused with a warning
            // that names it through the enum's description.
            if (machine.Status != (int)MachineStatus.Running)
            {
                DialogHelper.Warning($"机器{((MachineStatus)machine.Status).GetDescription()}，无法连接");
                return false;
            }
            // MainView opens the RDP tab for the id stored here.
            Settings.Default.RDPMachineId = machine.MachineId;
            // Save writes the user settings, so the stored id is in place before Connect raises
            // MenuChanged.
            Settings.Default.Save();
            return true;
        }

        private void Connect(MachineInfo machine)
        {
            if (PrepareRdp(machine))
                MenuChanged?.Invoke(MenuType.RDP);
        }

        private void BtnConnect_Click(object sender, RoutedEventArgs e)
        {
            var machine = SelectedOrWarn();
            if (machine != null)
                Connect(machine);
        }

        private void BtnConnectRecent_Click(object sender, RoutedEventArgs e)
        {
            // The recent list's button takes its machine from its own row's DataContext, not from
            // the grid selection.
            if ((sender as FrameworkElement)?.DataContext is MachineInfo machine)
                Connect(machine);
        }

        /// <summary>
        /// Asks first, then runs the action, reports success and reloads the list. The enterprise
        /// view runs its batch actions through it too.
        /// </summary>
        public void RunConfirmed(string message, Func<Task> action)
        {
            // The confirm callback is async and nothing awaits it, so it catches its own errors.
            DialogHelper.Confirm(message, async ok =>
            {
                // Declining does nothing: no call, no message and no reload.
                if (!ok) return;
                try
                {
                    await action();
                    // Success shows before the reload. ReloadAsync catches its own errors and
                    // returns early if a load is running, so a failed or skipped reload never
                    // reaches the catches below.
                    DialogHelper.Success("操作成功");
                    await ReloadAsync();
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

        private void BtnReboot_Click(object sender, RoutedEventArgs e)
        {
            var machine = SelectedOrWarn();
            if (machine != null)
                RunConfirmed($"确定要重启「{machine.MachineName}」吗？", () => MachineSrv.MachineRebootAsync(machine.MachineId));
        }

        private void BtnShutdown_Click(object sender, RoutedEventArgs e)
        {
            var machine = SelectedOrWarn();
            if (machine != null)
                RunConfirmed($"确定要关闭「{machine.MachineName}」吗？", () => MachineSrv.MachineShutdownAsync(machine.MachineId));
        }

        private void BtnRestore_Click(object sender, RoutedEventArgs e)
        {
            var machine = SelectedOrWarn();
            if (machine != null)
                RunConfirmed($"确定要还原「{machine.MachineName}」吗？还原后系统盘的数据将被清除。", () => MachineSrv.MachineRestoreAsync(machine.MachineId));
        }

        private void BtnTerminate_Click(object sender, RoutedEventArgs e)
        {
            var machine = SelectedOrWarn();
            if (machine != null)
                RunConfirmed($"确定要销毁「{machine.MachineName}」吗？销毁后无法恢复。", () => MachineSrv.MachineTerminateAsync(machine.MachineId));
        }

        private void BtnAutoRenewal_Click(object sender, RoutedEventArgs e)
        {
            var machine = SelectedOrWarn();
            if (machine == null) return;
            // The new value is the opposite of the row's current flag, e.g. AutoRenewal true gives
            // on = false, and the prompt asks to turn it off.
            var on = !machine.AutoRenewal;
            RunConfirmed($"确定要{(on ? "开启" : "关闭")}「{machine.MachineName}」的自动续约吗？", () => MachineSrv.MachineAutoRenewalAsync(machine.MachineId, on));
        }

        private void BtnRenewal_Click(object sender, RoutedEventArgs e)
        {
            var machine = SelectedOrWarn();
            if (machine != null)
                RunConfirmed($"续约「{machine.MachineName}」需支付 {machine.RenewalPrice:0.00}，确定吗？", () => MachineSrv.MachineRenewalAsync(machine.MachineId));
        }

        private void BtnCloseOverlay_Click(object sender, RoutedEventArgs e)
        {
            // One handler closes all five overlays; _machine keeps its last value until an overlay
            // opens again.
            RenameOverlay.Visibility = Visibility.Collapsed;
            PasswordOverlay.Visibility = Visibility.Collapsed;
            TagsOverlay.Visibility = Visibility.Collapsed;
            MonitorOverlay.Visibility = Visibility.Collapsed;
            BuyOverlay.Visibility = Visibility.Collapsed;
        }

        private void BtnOpenRename_Click(object sender, RoutedEventArgs e)
        {
            // With no current row nothing opens, and _machine is left null.
            _machine = SelectedOrWarn();
            if (_machine == null) return;
            TxtRename.Text = _machine.MachineName;
            RenameOverlay.Visibility = Visibility.Visible;
        }

        private async void BtnSaveRename_Click(object sender, RoutedEventArgs e)
        {
            // Trimmed first, so a name of only spaces counts as empty.
            var name = (TxtRename.Text ?? "").Trim();
            if (name.Length == 0)
            {
                DialogHelper.Warning("请输入机器名称");
                return;
            }
            try
            {
                await MachineSrv.MachineRenameAsync(_machine.MachineId, name);
                // The overlay closes only after the rename succeeds, so a failure leaves the typed
                // name in place.
                RenameOverlay.Visibility = Visibility.Collapsed;
                await ReloadAsync();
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

        private void BtnOpenPassword_Click(object sender, RoutedEventArgs e)
        {
            _machine = SelectedOrWarn();
            if (_machine == null) return;
            PwdNew.Password = "";
            PwdConfirm.Password = "";
            PasswordOverlay.Visibility = Visibility.Visible;
        }

        private async void BtnSavePassword_Click(object sender, RoutedEventArgs e)
        {
            // Checked in order: at least 8 characters, then both boxes equal. The password is sent
            // as typed, without trimming.
            if (PwdNew.Password.Length < 8)
            {
                DialogHelper.Warning("密码至少 8 位");
                return;
            }
            if (PwdNew.Password != PwdConfirm.Password)
            {
                DialogHelper.Warning("两次输入的密码不一致");
                return;
            }
            try
            {
                await MachineSrv.MachinePasswordAsync(_machine.MachineId, PwdNew.Password);
                // No reload follows, unlike rename and tags.
                PasswordOverlay.Visibility = Visibility.Collapsed;
                DialogHelper.Success("密码已修改");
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

        private async void BtnOpenTags_Click(object sender, RoutedEventArgs e)
        {
            _machine = SelectedOrWarn();
            if (_machine == null) return;
            try
            {
                // The choices are the account's tags; the machine's current ones start selected.
                var all = await TagSrv.GetTagListAsync();
                var current = await MachineSrv.MachineTagsAsync(_machine.MachineId);
                // Tag numbers now on the machine; the set is empty when the machine has none or
                // the response is null.
                var currentNos = (current?.Datas ?? new List<TagInfo>()).Select(t => t.TagNo).ToHashSet();
                LstTags.ItemsSource = all?.Datas ?? new List<TagInfo>();
                // The selection is rebuilt by matching TagNo against LstTags.Items, since the two
                // calls return separate TagInfo objects and the ones added must be the list's own.
                LstTags.SelectedItems.Clear();
                foreach (var tag in LstTags.Items.Cast<TagInfo>().Where(t => currentNos.Contains(t.TagNo)))
                    LstTags.SelectedItems.Add(tag);
                // Shown only after both loads succeed; a failure leaves the overlay closed.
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
            try
            {
                // The whole selection is sent; with nothing selected the list is empty.
                var tags = LstTags.SelectedItems.Cast<TagInfo>().Select(t => t.TagNo).ToList();
                await MachineSrv.MachineTagsUpdateAsync(_machine.MachineId, tags);
                TagsOverlay.Visibility = Visibility.Collapsed;
                await ReloadAsync();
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

        private async void BtnOpenMonitor_Click(object sender, RoutedEventArgs e)
        {
            _machine = SelectedOrWarn();
            if (_machine == null) return;
            TextMonitorTitle.Text = $"{_machine.MachineName} 监控";
            TextMonitorNow.Text = "";
            // Clears the previous machine's readings and screenshot so they do not show under this
            // title while the new ones load.
            MonitorGrid.ItemsSource = null;
            ImgScreenshot.Source = null;
            MonitorOverlay.Visibility = Visibility.Visible;
            // The overlay opens before the load and stays open with empty content if the load
            // fails.
            await LoadMonitorAsync();
        }

        private async void BtnRefreshMonitor_Click(object sender, RoutedEventArgs e)
        {
            await LoadMonitorAsync();
        }

        /// <summary>
        /// Takes a reading now, then lists the readings collected so far.
        /// </summary>
        private async Task LoadMonitorAsync()
        {
            try
            {
                // The current reading comes first; if it fails, the collected list is not fetched.
                var now = await MachineSrv.MachineMonitorAsync(_machine.MachineId);
                TextMonitorNow.Text = $"CPU {now.CpuUsage:0.0}%，内存 {now.MemoryUsage:0.0}%，硬盘 {now.DiskUsage:0.0}%";
                var collected = await MachineSrv.MachineMonitorCollectAsync(_machine.MachineId);
                // Newest readings first, by CollectTime.
                MonitorGrid.ItemsSource = (collected?.Datas ?? new List<MachineMonitorInfo>()).OrderByDescending(x => x.CollectTime).ToList();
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

        private async void BtnScreenshot_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var shot = await MachineSrv.MachineMonitorScreenshotAsync(_machine.MachineId);
                var image = new BitmapImage();
                // Text that is not valid Base64 throws FormatException and ends in the generic
                // error dialog.
                using (var stream = new MemoryStream(Convert.FromBase64String(shot.Base64Data)))
                {
                    image.BeginInit();
                    // OnLoad decodes the whole image during EndInit, so the stream can be disposed
                    // when the using block ends.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = stream;
                    image.EndInit();
                }
                ImgScreenshot.Source = image;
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

        private async void BtnOpenBuy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var menu = await MachineSrv.MachinePveMenuAsync();
                CmbPve.ItemsSource = menu?.Datas ?? new List<MachinePveMenuInfo>();
                // Selects the first configuration when any exist; otherwise none is selected,
                // which leaves the price blank.
                CmbPve.SelectedIndex = CmbPve.Items.Count > 0 ? 0 : -1;
                ShowBuyPrice();
                // Opens only after the menu loads.
                BuyOverlay.Visibility = Visibility.Visible;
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
        /// Months per payment choice: Year 12, Quarter 3, Month and anything else 1.
        /// </summary>
        private static int Months(PaymentType type) => type == PaymentType.Year ? 12 : type == PaymentType.Quarter ? 3 : 1;

        private void BuyChoice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire from InitializeComponent, before the price text exists.
            if (TextBuyPrice != null)
                ShowBuyPrice();
        }

        private void ShowBuyPrice()
        {
            // The price is the monthly price times the months, e.g. MonthPrice 50 with Quarter
            // gives 150.00 (3 months); with no configuration selected the text is empty.
            var type = (PaymentType)((ComboBoxItem)CmbPaymentType.SelectedItem).Tag;
            TextBuyPrice.Text = CmbPve.SelectedItem is MachinePveMenuInfo pve
                ? $"价格：{pve.MonthPrice * Months(type):0.00}（{Months(type)} 个月）"
                : "";
        }

        private async void BtnBuy_Click(object sender, RoutedEventArgs e)
        {
            // Without a configuration, no purchase request is sent.
            if (!(CmbPve.SelectedItem is MachinePveMenuInfo pve))
            {
                DialogHelper.Warning("请选择机器配置");
                return;
            }
            try
            {
                await MachineSrv.MachineBuyAsync(new MachineBuyReq
                {
                    PveNo = pve.PveNo,
                    PaymentType = (int)(PaymentType)((ComboBoxItem)CmbPaymentType.SelectedItem).Tag,
                });
                BuyOverlay.Visibility = Visibility.Collapsed;
                DialogHelper.Success("购买成功，机器正在配置中");
                // Reloads the overview and list once the purchase succeeds.
                await ReloadAsync();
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
