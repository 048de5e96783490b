/*
 * Runs the signed-in main screen: a sidebar whose buttons swap role-specific content views, and a
 * tab strip of remote desktop sessions keyed by machine id. Menu clicks go through
 * View_MenuChanged to ShowNormal, for plain views, or to ShowRdp, for sessions, and both end by
 * rebuilding the strip with RenderRdpTabs. _rdpViews holds every open session, and
 * _detachedRdpWindows marks the ones moved into their own windows, which the strip and the
 * visibility loops skip. The floating toolbar manager raises detach, reattach, reboot, disconnect
 * and fullscreen requests, which are routed back into this class. Programmatic window closes put
 * the id in _closingDetachedWindows first, so the window's own Closing teardown does not run
 * twice.
 */
using telvolia.Constants;
using telvolia.Helper;
using telvolia.Models;
using telvolia.Properties;
using telvolia.Services;
using telvolia.Services.Models;
using telvolia.ViewModels;
using telvolia.Views.Contents;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MessageBox = System.Windows.MessageBox;
using Settings = telvolia.Properties.Settings;

namespace telvolia.Views
{
    public partial class MainView : UserControl
    {
        /// <summary>
        /// Raised by logout after the settings are reset. A subscriber must be attached before
        /// logout runs, because the event is raised with a direct Invoke.
        /// </summary>
        public event Action ShowLogin;
        /// <summary>
        /// Raised after a session is closed through CloseRdpTabFromChild (toolbar disconnect or
        /// reboot) or by closing its detached window. It is not raised by the close button on a tab
        /// chip, which calls CloseRdpTab directly.
        /// </summary>
        public event Action RdpTabsChanged;

        /// <summary>
        /// Each toolbar request event is wired to a handler in the constructor. Close(machineId) is
        /// called on every path that ends or moves a session, so a toolbar is not left on a window
        /// it no longer belongs to.
        /// </summary>
        private readonly RdpFloatingToolbarManager _rdpToolbarManager;
        /// <summary>
        /// Every open session, docked or detached, keyed by machine id. The enumeration order of
        /// this dictionary is the tab order, and also decides which tab becomes active after the
        /// active one is closed.
        /// </summary>
        private readonly Dictionary<string, RDPView> _rdpViews = new();
        /// <summary>
        /// The subset of _rdpViews ids whose view currently sits in its own window. Those ids are
        /// skipped when tabs are drawn and when docked views are hidden or shown.
        /// </summary>
        private readonly Dictionary<string, Window> _detachedRdpWindows = new();
        /// <summary>
        /// While an id is in this set, the detached window's Closing handler does nothing. This
        /// lets reattach, tab close and close-all close the window themselves without a second
        /// disconnect and removal.
        /// </summary>
        private readonly HashSet<string> _closingDetachedWindows = new();
        /// <summary>
        /// Either TabHomeId or a machine id. It picks the highlighted chip and decides whether
        /// closing or detaching a session must switch the view elsewhere.
        /// </summary>
        private string _activeTabId = TabHomeId;
        /// <summary>
        /// Grows by one on each detach and is never reset. Only idx % 8 is used, so window
        /// positions repeat after eight detaches.
        /// </summary>
        private int _detachedWindowOffsetIndex;
        /// <summary>
        /// The machine id of the docked session on screen, or null while a normal view or the home
        /// tab is shown.
        /// </summary>
        private string _currentRdpId;
        /// <summary>
        /// Kept so that SetRdpOnlyFullscreen can restore the same sidebar width (72 or 280) when
        /// leaving RDP-only mode.
        /// </summary>
        private bool _sidebarCollapsed;
        /// <summary>
        /// Sentinel id for the home chip. A machine whose id were literally this value would be
        /// treated as the home tab: CloseRdpTab refuses it and SwitchTab opens the device list
        /// instead.
        /// </summary>
        private const string TabHomeId = "HOME";
        /// <summary>
        /// Display names filled from the running-machine list. Wherever a name is missing or blank,
        /// the machine id is shown instead.
        /// </summary>
        private readonly Dictionary<string, string> _rdpTabTitles = new();
        /// <summary>
        /// The docked session currently in fullscreen, which drives the exit button. Detached views
        /// are never stored here.
        /// </summary>
        private RDPView _fullscreenRdpView;

        public MainView()
        {
            // Must come first, because InitUI and View_MenuChanged touch named elements that only
            // exist after the XAML has loaded.
            InitializeComponent();
            // The style lookup is passed as a delegate, so the manager resolves it from this
            // control's resources when it calls it. The `as` cast gives null if the resource is
            // missing.
            _rdpToolbarManager = new RdpFloatingToolbarManager(() => TryFindResource("NiceButtonStyle") as Style);
            _rdpToolbarManager.DetachRequested += DetachRdpTab;
            _rdpToolbarManager.ReattachRequested += ReattachRdpTabFromChild;
            _rdpToolbarManager.RebootRequested += RebootRdpTabFromToolbarAsync;
            _rdpToolbarManager.DisconnectRequested += CloseRdpTabFromChild;
            _rdpToolbarManager.FullscreenRequested += ToggleRdpFullscreenFromToolbar;
            InitUI();
            // Shows the role's device view and draws the strip with only the home chip.
            View_MenuChanged(MenuType.MyDevices);
            // Not awaited. The machine list arrives later and re-renders the tabs with titles, and
            // failures are caught inside the method.
            ReloadMachinesToBarAsync();
            Loaded += async (_, _) => await GetBalanceAsync();
            Unloaded += MainView_Unloaded;
        }

        private void MainView_Unloaded(object sender, RoutedEventArgs e)
        {
            // WPF raises Unloaded whenever this control leaves the visual tree, so removing it
            // from its host, as logout and login switching would, ends every session and detached
            // window.
            CloseAllRdpViews();
        }

        #region 余额
        /// <summary>
        /// The displayed value is read from the Balance setting once the service call completes,
        /// formatted with two decimals (12.5 shows as 12.50). Any exception is swallowed and leaves
        /// the old text in place.
        /// </summary>
        private async Task GetBalanceAsync()
        {
            try
            {
                await WalletSrv.GetBalanceAsync();
                TxtBalance.Text = $"余额：{Settings.Default.Balance:0.00}";
            }
            catch
            {
            }
        }
        #endregion

        public void InitUI()
        {
            // The role picks the badge image and, for Operator and Staff, reveals buttons gated by
            // feature flags. Buttons are only ever set Visible here, so a second call does not
            // hide a button whose flag has since been turned off.
            int role = Properties.Settings.Default.AccountRole;

            string tagFile;

            switch (role)
            {
                case (int)UserRole.UserRole_Basic:
                    tagFile = "basic_tag.png";
                    break;
                case (int)UserRole.UserRole_Operator:
                    if (Settings.Default.AttendanceEnabled)
                        BtnAttendance.Visibility = Visibility.Visible;
                    if (Settings.Default.MonitorEnabled)
                        BtnMonitor.Visibility = Visibility.Visible;
                    if (Settings.Default.BusinessEnabled)
                        BtnBusiness.Visibility = Visibility.Visible;
                    if (Settings.Default.DomainEnabled)
                        BtnDomain.Visibility = Visibility.Visible;
                    if (Settings.Default.BannerEnabled)
                        BtnBanner.Visibility = Visibility.Visible;
                    tagFile = "enter_tag.png";
                    break;
                case (int)UserRole.UserRole_Flagship:
                    tagFile = "flagship_tag.png";
                    break;
                case (int)UserRole.UserRole_Staff:
                    // Hidden rather than Collapsed, so staff accounts keep the same header layout
                    // with these elements blank.
                    TxtBalance.Visibility = Visibility.Hidden;
                    BtnWalletBill.Visibility = Visibility.Hidden;
                    if (Settings.Default.AttendanceEnabled)
                        BtnAttendance.Visibility = Visibility.Visible;
                    if (Settings.Default.BusinessEnabled)
                        BtnBusiness.Visibility = Visibility.Visible;
                    if (Settings.Default.DomainEnabled)
                        BtnDomain.Visibility = Visibility.Visible;
                    tagFile = "staff_tag.png";
                    break;
                // Any unrecognised role value gets the basic badge.
                default:
                    tagFile = "basic_tag.png";
                    break;
            }

            // The file name must match an image resource compiled under Assets/Images, or the
            // badge stays empty.
            var tagUri = new Uri("pack://application:,,,/Assets/Images/" + tagFile, UriKind.Absolute);
            ImgRoleTag.Source = new BitmapImage(tagUri);

            // A missing AppEnvironment key counts as "develop", so the customer service button
            // only appears when a different value is configured.
            var enviro = System.Configuration.ConfigurationManager.AppSettings["AppEnvironment"] ?? "develop";
            if (enviro != "develop")
                BtnCustomerService.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Every menu except RDP creates a fresh view instance, so state held in a previously shown
        /// view is lost when its menu is chosen again.
        /// </summary>
        private void View_MenuChanged(MenuType menu)
        {
            switch (menu)
            {
                case MenuType.MyDevices:
                    ShowNormal(CreateDeviceView());
                    break;
                case MenuType.Wallet:
                    ShowNormal(new WalletBillView());
                    break;
                case MenuType.Logs:
                    ShowNormal(new ConnLogsView());
                    break;
                case MenuType.Security:
                    ShowNormal(CreateSafeManageView());
                    break;
                case MenuType.Settings:
                    ShowNormal(CreateSettingView());
                    break;
                case MenuType.Notifications:
                    ShowNormal(new NotificationCenterView());
                    break;
                case MenuType.RDP:
                    // The machine id travels through the RDPMachineId setting. SwitchTab,
                    // CloseRdpTab and ReattachRdpTab write and save it before this path runs.
                    ShowRdp(Settings.Default.RDPMachineId);
                    break;
                case MenuType.Attendance:
                    ShowNormal(CreateAttendanceView());
                    break;
                case MenuType.Monitor:
                    ShowNormal(new MonitorView());
                    break;
                case MenuType.Business:
                    ShowNormal(CreateBusinessView());
                    break;
                case MenuType.Domain:
                    ShowNormal(CreateDomainView());
                    break;
                case MenuType.Banner:
                    ShowNormal(new EnterpriseBannerView());
                    break;
                default:
                    ShowNormal(new BasicDeviceView());
                    break;
            }
        }

        /// <summary>
        /// Operator and Staff accounts get their own device views. Every other role value falls
        /// back to the basic one.
        /// </summary>
        private UserControl CreateDeviceView()
        {
            switch (Settings.Default.AccountRole)
            {
                case (int)UserRole.UserRole_Operator:
                    return new EnterpriseDeviceView();
                case (int)UserRole.UserRole_Staff:
                    return new StaffDeviceView();
                default:
                    return new BasicDeviceView();
            }
        }

        private UserControl CreateSettingView()
        {
            if (Settings.Default.AccountRole == (int)UserRole.UserRole_Operator)
                return new EnterpriseSettingView();
            return new SettingView();
        }

        private UserControl CreateSafeManageView()
        {
            if (Settings.Default.AccountRole == (int)UserRole.UserRole_Operator)
                return new EnterpriseSafeManageView();
            return new SafeManageView();
        }

        /// <summary>
        /// Only Operator gets the enterprise attendance view. Every other role gets the staff view.
        /// </summary>
        private UserControl CreateAttendanceView()
        {
            switch (Settings.Default.AccountRole)
            {
                case (int)UserRole.UserRole_Operator:
                    return new EnterpriseAttendanceView();
                case (int)UserRole.UserRole_Staff:
                    return new StaffAttendanceView();
                default:
                    return new StaffAttendanceView();
            }
        }

        private UserControl CreateBusinessView()
        {
            switch (Settings.Default.AccountRole)
            {
                case (int)UserRole.UserRole_Operator:
                    return new EnterpriseBusinessView();
                case (int)UserRole.UserRole_Staff:
                    return new StaffBusinessView();
                default:
                    return new StaffBusinessView();
            }
        }

        private UserControl CreateDomainView()
        {
            switch (Settings.Default.AccountRole)
            {
                case (int)UserRole.UserRole_Operator:
                    return new EnterpriseDomainView();
                case (int)UserRole.UserRole_Staff:
                    return new StaffDomainView();
                default:
                    return new StaffDomainView();
            }
        }

        /// <summary>
        /// The three login preferences are read before Reset and written back afterwards, so the
        /// login screen keeps auto-login and the remembered username while everything else returns
        /// to defaults.
        /// </summary>
        private void BtnLogout_Click(object sender, RoutedEventArgs e)
        {
            var autoLogin = Properties.Settings.Default.IsAutoLogin;
            var remeberUsername = Properties.Settings.Default.RemeberUsername;
            var username = Properties.Settings.Default.Username;

            // Sessions are closed before Reset so that teardown still runs against the signed-in
            // state.
            CloseAllRdpViews();
            // Reset returns every setting to its default, including the saved RDP machine id, the
            // role and the balance.
            Properties.Settings.Default.Reset();
            Properties.Settings.Default.IsAutoLogin = autoLogin;
            Properties.Settings.Default.RemeberUsername = remeberUsername;
            Properties.Settings.Default.Username = username;
            Properties.Settings.Default.Save();

            ShowLogin.Invoke();
        }

        private void BtnMyDevice_Click(object sender, RoutedEventArgs e) => View_MenuChanged(MenuType.MyDevices);
        private void BtnWalletBill_Click(object sender, RoutedEventArgs e) => View_MenuChanged(MenuType.Wallet);
        private void BtnConnLogs_Click(object sender, RoutedEventArgs e) => View_MenuChanged(MenuType.Logs);
        private void BtnSafeManage_Click(object sender, RoutedEventArgs e) => View_MenuChanged(MenuType.Security);
        private void BtnSetting_Click(object sender, RoutedEventArgs e) => View_MenuChanged(MenuType.Settings);
        private void BtnNotifications_Click(object sender, RoutedEventArgs e) => View_MenuChanged(MenuType.Notifications);
        private void BtnAttendance_Click(object sender, RoutedEventArgs e) => View_MenuChanged(MenuType.Attendance);
        private void BtnMonitor_Click(object sender, RoutedEventArgs e) => View_MenuChanged(MenuType.Monitor);
        private void BtnBusiness_Click(object sender, RoutedEventArgs e) => View_MenuChanged(MenuType.Business);
        private void BtnDomain_Click(object sender, RoutedEventArgs e) => View_MenuChanged(MenuType.Domain);
        private void BtnBanner_Click(object sender, RoutedEventArgs e) => View_MenuChanged(MenuType.Banner);

        /// <summary>
        /// The widths 72 and 280 must match those in SetRdpOnlyFullscreen, which restores the
        /// sidebar from the same flag.
        /// </summary>
        private void BtnToggleSidebar_Click(object sender, RoutedEventArgs e)
        {
            _sidebarCollapsed = !_sidebarCollapsed;
            if (_sidebarCollapsed)
            {
                SidebarFull.Visibility = Visibility.Collapsed;
                SidebarMini.Visibility = Visibility.Visible;
                ColSidebar.Width = new GridLength(72);

                var rightUri = new Uri("pack://application:,,,/Assets/Icons/rightarrow.png");
                ImgArrow.Source = new BitmapImage(rightUri);
            }
            else
            {
                SidebarMini.Visibility = Visibility.Collapsed;
                SidebarFull.Visibility = Visibility.Visible;
                ColSidebar.Width = new GridLength(280);

                var leftUri = new Uri("pack://application:,,,/Assets/Icons/leftarrow.png");
                ImgArrow.Source = new BitmapImage(leftUri);
            }
        }

        /// <summary>
        /// async void, so every exception has to be caught here. API errors are mapped from their
        /// status code, and anything else shows a generic error.
        /// </summary>
        private async void BtnCustomerService_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var url = await UserSrv.CustomerServiceUrlAsync();
                var processInfo = new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true,
                };
                Process.Start(processInfo);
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
        /// Shows a plain content view in place of any session while keeping the session views
        /// alive.
        /// </summary>
        private void ShowNormal(UserControl view)
        {
            if (view is IMenuChangeSource source)
            {
                // Removing before adding keeps a single handler if the same instance is passed
                // again.
                source.MenuChanged -= View_MenuChanged;
                source.MenuChanged += View_MenuChanged;
            }
            if (view is IPasswordChangeSource passwordSource)
            {
                passwordSource.PasswordChanged -= OnPasswordChanged;
                passwordSource.PasswordChanged += OnPasswordChanged;
            }

            NormalPresenter.Content = view;
            NormalPresenter.Visibility = Visibility.Visible;
            // Hidden keeps every session view in the presenter and laid out, so returning to a tab
            // does not rebuild it.
            RdpPresenter.Visibility = Visibility.Hidden;
            RdpTabHost.Visibility = Visibility.Collapsed;
            _rdpToolbarManager?.HideEmbedded();
            // Leaving a session clears the current id. The views themselves stay in _rdpViews and
            // keep their tabs.
            _currentRdpId = null;

            // Started without awaiting, so titles and connection states refresh in the background.
            ReloadMachinesToBarAsync();

            _activeTabId = TabHomeId;
            // The tab host ends visible, so the session tabs stay reachable from every normal
            // view.
            RdpTabHost.Visibility = Visibility.Visible;
            RenderRdpTabs();
        }

        /// <summary>
        /// async void entry point for showing one session. It returns early for a blank id (device
        /// view) or a detached id (its window is restored and brought forward). Otherwise it
        /// creates or reuses the view, shows it alone among the docked ones, and awaits the connect
        /// call.
        /// </summary>
        private async void ShowRdp(string machineId)
        {
            if (string.IsNullOrWhiteSpace(machineId))
            {
                ShowNormal(CreateDeviceView());
                return;
            }

            if (_detachedRdpWindows.TryGetValue(machineId, out var detachedWindow))
            {
                if (detachedWindow.WindowState == WindowState.Minimized)
                    detachedWindow.WindowState = WindowState.Normal;
                detachedWindow.Activate();
                return;
            }

            if (!_rdpViews.TryGetValue(machineId, out var rdpView))
            {
                // Each machine id gets one RDPView, reused on every later switch to that tab.
                rdpView = new RDPView(machineId);
                rdpView.MenuChanged -= View_MenuChanged;
                rdpView.MenuChanged += View_MenuChanged;
                rdpView.FullscreenChanged -= RdpView_FullscreenChanged;
                rdpView.FullscreenChanged += RdpView_FullscreenChanged;
                _rdpViews[machineId] = rdpView;
                // The new view starts Hidden so it doesn't flash before the loop below decides
                // which single docked view is visible.
                rdpView.Visibility = Visibility.Hidden;
                RdpPresenter.Children.Add(rdpView);
            }

            // Detached views are skipped because their visibility belongs to their own window.
            foreach (var kv in _rdpViews)
            {
                if (_detachedRdpWindows.ContainsKey(kv.Key))
                    continue;
                kv.Value.Visibility = Visibility.Hidden;
            }

            rdpView.Visibility = Visibility.Visible;
            NormalPresenter.Visibility = Visibility.Hidden;
            RdpPresenter.Visibility = Visibility.Visible;
            RdpTabHost.Visibility = Visibility.Visible;
            _currentRdpId = machineId;
            _activeTabId = machineId;

            RenderRdpTabs();
            // The toolbar is shown before connecting so its controls are available during the
            // connect attempt.
            ShowRdpToolbar(machineId, rdpView, isDetached: false);
            // Called on every switch to this tab, not only the first, so an already-open view is
            // asked to connect again.
            await rdpView.ConnectSelectedAsync();
            // Runs after the connect attempt so the connected or disconnected label reflects
            // RdpConnState's new value.
            ReloadMachinesToBarAsync();
        }

        /// <summary>
        /// Fetches the user's machines, keeps only running ones, and records their names as tab
        /// titles. The picker items are built with a connection label taken from RdpConnState.
        /// Titles of machines that are no longer running are not removed, so their tabs keep the
        /// last known name.
        /// </summary>
        private async Task ReloadMachinesToBarAsync()
        {
            try
            {
                var res = await MachineSrv.GetMyMachinesAsync();
                // A null response or a null Datas list both give an empty list, which leaves the
                // titles unchanged.
                var items = (res?.Datas ?? new List<MachineInfo>())
                    .Where(x => x.Status == (int)MachineStatus.Running)
                    .Select(x =>
                    {
                        var connected = telvolia.Helper.RdpConnState.IsConnected(x.MachineId);
                        return new MachinePickerItem
                        {
                            MachineId = x.MachineId,
                            Status = x.Status,
                            MachineName = x.MachineName,
                            MachineIp = x.MachineIp,
                            IsConnected = connected,
                            DisplayText = $"{x.MachineName} ({x.MachineIp}) · {(connected ? "已连接" : "未连接")}"
                        };
                    })
                    .ToList();

                // If two entries share a machine id, the later one's name wins.
                foreach (var item in items)
                    _rdpTabTitles[item.MachineId] = item.MachineName;

                RenderRdpTabs();
            }
            catch
            {
                // On any failure the tabs are still re-rendered, with whatever titles are already
                // stored.
                RenderRdpTabs();
            }
        }

        /// <summary>
        /// Rebuilds the whole strip on every call: the home chip first, then one chip per docked
        /// session in dictionary order. Chip state is never patched in place.
        /// </summary>
        private void RenderRdpTabs()
        {
            // Returns quietly if the named strip element does not exist yet.
            if (RdpTabStrip == null) return;
            RdpTabStrip.Children.Clear();

            RdpTabStrip.Children.Add(CreateTabChip(TabHomeId, "主页", closable: false, isActive: _activeTabId == TabHomeId));

            // Detached ids are filtered out below, so a session shows either as a tab or as a
            // window, never both.
            var ids = _rdpViews.Keys.ToList();
            foreach (var id in ids)
            {
                if (_detachedRdpWindows.ContainsKey(id))
                    continue;

                var title = _rdpTabTitles.TryGetValue(id, out var t) && !string.IsNullOrWhiteSpace(t) ? t : id;
                // Session chips get a fixed width of 160 so long names are cut with an ellipsis.
                // The home chip is sized to its content.
                RdpTabStrip.Children.Add(CreateTabChip(id, title, closable: true, isActive: _activeTabId == id, fixedWidth: 160));
            }
        }

        /// <summary>
        /// Builds one chip: a grid holding a slanted tab shape behind a three-column content row.
        /// The negative right and bottom margins let neighbouring chips overlap, and the z-index
        /// puts the active chip on top. Click, hover and close handlers capture this chip's id and
        /// isActive values, so changes only show after RenderRdpTabs rebuilds the strip.
        /// </summary>
        private UIElement CreateTabChip(string id, string title, bool closable, bool isActive, double? fixedWidth = null)
        {
            // New brushes are created for each chip. The active fill and text differ from the
            // normal ones, and the hover fill applies to inactive chips only.
            var brushActive = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
            var brushNormal = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF3F4F6"));
            var brushHover = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFE5E7EB"));
            var brushBorder = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFE5E7EB"));
            var brushTextActive = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF0F172A"));
            var brushTextNormal = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF334155"));

            var host = new Grid { Height = 28, Cursor = Cursors.Hand, Margin = new Thickness(0, 0, -10, -14), VerticalAlignment = VerticalAlignment.Center };
            if (fixedWidth.HasValue)
                host.Width = fixedWidth.Value;

            var tabBg = new System.Windows.Shapes.Path
            {
                Stroke = brushBorder,
                StrokeThickness = 1,
                Fill = isActive ? brushActive : brushNormal,
                SnapsToDevicePixels = true,
            };
            // The outline depends on the measured size, so it is rebuilt on each size change. Zero
            // sizes before the first layout are skipped.
            host.SizeChanged += (_, _) =>
            {
                if (host.ActualWidth > 0 && host.ActualHeight > 0)
                    tabBg.Data = CreateTabGeometry(host.ActualWidth, host.ActualHeight);
            };

            // 22-pixel side columns around a star title column. The home chip's placeholder fills
            // the right column, so titles centre the same way on every chip.
            var content = new Grid { Margin = new Thickness(16, 0, 16, 0), VerticalAlignment = VerticalAlignment.Center };
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(22) });
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            content.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(22) });

            var iconSlot = new Border { Width = 16, Height = 16, Background = System.Windows.Media.Brushes.Transparent };
            Grid.SetColumn(iconSlot, 0);
            content.Children.Add(iconSlot);

            var tb = new TextBlock
            {
                Text = title,
                FontSize = 12,
                TextTrimming = TextTrimming.CharacterEllipsis,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = isActive ? brushTextActive : brushTextNormal,
                FontWeight = isActive ? FontWeights.SemiBold : FontWeights.Normal
            };
            Grid.SetColumn(tb, 1);
            content.Children.Add(tb);

            if (closable)
            {
                var close = new Button
                {
                    Content = "✕",
                    Width = 16,
                    Height = 16,
                    Background = System.Windows.Media.Brushes.Transparent,
                    BorderThickness = new Thickness(0),
                    Padding = new Thickness(0),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Focusable = false,
                    Cursor = Cursors.Hand
                };
                close.Click += (s, e) =>
                {
                    // Marks the click handled so it stops routing to ancestors. Closing works the
                    // same whether or not this chip is the active one.
                    e.Handled = true;
                    CloseRdpTab(id);
                };
                Grid.SetColumn(close, 2);
                content.Children.Add(close);
            }
            else
            {
                var placeholder = new Border { Width = 22, Height = 22, Background = System.Windows.Media.Brushes.Transparent };
                Grid.SetColumn(placeholder, 2);
                content.Children.Add(placeholder);
            }

            host.Children.Add(tabBg);
            host.Children.Add(content);
            // The active chip is drawn above its neighbours so its shape covers their overlapping
            // edges.
            Panel.SetZIndex(host, isActive ? 10 : 1);

            host.MouseEnter += (_, _) => { if (!isActive) tabBg.Fill = brushHover; };
            host.MouseLeave += (_, _) => { if (!isActive) tabBg.Fill = brushNormal; };
            // Releasing the left button anywhere on the chip switches tabs. The home chip passes
            // TabHomeId.
            host.MouseLeftButtonUp += (_, _) => SwitchTab(id);
            return host;

            // A tab outline with slanted sides and rounded top corners. For w=160 and h=28 the
            // points run (12,28) to (10,10), arc to (20,0), along to (140,0), arc to (150,10),
            // down to (148,28), and back to (12,28). Freeze makes the geometry immutable before it
            // is handed to the Path.
            static System.Windows.Media.Geometry CreateTabGeometry(double w, double h)
            {
                var r = 10.0;
                var slant = 12.0;
                var g = new System.Windows.Media.StreamGeometry();
                using (var ctx = g.Open())
                {
                    ctx.BeginFigure(new System.Windows.Point(slant, h), isFilled: true, isClosed: true);
                    ctx.LineTo(new System.Windows.Point(r, r), isStroked: true, isSmoothJoin: false);
                    ctx.ArcTo(new System.Windows.Point(r + r, 0), new Size(r, r), 0, false, SweepDirection.Clockwise, isStroked: true, isSmoothJoin: false);
                    ctx.LineTo(new System.Windows.Point(w - (r + r), 0), isStroked: true, isSmoothJoin: false);
                    ctx.ArcTo(new System.Windows.Point(w - r, r), new Size(r, r), 0, false, SweepDirection.Clockwise, isStroked: true, isSmoothJoin: false);
                    ctx.LineTo(new System.Windows.Point(w - slant, h), isStroked: true, isSmoothJoin: false);
                    ctx.LineTo(new System.Windows.Point(slant, h), isStroked: true, isSmoothJoin: false);
                }
                g.Freeze();
                return g;
            }
        }

        /// <summary>
        /// The home tab opens the device list. A machine id is saved to settings first, because the
        /// RDP menu path reads the id back from RDPMachineId.
        /// </summary>
        private void SwitchTab(string tabId)
        {
            if (string.IsNullOrWhiteSpace(tabId))
                return;

            if (tabId == TabHomeId)
            {
                _activeTabId = TabHomeId;
                View_MenuChanged(MenuType.MyDevices);
                RenderRdpTabs();
                return;
            }

            Properties.Settings.Default.RDPMachineId = tabId;
            // Saved on each switch, so the last viewed session id outlives the process until
            // logout resets it.
            Properties.Settings.Default.Save();
            _activeTabId = tabId;
            View_MenuChanged(MenuType.RDP);
            RenderRdpTabs();
        }

        /// <summary>
        /// Ends one session whether it is docked or detached. It disconnects, clears the connection
        /// state, closes the toolbar and any window, and removes the view from every map. If the
        /// closed tab was active, it moves to another docked session or to home. A blank id or
        /// TabHomeId is ignored.
        /// </summary>
        private void CloseRdpTab(string machineId)
        {
            if (string.IsNullOrWhiteSpace(machineId))
                return;
            if (machineId == TabHomeId)
                return;

            if (_rdpViews.TryGetValue(machineId, out var rdpView))
            {
                // Exceptions are swallowed so the rest of the teardown always runs.
                try { rdpView.DisconnectSilently(); } catch { }
            }

            telvolia.Helper.RdpConnState.MarkDisconnected(machineId);

            _rdpToolbarManager?.Close(machineId);

            if (_detachedRdpWindows.TryGetValue(machineId, out var detachedWindow))
            {
                // The guard stops the window's Closing handler from running
                // CloseDetachedRdpFromWindow during this programmatic close.
                _closingDetachedWindows.Add(machineId);
                _rdpToolbarManager?.Close(machineId);
                // The view is taken out of the window before Close, so it is no longer the
                // window's content when the window shuts.
                DetachRdpViewFromWindow(detachedWindow, rdpView);
                try { detachedWindow.Close(); } catch { }
                _closingDetachedWindows.Remove(machineId);
                _detachedRdpWindows.Remove(machineId);
            }

            if (_rdpViews.TryGetValue(machineId, out var removing))
            {
                // Cleared so the exit-fullscreen button cannot keep pointing at a removed view.
                if (ReferenceEquals(_fullscreenRdpView, removing))
                    _fullscreenRdpView = null;
                removing.FullscreenChanged -= RdpView_FullscreenChanged;

                try { RdpPresenter.Children.Remove(removing); } catch { }
                _rdpViews.Remove(machineId);
            }

            RefreshExitFullscreenButton();

            _rdpTabTitles.Remove(machineId);

            // Both ids are checked, so the closed session counts as active whether it was the
            // highlighted tab or the docked one on screen.
            bool removingActive = _activeTabId == machineId || _currentRdpId == machineId;
            ReloadMachinesToBarAsync();

            if (!removingActive)
            {
                RenderRdpTabs();
                return;
            }

            // The last docked session in dictionary order takes over. With docked tabs A, B and C,
            // closing the active C opens B. Detached sessions are never picked.
            var next = _rdpViews.Keys.Where(x => !_detachedRdpWindows.ContainsKey(x)).LastOrDefault();
            if (!string.IsNullOrWhiteSpace(next))
            {
                _activeTabId = next;
                Properties.Settings.Default.RDPMachineId = next;
                Properties.Settings.Default.Save();
                // Goes through the RDP menu path, so ShowRdp runs and awaits the connect call on
                // the chosen view.
                View_MenuChanged(MenuType.RDP);
                RenderRdpTabs();
            }
            else
            {
                _currentRdpId = null;
                _activeTabId = TabHomeId;
                View_MenuChanged(MenuType.MyDevices);
                RenderRdpTabs();
            }
        }

        /// <summary>
        /// Public so other parts of the program can end a session. Unlike the chip's close button,
        /// it notifies RdpTabsChanged afterwards.
        /// </summary>
        public void CloseRdpTabFromChild(string machineId)
        {
            CloseRdpTab(machineId);
            RdpTabsChanged?.Invoke();
        }

        private void ShowRdpToolbar(string machineId, RDPView rdpView, bool isDetached)
        {
            if (string.IsNullOrWhiteSpace(machineId) || rdpView == null)
                return;

            // A detached view resolves to its own window. A docked or not-yet-attached view falls
            // back to this control's window, then to the application's main window. Without a
            // window, no toolbar is shown.
            var window = Window.GetWindow(rdpView) ?? Window.GetWindow(this) ?? System.Windows.Application.Current?.MainWindow;
            if (window == null)
                return;

            var name = _rdpTabTitles.TryGetValue(machineId, out var title) && !string.IsNullOrWhiteSpace(title) ? title : machineId;
            _rdpToolbarManager?.Show(machineId, name, window, rdpView, isDetached, rdpView.IsFullscreen);
        }

        /// <summary>
        /// async void, so every error is caught here. The confirmation dialog is owned by the
        /// detached window when there is one, so it appears over the session being rebooted.
        /// </summary>
        private async void RebootRdpTabFromToolbarAsync(string machineId)
        {
            if (string.IsNullOrWhiteSpace(machineId))
                return;

            Window owner = _detachedRdpWindows.TryGetValue(machineId, out var w) ? w : Window.GetWindow(this);
            var ok = MessageBox.Show(owner, "确定要重启这台设备吗？", "确认重启", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (ok != System.Windows.MessageBoxResult.Yes)
                return;

            try
            {
                // The session is closed before the reboot request. If the request then fails, the
                // tab stays closed and a warning is shown.
                CloseRdpTabFromChild(machineId);
                await MachineSrv.MachineRebootAsync(machineId);
                DialogHelper.Success("重启指令已发送");
            }
            catch (ApiException ex)
            {
                DialogHelper.Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch
            {
                DialogHelper.Error("操作失败");
            }
        }

        /// <summary>
        /// The new state is read back from the view after toggling and pushed to the toolbar.
        /// RdpView_FullscreenChanged may push it again when the view raises its event.
        /// </summary>
        private void ToggleRdpFullscreenFromToolbar(string machineId)
        {
            if (string.IsNullOrWhiteSpace(machineId))
                return;
            if (!_rdpViews.TryGetValue(machineId, out var rdpView))
                return;

            rdpView.ToggleFullscreenFromHost();
            _rdpToolbarManager?.SetFullscreen(machineId, rdpView.IsFullscreen);
        }

        /// <summary>
        /// Moves a docked session into its own window. An unknown id is ignored, and a session
        /// already detached only has its window activated. The view keeps its entry in _rdpViews,
        /// so it is still counted by HasRdpTab and closed by close-all.
        /// </summary>
        private void DetachRdpTab(string machineId)
        {
            if (string.IsNullOrWhiteSpace(machineId))
                return;
            if (!_rdpViews.TryGetValue(machineId, out var rdpView))
                return;

            if (_detachedRdpWindows.TryGetValue(machineId, out var existing))
            {
                existing.Activate();
                return;
            }

            // Fullscreen is left first, so the view does not enter its new window in fullscreen.
            rdpView.ExitFullscreenIfNeeded();

            // A docked view may be Hidden because another tab was active. It must be Visible
            // inside its own window.
            rdpView.Visibility = Visibility.Visible;
            try { RdpPresenter.Children.Remove(rdpView); } catch { }

            var title = _rdpTabTitles.TryGetValue(machineId, out var name) && !string.IsNullOrWhiteSpace(name) ? name : machineId;
            var owner = Window.GetWindow(this) ?? System.Windows.Application.Current?.MainWindow;
            var idx = _detachedWindowOffsetIndex++;
            // Cascades new windows by 36 pixels, repeating every eight detaches. The third detach
            // (idx 2) gets offset 72, so the window opens at the owner's left + 152 and top + 132.
            var offset = 36 * (idx % 8);
            var window = new Window
            {
                Title = title,
                Width = Math.Max(960, owner?.ActualWidth ?? 960),
                Height = Math.Max(640, owner?.ActualHeight ?? 640),
                MinWidth = 640,
                MinHeight = 420,
                Content = rdpView,
                WindowStartupLocation = owner != null ? WindowStartupLocation.Manual : WindowStartupLocation.CenterScreen
            };
            if (owner != null)
            {
                window.Left = owner.Left + 80 + offset;
                window.Top = owner.Top + 60 + offset;
            }

            _detachedRdpWindows[machineId] = window;
            // Runs only for a close this class did not start. Programmatic closes add the id to
            // the guard first, and then this handler returns.
            window.Closing += (_, e) =>
            {
                if (_closingDetachedWindows.Contains(machineId))
                    return;
                CloseDetachedRdpFromWindow(machineId, rdpView, window);
            };
            // Runs on every close path. It drops the toolbar, the guard entry and the window
            // entry, so a later detach of the same id starts clean.
            window.Closed += (_, _) =>
            {
                _rdpToolbarManager?.Close(machineId);
                _closingDetachedWindows.Remove(machineId);
                _detachedRdpWindows.Remove(machineId);
            };

            // The detached session no longer has a tab, so the home view takes its place if it was
            // active.
            if (_activeTabId == machineId)
            {
                _currentRdpId = null;
                _activeTabId = TabHomeId;
                View_MenuChanged(MenuType.MyDevices);
            }

            RenderRdpTabs();
            window.Show();
            // Deferred until the view has loaded in its new window.
            ShowRdpToolbarWhenLoaded(machineId, rdpView, isDetached: true);
        }

        /// <summary>
        /// Ignores ids that are unknown or not currently detached.
        /// </summary>
        private void ReattachRdpTabFromChild(string machineId)
        {
            if (string.IsNullOrWhiteSpace(machineId))
                return;
            if (!_rdpViews.TryGetValue(machineId, out var rdpView))
                return;
            if (!_detachedRdpWindows.TryGetValue(machineId, out var window))
                return;

            ReattachRdpTab(machineId, rdpView, window);
        }

        /// <summary>
        /// Moves a detached session back into the tab strip and makes it the active tab. The
        /// connection is kept: ShowRdp and its connect call are not used here. The id is saved to
        /// RDPMachineId, so a later RDP menu request opens this session.
        /// </summary>
        private void ReattachRdpTab(string machineId, RDPView rdpView, Window window)
        {
            if (string.IsNullOrWhiteSpace(machineId))
                return;

            if (rdpView == null || window == null)
                return;

            rdpView.ExitFullscreenIfNeeded();

            // Guarded so the window's Closing handler does not disconnect the session being
            // reattached.
            _closingDetachedWindows.Add(machineId);
            _rdpToolbarManager?.Close(machineId);
            DetachRdpViewFromWindow(window, rdpView);
            try { window.Close(); } catch { }
            _closingDetachedWindows.Remove(machineId);
            // Removed before the loop below, otherwise that loop would skip this view as still
            // detached.
            _detachedRdpWindows.Remove(machineId);

            // Only added when absent, because adding a view that already has a parent throws.
            if (!RdpPresenter.Children.Contains(rdpView))
                RdpPresenter.Children.Add(rdpView);
            foreach (var kv in _rdpViews)
            {
                if (_detachedRdpWindows.ContainsKey(kv.Key))
                    continue;
                kv.Value.Visibility = Visibility.Hidden;
            }

            rdpView.Visibility = Visibility.Visible;
            NormalPresenter.Visibility = Visibility.Hidden;
            RdpPresenter.Visibility = Visibility.Visible;
            RdpTabHost.Visibility = Visibility.Visible;
            _currentRdpId = machineId;
            _activeTabId = machineId;
            Properties.Settings.Default.RDPMachineId = machineId;
            Properties.Settings.Default.Save();
            RenderRdpTabs();
            RefreshExitFullscreenButton();
            ShowRdpToolbarWhenLoaded(machineId, rdpView, isDetached: false);
        }

        /// <summary>
        /// After a detach or reattach, the removal from the old parent raises the view's Unloaded
        /// later, which would close a toolbar hooked to it now. The toolbar is shown once the view
        /// has loaded in its new host, if it is still there and, docked, still the active tab.
        /// </summary>
        private void ShowRdpToolbarWhenLoaded(string machineId, RDPView rdpView, bool isDetached)
        {
            // Queued at Loaded priority, so it runs after the move's pending layout and loading
            // work has been processed.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The reference check also rejects a new view created for the same id after the
                // old one was closed.
                if (!_rdpViews.TryGetValue(machineId, out var current) || !ReferenceEquals(current, rdpView))
                    return;
                if (isDetached ? !_detachedRdpWindows.ContainsKey(machineId) : _activeTabId != machineId)
                    return;
                ShowRdpToolbar(machineId, rdpView, isDetached);
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Frees the view from its window whether the content is a panel holding it or the view
        /// itself. Content always ends null. A null window does nothing, and exceptions are
        /// swallowed.
        /// </summary>
        private void DetachRdpViewFromWindow(Window window, RDPView rdpView)
        {
            if (window == null)
                return;
            try
            {
                if (window.Content is Panel panel && rdpView != null)
                    panel.Children.Remove(rdpView);
                else if (ReferenceEquals(window.Content, rdpView))
                    window.Content = null;

                window.Content = null;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Teardown for a detached window closed by the user, called from its Closing handler. It
        /// disconnects, clears the connection state, and drops the session from every map before
        /// the window finishes closing. The tab and active ids fall back only if they pointed at
        /// this session, and RdpTabsChanged is raised at the end.
        /// </summary>
        private void CloseDetachedRdpFromWindow(string machineId, RDPView rdpView, Window window)
        {
            // Stays set until the window's Closed handler removes it, so no other close path
            // re-enters teardown in between.
            _closingDetachedWindows.Add(machineId);

            try { rdpView.DisconnectSilently(); } catch { }
            telvolia.Helper.RdpConnState.MarkDisconnected(machineId);

            if (ReferenceEquals(_fullscreenRdpView, rdpView))
                _fullscreenRdpView = null;
            rdpView.FullscreenChanged -= RdpView_FullscreenChanged;

            _rdpViews.Remove(machineId);
            _rdpTabTitles.Remove(machineId);
            _detachedRdpWindows.Remove(machineId);
            _rdpToolbarManager?.Close(machineId);
            DetachRdpViewFromWindow(window, rdpView);

            if (_currentRdpId == machineId)
                _currentRdpId = null;
            if (_activeTabId == machineId)
                _activeTabId = TabHomeId;

            RefreshExitFullscreenButton();
            ReloadMachinesToBarAsync();
            RenderRdpTabs();
            RdpTabsChanged?.Invoke();
        }

        /// <summary>
        /// Does nothing when no session is open. Otherwise every session, docked or detached, is
        /// closed and the device list is shown.
        /// </summary>
        private void BtnDisconnectAllTabs_Click(object sender, RoutedEventArgs e)
        {
            if (_rdpViews == null || _rdpViews.Count == 0)
                return;
            CloseAllRdpViews();
            _currentRdpId = null;
            _activeTabId = TabHomeId;
            View_MenuChanged(MenuType.MyDevices);
            RenderRdpTabs();
        }

        /// <summary>
        /// The toolbar is always told the new state. Only docked views are tracked for the exit
        /// button, because the button sits in this control and not in the detached windows.
        /// </summary>
        private void RdpView_FullscreenChanged(RDPView sender, bool isFullscreen)
        {
            if (sender != null)
                _rdpToolbarManager?.SetFullscreen(sender.MachineId, isFullscreen);

            if (sender != null && _detachedRdpWindows.ContainsKey(sender.MachineId))
            {
                if (ReferenceEquals(_fullscreenRdpView, sender))
                    _fullscreenRdpView = null;
                RefreshExitFullscreenButton();
                return;
            }

            // Leaving fullscreen clears the reference only when it is the tracked view, so another
            // view leaving fullscreen does not hide the button of the current one.
            if (isFullscreen) _fullscreenRdpView = sender;
            else if (ReferenceEquals(_fullscreenRdpView, sender)) _fullscreenRdpView = null;
            RefreshExitFullscreenButton();
        }

        private void RefreshExitFullscreenButton()
        {
            // Visible only while the tracked view still reports itself fullscreen.
            BtnExitFullscreen.Visibility = _fullscreenRdpView != null && _fullscreenRdpView.IsFullscreen
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        private void BtnExitFullscreen_Click(object sender, RoutedEventArgs e)
        {
            if (_fullscreenRdpView == null)
                return;

            _fullscreenRdpView.ExitFullscreenFromHost();

            // Queued so the view's exit work runs first. The user then returns to the device list
            // rather than to the session's tab.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _currentRdpId = null;
                _activeTabId = TabHomeId;
                View_MenuChanged(MenuType.MyDevices);
                RefreshExitFullscreenButton();
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Public switch for an RDP-only layout. When enabled, the sidebar and tabs are hidden and
        /// the sidebar column gets width 0. When disabled, the RDP layout and the sidebar come
        /// back, with widths that match BtnToggleSidebar_Click.
        /// </summary>
        public void SetRdpOnlyFullscreen(bool enabled)
        {
            if (enabled)
            {
                SidebarFull.Visibility = Visibility.Collapsed;
                SidebarMini.Visibility = Visibility.Collapsed;
                RdpTabHost.Visibility = Visibility.Collapsed;
                NormalPresenter.Visibility = Visibility.Collapsed;
                RdpPresenter.Visibility = Visibility.Visible;
                ColSidebar.Width = new GridLength(0);
                return;
            }

            // Turning the mode off always restores the session view, not the normal content view.
            NormalPresenter.Visibility = Visibility.Hidden;
            RdpPresenter.Visibility = Visibility.Visible;
            RdpTabHost.Visibility = Visibility.Visible;
            if (_sidebarCollapsed)
            {
                SidebarFull.Visibility = Visibility.Collapsed;
                SidebarMini.Visibility = Visibility.Visible;
                ColSidebar.Width = new GridLength(72);
            }
            else
            {
                SidebarMini.Visibility = Visibility.Collapsed;
                SidebarFull.Visibility = Visibility.Visible;
                ColSidebar.Width = new GridLength(280);
            }
        }

        /// <summary>
        /// True for docked and detached sessions alike, since both stay in _rdpViews until closed.
        /// </summary>
        public bool HasRdpTab(string machineId)
        {
            if (string.IsNullOrWhiteSpace(machineId))
                return false;
            return _rdpViews != null && _rdpViews.ContainsKey(machineId);
        }

        /// <summary>
        /// Ends every session. First each view is disconnected and unsubscribed, then every
        /// detached window is closed under the guard, then all maps, toolbars and presenter
        /// children are cleared.
        /// </summary>
        private void CloseAllRdpViews()
        {
            // The ToList copy is needed because a window's Closed handler removes its entry during
            // the second loop, which would break enumeration of the live dictionary.
            foreach (var kv in _rdpViews.ToList())
            {
                try { kv.Value.DisconnectSilently(); } catch { }
                kv.Value.FullscreenChanged -= RdpView_FullscreenChanged;
            }

            foreach (var kv in _detachedRdpWindows.ToList())
            {
                _closingDetachedWindows.Add(kv.Key);
                _rdpToolbarManager?.Close(kv.Key);
                // If the id has no view, rdpView stays null and the helper only clears the
                // window's content.
                _rdpViews.TryGetValue(kv.Key, out var rdpView);
                DetachRdpViewFromWindow(kv.Value, rdpView);
                try { kv.Value.Close(); } catch { }
                _closingDetachedWindows.Remove(kv.Key);
            }
            telvolia.Helper.RdpConnState.ClearAll();

            _fullscreenRdpView = null;
            RefreshExitFullscreenButton();

            _rdpViews.Clear();
            _detachedRdpWindows.Clear();
            _rdpToolbarManager?.CloseAll();
            _closingDetachedWindows.Clear();
            // Removes the docked views, which only ever live in this presenter.
            RdpPresenter.Children.Clear();
            _rdpTabTitles.Clear();
        }

        /// <summary>
        /// A password change from a child view logs the user out through the same path as the
        /// logout button. That handler does not use its arguments, so null is passed for both.
        /// </summary>
        private void OnPasswordChanged()
        {
            BtnLogout_Click(null, null);
        }
    }
}
