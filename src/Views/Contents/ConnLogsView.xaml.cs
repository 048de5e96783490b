/*
 * Shows a paged list of member action logs, filtered by action type, log level, search text and,
 * for operator accounts, a username. Each filter change, Enter in a search box, page button or
 * typed page number sets _pageIndex and then calls LoadActionLogAsync. That method reads every
 * filter from the controls and fetches one page of PageSize rows from LogSrv. It then rewrites the
 * list, the record count, the page fields and the button states. _logLoading drops calls made
 * while a load is running, and _updatingPageUi marks the moments the code itself writes the page
 * box.
 */
using telvolia.Constants;
using telvolia.Properties;
using telvolia.Services;
using telvolia.Services.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace telvolia.Views.Contents
{
    /// <summary>
    /// 连接日志视图
    /// </summary>
    public partial class ConnLogsView : UserControl
    {
        /// <summary>
        /// While set, LoadActionLogAsync returns at once: the request is dropped, not queued,
        /// though any _pageIndex change made by its caller stays.
        /// </summary>
        private bool _logLoading = false;

        /// <summary>
        /// Set only while the code writes TxtLogPageIndex, and TxtLogPageIndex_KeyDown returns
        /// early while it is set.
        /// </summary>
        private bool _updatingPageUi;

        public ConnLogsView()
        {
            InitializeComponent();
            this.Loaded += ConnLogsView_Loaded;
            this.SizeChanged += ConnLogsView_SizeChanged;
        }

        private void ConnLogsView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Example: an ActualHeight of 500 leaves 280 for the list; 350 would leave 130, which
            // the floor below raises to 180.
            int reserveHeight = 220; // 视图里除列表外的其他内容高度总和，查询条件等

            double available = ActualHeight - reserveHeight;
            if (available < 180) available = 180; // 最小高度

            LogListHost.MaxHeight = available;
        }

        /// <summary>
        /// 1-based current page. Callers set it before loading, and LoadActionLogAsync clamps it
        /// after each response.
        /// </summary>
        private int _pageIndex = 1;

        /// <summary>
        /// Page count from the last response, at least 1; the next button and the page box are
        /// limited by it.
        /// </summary>
        private int _totalPages = 1;

        private const int PageSize = 10;

        /// <summary>
        /// 动作日志
        /// </summary>
        /// <returns></returns>
        private async Task LoadActionLogAsync()
        {
            if (_logLoading) return;

            _logLoading = true;

            MemberActionType memberActionType = this.GetSelectedActionType();
            LogLevel logLevel = this.GetSelectedLogLevel();
            var searchContent = (TxtSearchLog.Text ?? "").Trim();
            var searchUserName = (TxtSearchLogUsername.Text ?? "").Trim();

            // Copies the page so the clamp below works on the page that was actually requested.
            int pageIndex = _pageIndex;

            try
            {
                var resp = await LogSrv.GetActionLogAsync(memberActionType, logLevel, searchContent, searchUserName, pageIndex, PageSize);
                // A null response counts as an empty page with a total of 0, which still gives one
                // page.
                var logs = resp?.Datas ?? new List<MemberActionLogInfo>();
                var total = resp?.Total ?? 0;

                ActionHistory.ItemsSource = logs;

                this.TextLogCount.Text = $"{total} 条记录";

                // Example: a total of 25 at 10 per page gives 3 pages, and a requested page 5 is
                // shown as 3.
                _totalPages = this.CalcTotalPages(total);
                _pageIndex = this.Clamp(pageIndex, 1, _totalPages);

                _updatingPageUi = true;

                TxtLogPageIndex.Text = _pageIndex.ToString();
                TextLogTotalPages.Text = _totalPages.ToString();

                _updatingPageUi = false;

                // The buttons are enabled from the clamped page, so on a single page both are
                // disabled.
                BtnLogPrev.IsEnabled = _pageIndex > 1;
                BtnLogNext.IsEnabled = _pageIndex < _totalPages;
            }
            catch (Exception ex)
            {
                // On failure the list, count and page fields keep their previous contents.
                Debug.WriteLine(ex);
            }
            finally
            {
                _logLoading = false;
            }
        }

        private async void ConnLogsView_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes so that a later Loaded event does not reset the filters and reload.
            this.Loaded -= ConnLogsView_Loaded;
            HandleSearchField();

            // Changing these selections can start loads through the selection handlers, and any
            // call made while one runs returns at the _logLoading check.
            CmbActionType.SelectedIndex = 0;

            CmbLogLevel.SelectedIndex = 0;

            await LoadActionLogAsync();
        }

        private void HandleSearchField()
        {
            // Only operators see the username search; for other roles the column and its spacer
            // collapse to width 0, but the hidden box's text is still sent.
            int role = Settings.Default.AccountRole;

            if (role == (int)UserRole.UserRole_Operator)
            {
                SearchLogUsername.Visibility = Visibility.Visible;
                GridColumnUsername.Width = new GridLength(2.4, GridUnitType.Star);

                GridColumnUsernameSpace.Width = new GridLength(14);
            }
            else
            {
                SearchLogUsername.Visibility = Visibility.Collapsed;
                GridColumnUsername.Width = new GridLength(0);
                GridColumnUsernameSpace.Width = new GridLength(0);
            }
        }

        private async void CmbActionType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _pageIndex = 1;
            
            await LoadActionLogAsync();
        }

        private MemberActionType GetSelectedActionType()
        {
            // The Tag is parsed as a long and cast to int, so a tag of "3" gives
            // (MemberActionType)3. No selection, no tag or an unparsable tag falls back to All.
            if (CmbActionType.SelectedItem is ComboBoxItem item && item.Tag != null)
            {
                string tagValue = item.Tag.ToString();
                if (long.TryParse(tagValue, out long val))
                {
                    if (val == (int)MemberActionType.All) // 全部
                        return MemberActionType.All;

                    return (MemberActionType)(int)val;
                }
            }

            return MemberActionType.All;
        }

        private void TxtSearchLog_TextChanged(object sender, TextChangedEventArgs e)
        {
            PhSearchLog.Visibility = string.IsNullOrWhiteSpace(TxtSearchLog.Text)
                                 ? Visibility.Visible
                                 : Visibility.Collapsed;
        }

        private async void TxtSearchLog_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter searches, and it restarts from page 1 because the result count may
            // change.
            if (e.Key != Key.Return) return;

            _pageIndex = 1;
            await LoadActionLogAsync();
        }

        private void TxtSearchLogUsername_TextChanged(object sender, TextChangedEventArgs e)
        {
            PhSearchLogUsername.Visibility = string.IsNullOrWhiteSpace(TxtSearchLogUsername.Text)
                                 ? Visibility.Visible
                                 : Visibility.Collapsed;
        }

        private async void TxtSearchLogUsername_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;

            _pageIndex = 1;
            await LoadActionLogAsync();
        }

        private int CalcTotalPages(int total)
        {
            // A zero or negative total still gives one page, so the later clamp never has a max
            // below its min.
            if (total <= 0) return 1;
            return (int)Math.Ceiling(total / (double)PageSize);
        }

        private int Clamp(int value, int min, int max)
        {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }

        private async void BtnLogPrev_Click(object sender, RoutedEventArgs e)
        {
            if (_pageIndex <= 1) return;
            _pageIndex--;
            await LoadActionLogAsync();
        }

        private async void BtnLogNext_Click(object sender, RoutedEventArgs e)
        {
            if (_pageIndex >= _totalPages) return;
            _pageIndex++;
            await LoadActionLogAsync();
        }

        private async void TxtLogPageIndex_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;

            // Marked handled before the guard, so Enter is consumed even when no load follows.
            e.Handled = true;

            if (_updatingPageUi) return;

            // Empty text or a number too large for int puts the current page back into the box.
            if (!int.TryParse(TxtLogPageIndex.Text, out int val))
            {
                _updatingPageUi = true;
                TxtLogPageIndex.Text = _pageIndex.ToString();
                _updatingPageUi = false;
                return;
            }

            // Example: with 3 pages, typing 9 loads page 3 and typing 0 loads page 1.
            val = Clamp(val, 1, _totalPages);
            _pageIndex = val;

            await LoadActionLogAsync();
        }

        /// <summary>
        /// Rejects any typed text that is not entirely ASCII digits; the paste handler below
        /// applies the same rule to the clipboard.
        /// </summary>
        private void PageIndex_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // 仅允许数字
            e.Handled = !Regex.IsMatch(e.Text, "^[0-9]+$");
        }

        private void PageIndex_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // 禁止粘贴非数字
            if (!e.DataObject.GetDataPresent(DataFormats.Text))
            {
                e.CancelCommand();
                return;
            }

            // Data that is not a string becomes null and is rejected along with blank text.
            string text = e.DataObject.GetData(DataFormats.Text) as string;
            if (string.IsNullOrWhiteSpace(text) || !Regex.IsMatch(text, "^[0-9]+$"))
            {
                e.CancelCommand();
            }
        }

        private async void CmbLogLevel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _pageIndex = 1;
            await LoadActionLogAsync();
        }

        private LogLevel GetSelectedLogLevel()
        {
            // Returns All if the combo box field is not yet assigned when this runs.
            if (this.CmbLogLevel == null) return LogLevel.All;

            if (CmbLogLevel.SelectedItem is ComboBoxItem item && item.Tag != null)
            {
                string tagValue = item.Tag.ToString();
                if (long.TryParse(tagValue, out long val))
                {
                    if (val == (int)LogLevel.All) // 全部
                        return LogLevel.All;
                    return (LogLevel)(int)val;
                }
            }
            return LogLevel.All;
        }
    }
}
