/*
 * Shows the notifications list ten items per page, with an All/Order filter, previous/next and
 * typed page navigation, mark-all-read and a detail overlay. Every navigation path first sets
 * _pageIndex (and, for tabs, _notifyType) and then calls LoadNotificationListAsync. That method
 * numbers itself, fetches one page, drops the answer if a newer load has started, and then fills
 * the count badges, the list, the page labels and the button states. _updatingPageUi is raised
 * whenever code writes the page text box, so the Enter handler ignores those writes. Clicking an
 * item marks it read on the server and then opens its details in the overlay.
 */
using telvolia.Constants;
using telvolia.Helper;
using telvolia.Services;
using telvolia.Services.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace telvolia.Views.Contents
{
    /// <summary>
    /// NotificationCenterView.xaml 的交互逻辑
    /// </summary>
    public partial class NotificationCenterView : UserControl
    {
        /// <summary>
        /// The last clicked notification, set and read only by NotifyItem_Click to fill the
        /// overlay.
        /// </summary>
        private NotificationInfo _notify;

        private List<NotificationInfo> _all = new List<NotificationInfo>();
        /// <summary>
        /// Filter sent with every request; only Tab_Checked changes it.
        /// </summary>
        private NotificationType _notifyType = NotificationType.All;
        /// <summary>
        /// Numbers each load, so when tab switches, paging clicks and mark-all-read arrive before
        /// the previous request has finished, only the latest load's answer is shown.
        /// </summary>
        private int _notifyLoadNo = 0;

        // 默认第一页 + 10条/页
        private int _pageIndex = 1;
        /// <summary>
        /// Used both as the request size and as the divisor in CalcTotalPages.
        /// </summary>
        private const int PageSize = 10;
        /// <summary>
        /// Recomputed after each successful load; starting at 1 keeps Next blocked until the first
        /// answer arrives.
        /// </summary>
        private int _totalPages = 1;
        /// <summary>
        /// True only while code writes the page text boxes.
        /// </summary>
        private bool _updatingPageUi = false;
        public NotificationCenterView()
        {
            InitializeComponent();
            this.Loaded += NotificationCenterView_Loaded;
        }

        private async void NotificationCenterView_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes the first load run once, because Loaded can fire again when the
            // control is re-added to the tree.
            this.Loaded -= NotificationCenterView_Loaded;
            await LoadNotificationListAsync();
        }

        private async Task LoadNotificationListAsync()
        {
            // Every call takes a new number, so a call that started later overwrites this one in
            // _notifyLoadNo.
            int loadNo = ++_notifyLoadNo;

            // Snapshot, because a Prev/Next click during the await can change _pageIndex.
            int pageIndex = _pageIndex; // 本次快照页码

            try
            {
                // 1. 调用接口：页码=_pageIndex，条数=10
                var resp = await NotificationSrv.GetNotificationListAsync(_notifyType, pageIndex, PageSize);
                // A newer load started during the await, so this answer is dropped without
                // touching the UI.
                if (loadNo != _notifyLoadNo) return;
                // A null response or null Datas is shown as an empty page.
                var list = resp?.Datas ?? new List<NotificationInfo>();

                // 2. 顶部数量角标：total/行数
                int total = resp?.Total ?? 0;
                AllNotifyCount.Text = total.ToString();
                // Counts Order items on this page only: a page holding 3 of them shows 3, whatever
                // the server total is.
                OrderNotifyCount.Text = list.Count(x => x.TypeEnum == NotificationType.Order).ToString();

                // 3. 渲染列表
                ItemsNotify.ItemsSource = list
                .OrderByDescending(x => x.CreateTime)
                .ToList();
                // 4. 更新分页总页码
                _totalPages = CalcTotalPages(total);
                // Keeps the index within 1.._totalPages after the total shrinks; for example,
                // requested page 5 with total 25 becomes 3.
                _pageIndex = Clamp(pageIndex, 1, _totalPages);

                _updatingPageUi = true;
                TextNotifyPageIndex.Text = _pageIndex.ToString();
                TextNotifyTotalPages.Text = _totalPages.ToString();
                _updatingPageUi = false;

                // 5. 上下页按钮状态
                BtnNotifyPrev.IsEnabled = _pageIndex > 1;
                // With a single page, both buttons end up disabled.
                BtnNotifyNext.IsEnabled = _pageIndex < _totalPages;

            }
            catch (ApiException apiEx)
            {
                // Status codes are mapped to a warning text; any other exception gets the generic
                // error. The list and badges keep their old values.
                DialogHelper.Warning(ErrorHandling.ApiMessage(apiEx.StatusCode));
            }
            catch
            {
                DialogHelper.Error("系统异常");
            }
        }
        // 角标点击：全部/订单切换 Radio选中时触发
        private async void Tab_Checked(object sender, RoutedEventArgs e)
        {
            // Checked fires only on the button that became checked, so exactly one branch applies;
            // each tab starts at page 1.
            if (TabAll.IsChecked.Value) _notifyType = NotificationType.All;
            else if (TabOrder.IsChecked.Value) _notifyType = NotificationType.Order;
            _pageIndex = 1;
            await LoadNotificationListAsync();
        }
        // 全部已读按钮
        private async void BtnMarkAllRead_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The current page is reloaded only after read-all succeeds, so the IsRead flags
                // shown come from the server.
                await NotificationSrv.NotificationReadAllAsync();
                await LoadNotificationListAsync();
            }
            catch (ApiException apiEx)
            {
                DialogHelper.Warning(ErrorHandling.ApiMessage(apiEx.StatusCode));
            }
            catch
            {
                DialogHelper.Error("系统异常");
            }
        }
        // 分页：计算总页数 向上取整
        private int CalcTotalPages(int total)
        {
            // Zero or a negative total still gives one page, so Clamp always gets min ≤ max.
            if (total <= 0) return 1;
            // For example, 21 items give 2.1, rounded up to 3 pages.
            return (int)Math.Ceiling(total / (double)PageSize);
        }

        /// <summary>
        /// The minimum is checked first, so it wins if a caller ever passes min &gt; max.
        /// </summary>
        private int Clamp(int value, int min, int max)
        {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }

        // 上一页：页码-1
        private async void BtnNotifyPrev_Click(object sender, RoutedEventArgs e)
        {
            // Repeats the button's enabled state, in case a click arrives before the state is
            // refreshed.
            if (_pageIndex <= 1) return;
            _pageIndex--;           // 仅改页码
            await LoadNotificationListAsync(); // 统一加载
        }

        // 下一页：页码+1
        private async void BtnNotifyNext_Click(object sender, RoutedEventArgs e)
        {
            if (_pageIndex >= _totalPages) return;
            _pageIndex++;           // 仅改页码
            await LoadNotificationListAsync(); // 统一加载
        }

        // 输入页码回车跳转，校验合法性
        private async void TxtNotifyPageIndex_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter navigates; other keys reach the text box.
            if (e.Key != Key.Return) return;
            e.Handled = true;                  // 吞掉回车

            if (_updatingPageUi) return;
            // 剩余：解析页码合法性 → 范围限制
            if (!int.TryParse(TextNotifyPageIndex.Text, out int pageIndex))
            {
                _updatingPageUi = true;
                // Runs for text that does not parse, for example an empty box or a number beyond
                // int range.
                TextNotifyPageIndex.Text = _pageIndex.ToString(); // 输入非法 → 恢复原样
                _updatingPageUi = false;
                return;
            }

            // 范围限制：1 ～ 总页数
            pageIndex = Clamp(pageIndex, 1, _totalPages);
            // For example, typing 0 with 3 pages loads page 1, and typing 99 loads page 3. The
            // text box is rewritten by the load.
            _pageIndex = pageIndex;
            await LoadNotificationListAsync();
        }
        // 只允许输入 0-9 数字；阻断字母、符号、空格
        private void PageIndex_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // e.Handled = true 直接拦截非法字符
            e.Handled = !Regex.IsMatch(e.Text, "^[0-9]+$");
        }

        // 只允许纯数字粘贴
        private void PageIndex_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // Non-text data such as files or images is refused outright.
            if (!e.DataObject.GetDataPresent(DataFormats.Text))
            {
                e.CancelCommand();
                return;
            }

            string? pasteData = e.DataObject.GetData(DataFormats.Text) as string;
            // 粘贴内容必须全部是数字，否则取消粘贴
            if (string.IsNullOrWhiteSpace(pasteData) || !Regex.IsMatch(pasteData, "^[0-9]+$"))
            {
                e.CancelCommand();
            }
        }

        //  关闭详情弹窗
        private void BtnCloseNotify_Click(object sender, RoutedEventArgs e)
        {
            // Hidden rather than Collapsed, so the overlay keeps its layout space.
            NotifyOverlay.Visibility = Visibility.Hidden;
        }

        // 点击单条通知
        private async void NotifyItem_Click(object sender, MouseButtonEventArgs e)
        {
            // 获取当前行绑定的对象
            if (sender is not FrameworkElement fe || fe.DataContext is not NotificationInfo item) return;
            this._notify = item;

            // 未读：调用标记已读
            if (!_notify.IsRead)
            {
                try
                {
                    // The local flag is set only after the server call succeeds, so a failure
                    // leaves the item unread but still opens the overlay.
                    await NotificationSrv.NotificatonReadAsync(_notify.NotificationNo);
                    item.IsRead = true;

                    // Refreshing the default view of the current list redraws the item so it shows
                    // its new read state.
                    var view = CollectionViewSource
                        .GetDefaultView(ItemsNotify.ItemsSource);
                    view?.Refresh();
                }
                catch (ApiException apiEx)
                {
                    DialogHelper.Warning(ErrorHandling.ApiMessage(apiEx.StatusCode));
                }
                catch
                {
                    DialogHelper.Error("系统异常");
                }
            }

            // 弹层展示详情
            TextNotifyOverlayTitle.Text = _notify.Title;
            TextNotifyOverlayTime.Text = _notify.TimeText;
            TextNotifyOverlayContent.Text = _notify.Content;
            // The overlay opens whether or not marking as read succeeded.
            NotifyOverlay.Visibility = Visibility.Visible;
        }


    }
}
