/*
 * Code-behind for a staff attendance screen with two parts: a month calendar that has clock-in,
 * clock-out, break and back-to-work buttons, and a paged log list filtered by a start and end
 * date. The constructor sets the calendar month and the default date range, then loads the month.
 * The Loaded handler runs the first log search once and hooks resizing. Calendar navigation moves
 * _currentDate and reloads, and each attendance action posts to AttendanceSrv and then reloads the
 * month so the button states follow the server's reported status. The counters _monthLoadNo and
 * _logSearchNo let only the newest async response reach the screen.
 */
using telvolia.Constants;
using telvolia.Helper;
using telvolia.Models;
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
    public partial class StaffAttendanceView : UserControl
    {
        // ================= 日历部分 =================
        private DateTime _currentDate;
        /// <summary>
        /// Reused for every month: LoadMonth clears and refills it, so the grid always shows 42
        /// cells.
        /// </summary>
        private List<DayModelItem> _daysList = new List<DayModelItem>();

        // ================= 日志列表部分 =================
        private bool _logLoaded = false;

        // 分页
        private const int PageSize = 10;
        /// <summary>
        /// True while the page textbox is written by code, so the Enter handler ignores those
        /// moments.
        /// </summary>
        private bool _updatingPageUi;

        /// <summary>
        /// 1-based page number sent with each log request; corrected after every response.
        /// </summary>
        private int _pageIndex = 1;
        /// <summary>
        /// Never below 1, because CalcTotalPages returns 1 for an empty result, so Clamp always has
        /// a valid upper bound.
        /// </summary>
        private int _totalPages = 1;
        // 请求序号：只显示最后一次月份加载和日志查询的结果
        private int _monthLoadNo;
        /// <summary>
        /// Each log search takes the next number, and a response is dropped if a newer search has
        /// started since.
        /// </summary>
        private int _logSearchNo;

        public StaffAttendanceView()
        {
            InitializeComponent();

            // 初始化日历
            _currentDate = DateTime.Today;

            // ✅ 日期默认：开始日期=今天，结束日期=明天
            DpStart.SelectedDate = _currentDate;
            DpEnd.SelectedDate = _currentDate.AddDays(1);

            // The month loads right away, while the log list waits for Loaded.
            LoadCurrentMonth();

            // 初始化日志列表
            Loaded += StaffAttendanceView_Loaded;
        }

        private async void StaffAttendanceView_Loaded(object sender, RoutedEventArgs e)
        {
            // Unhooking makes the first search run once even if the control is loaded again;
            // SizeChanged is only hooked from then on.
            Loaded -= StaffAttendanceView_Loaded;
            SizeChanged += StaffAttendanceView_SizeChanged;

            if (!_logLoaded)
            {
                // Set before the await so CmbAction_SelectionChanged can search from now on.
                _logLoaded = true;
                await SearchAttendanceLogAsync();
            }
        }

        private void StaffAttendanceView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateAttendanceLogListMaxHeight();
        }

        /// <summary>
        /// 让 DataGrid 最大高度随窗口高度变化，呈现绝佳视觉体验
        /// </summary>
        private void UpdateAttendanceLogListMaxHeight()
        {
            // Guards the case where the named element is not yet available.
            if (SvAttendanceLogList == null)
                return;

            //距离窗口的高度
            const int extraSpace= 250; 
            // 最小高度保护
            const double minHeight = 180;

            // For example, an ActualHeight of 600 gives 350, while 400 gives 150, which is raised
            // to 180. This sets Height, not MaxHeight.
            double maxHeight = ActualHeight - extraSpace;
            if (maxHeight < minHeight)
                maxHeight = minHeight;

            SvAttendanceLogList.Height = maxHeight;
        }

        #region ===================日历打卡部分===================
        // ---------------- Tab 切换 ----------------
        private void TabCalendar_Click(object sender, RoutedEventArgs e)
        {
            // The two tabs are kept exclusive by hand; each click handler sets both flags.
            TabCalendar.IsChecked = true;
            TabRecord.IsChecked = false;
            //日历
        }

        private void TabRecord_Click(object sender, RoutedEventArgs e)
        {
            TabCalendar.IsChecked = false;
            TabRecord.IsChecked = true;
            //记录

        }

        // ---------------- 日历相关 ----------------
        private void LoadCurrentMonth() => LoadMonth(_currentDate.Year, _currentDate.Month);

        public async void LoadMonth(int year, int month)
        {
            // Taken before the await so a slower, older response can be recognised and discarded.
            int loadNo = ++_monthLoadNo;
            try
            {
                //获取服务器数据
                var resp = await AttendanceSrv.GetAttendanceDailyAsync(int.Parse(_currentDate.ToString("yyyyMM")));
                // Rapid Prev/Next clicks start overlapping loads, and only the last one may update
                // the text, buttons and grid.
                if (loadNo != _monthLoadNo) return;
                // The requested month comes from _currentDate formatted as yyyyMM, while the grid
                // below is built from the year and month arguments. LoadCurrentMonth passes the
                // same month for both.
                TxtMonth.Text = _currentDate.ToString("yyyy MMM") + $" (所有时间均以GMT{resp.TimeZone}显示)";
                //处理
                HandleAttendanceActionBtn(resp.ActionEnum);
                this.TxtActionStatus.Text = "当前状态：" + resp.ActionStatusDesc;
                //渲染日历控件
                _daysList.Clear();
                var firstDay = new DateTime(year, month, 1);
                // Sunday is 0, so a month starting on a Wednesday gives 3, and the grid begins on
                // the Sunday three days earlier.
                int dayOfWeek = (int)firstDay.DayOfWeek;
                var startDate = firstDay.AddDays(-dayOfWeek);
                // 42 cells make six weeks of seven days. The largest lead-in (6) plus 31 days is
                // 37, so every month fits, padded with days from the neighbouring months.
                for (int i = 0; i < 42; i++)
                {
                    var cellDate = startDate.AddDays(i);
                    DayModelItem dayItem = new DayModelItem()
                    {
                        Date = cellDate,
                        IsCurrentMonth = cellDate.Month == month,
                        DailyInfo = resp.Datas.Where(x => x.WorkDate2 == cellDate.Date).FirstOrDefault()
                    };
                    _daysList.Add(dayItem);
                }

                CalendarItems.ItemsSource = _daysList;
                // ItemsSource is the same list instance each time, so Refresh makes the view read
                // the new contents.
                CalendarItems.Items.Refresh();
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

        private void PrevMonth_Click(object sender, RoutedEventArgs e)
        {
            _currentDate = _currentDate.AddMonths(-1);
            LoadCurrentMonth();
        }

        private void NextMonth_Click(object sender, RoutedEventArgs e)
        {
            _currentDate = _currentDate.AddMonths(1);
            LoadCurrentMonth();
        }

        private void Today_Click(object sender, RoutedEventArgs e)
        {
            _currentDate = DateTime.Today;
            LoadCurrentMonth();
        }

        private async void DayBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Border border &&
                border.DataContext is DayModelItem dayModel)
            {
                // Setting both pickers raises DateChanged twice, so extra searches run on top of
                // the explicit one below. DateChanged starts the new range at page 1, and only the
                // last search's answer is shown.
                DpStart.SelectedDate = dayModel.Date;
                // Start and end are the same day, so the search covers that whole day.
                DpEnd.SelectedDate = dayModel.Date;

                await SearchAttendanceLogAsync();
                // Arguments are null because TabRecord_Click uses neither.
                TabRecord_Click(null,null);
            }
        }
         
        private async Task HandleAttendanceAsync(int actionType,string successMessage)
        {
            try
            {
                // A null remark is sent as an empty string.
                await AttendanceSrv.AttendanceActionAsync(actionType, TxtActionRemark.Text??"");
                DialogHelper.Success(successMessage);
                // The month is reloaded so the server's new status updates the status text and
                // which buttons are enabled.
                LoadCurrentMonth();
            }
            catch(ApiException ex)
            {
                // Both catch blocks show a dialog and return, so callers carry on after a failed
                // action.
                DialogHelper.Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch
            {
                DialogHelper.Error("系统异常");
            }
        }

        private async void BtnActionWorkStart_Click(object sender, RoutedEventArgs e)
        {
            await HandleAttendanceAsync((int)AttendanceAction.WorkStart, "打卡上班");
        }

        private async void BtnActionWorkEnd_Click(object sender, RoutedEventArgs e)
        {
            await HandleAttendanceAsync((int)AttendanceAction.WorkEnd, "打卡下班");
        }

        private async void BtnActionBreak_Click(object sender, RoutedEventArgs e)
        {
            // A break needs a remark; with an empty box the click does nothing.
            if (String.IsNullOrEmpty(TxtActionRemark.Text))
                return;
            await HandleAttendanceAsync((int)AttendanceAction.Break, "休息离开");
            // This runs after failures too, because HandleAttendanceAsync catches its own errors.
            TxtActionRemark.Text = "";
        }

        private async void BtnActionBackToWork_Click(object sender, RoutedEventArgs e)
        {
            await HandleAttendanceAsync((int)AttendanceAction.BackToWork, "回到工作");
        }

        private void HandleAttendanceActionBtn(AttendanceAction nowAction)
        {
            // ✅ 全部默认禁用
            foreach (var btn in new[]
            {
                BtnActionWorkStart,
                BtnActionWorkEnd,
                BtnActionBreak,
                BtnActionBackToWork
            })
            {
                // Any status not handled below, such as All, leaves every action button disabled.
                btn.IsEnabled = false;
            }

            // ✅ 根据当前状态开放下一步操作
            switch (nowAction)
            {
                case AttendanceAction.WorkStart:
                    // 上班后 → 允许下班 / 外出
                    BtnActionWorkEnd.IsEnabled = true;
                    BtnActionBreak.IsEnabled = true;
                    break;

                case AttendanceAction.WorkEnd:
                    // 下班后 → 只能重新上班
                    BtnActionWorkStart.IsEnabled = true;
                    break;

                case AttendanceAction.Break:
                    // 外出中 → 只能回到工作
                    BtnActionBackToWork.IsEnabled = true;
                    break;

                case AttendanceAction.BackToWork:
                    // 回到工作 → 允许下班 / 外出
                    BtnActionWorkEnd.IsEnabled = true;
                    BtnActionBreak.IsEnabled = true;
                    break;
            }
        }

        private void TxtActionRemark_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The placeholder shows only while the remark is empty or whitespace.
            PhActionRemark.Visibility = string.IsNullOrWhiteSpace(TxtActionRemark.Text) ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        #region ===================记录打卡部分===================

        /// <summary>
        /// 查询考勤日志
        /// </summary>
        private async Task SearchAttendanceLogAsync()
        {
            var startDate = DpStart.SelectedDate;
            var endDate = DpEnd.SelectedDate;

            if (startDate == null || endDate == null) return;

            // 设置查询服务器的时间
            long startTime = new DateTimeOffset(startDate.Value.Date).ToUnixTimeMilliseconds();
            // The end bound is the last second of the end day. A single-day range runs from
            // 00:00:00 to 23:59:59, both taken at the machine's local offset.
            long endTime = new DateTimeOffset(endDate.Value.Date.AddDays(1).AddSeconds(-1)).ToUnixTimeMilliseconds();
            // A start after the end returns silently, leaving the current list as it is.
            if (startTime > endTime) return;

            // 组装出合格的筛选条件请求对象
            var req = new AttendanceLogReq()
            {
                Action = (int)AttendanceAction.All, // 框里面已经没有筛选类型了
                Username = "", // 员工不需要输入姓名来搜索
                StartTime = startTime,
                EndTime = endTime,
                PageIndex = _pageIndex,
                PageSize = PageSize
            };
        
            // Captured before the await, because paging handlers may change _pageIndex while the
            // request is in flight.
            int currentPageIndex = _pageIndex;
            int searchNo = ++_logSearchNo;
            try
            {
                var resp = await AttendanceSrv.GetAttendanceLogAsync(req);
                // Overlapping searches, from paging or from the pickers firing twice, show only
                // the newest answer.
                if (searchNo != _logSearchNo) return;
                List<AttendanceLogInfo> list = resp.Datas;
                int totalCount = resp.Total;
                AttendanceLogList.ItemsSource = list;
                AttendanceLogList.Items.Refresh();

                // 计算新的总页数（防止后端返回的 total 发生变化，导致总页数不对）
                _totalPages = CalcTotalPages(totalCount);
                // 修正当前页码，万一当前选了第100页但数据少了就回到最大页
                _pageIndex = Clamp(currentPageIndex, 1, _totalPages);

                // 更新界面UI
                _updatingPageUi = true;
                // Flagged so the programmatic text change is not taken as user input.
                TxtAttendanceLogPageIndex.Text = _pageIndex.ToString();
                TextAttendanceLogTotalPages.Text = _totalPages.ToString();
                _updatingPageUi = false;

                // 按钮状态
                BtnAttendanceLogPrev.IsEnabled = _pageIndex > 1;
                BtnAttendanceLogNext.IsEnabled = _pageIndex < _totalPages;

                // The height is recomputed because new rows may change the layout.
                UpdateAttendanceLogListMaxHeight();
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

        // 操作类型改变 → 自动搜索
        private async void CmbAction_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection events raised while XAML initialises would otherwise query before the
            // first load.
            if (!_logLoaded) return; // 必须等组件加载完成
            await SearchAttendanceLogAsync();
        }

        // ================= 分页事件 =================
        private async void BtnAttendanceLogPrev_Click(object sender, RoutedEventArgs e)
        {
            // These guards repeat the disabled state of the button in case the click arrives
            // anyway.
            if (_pageIndex <= 1)
                return;

            _pageIndex--;
            await SearchAttendanceLogAsync();
        }

        private async void BtnAttendanceLogNext_Click(object sender, RoutedEventArgs e)
        {
            if (_pageIndex >= _totalPages)
                return;

            _pageIndex++;
            await SearchAttendanceLogAsync();
        }

        /// <summary>
        /// 按回车跳转页码
        /// </summary>
        private async void TxtAttendanceLogPageIndex_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter)
                return;

            // Marked handled so Enter does not travel further once it is meant as a page jump.
            e.Handled = true;

            if (_updatingPageUi)
                return;

            // Empty text also fails to parse and restores the current page number.
            if (!int.TryParse(TxtAttendanceLogPageIndex.Text, out int page))
            {
                // 非数字 → 恢复原值
                _updatingPageUi = true;
                TxtAttendanceLogPageIndex.Text = _pageIndex.ToString();
                _updatingPageUi = false;
                return;
            }

            // For example, 0 becomes 1, and 99 with 3 total pages becomes 3.
            page = Clamp(page, 1, _totalPages);
            _pageIndex = page;
            await SearchAttendanceLogAsync();
        }

        // ================= 日期筛选 =================
        private async void DateChanged(object sender, SelectionChangedEventArgs e)
        {
            // A new date range always restarts at the first page.
            _pageIndex = 1;
            await SearchAttendanceLogAsync();
        }

        /// <summary>
        /// 快捷日期筛选：今天 / 昨天 / 本周 / 上周（周一到周日）
        /// </summary>
        private void BtnDateFilter_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn)
                return;

            // The shortcut type is read from the button's Tag, and unknown or missing tags do
            // nothing.
            string? type = btn.Tag as string;
            if (string.IsNullOrEmpty(type))
                return;

            DateTime today = DateTime.Today;
            DateTime start;
            DateTime end;

            switch (type)
            {
                case "Today":
                    start = today;
                    end = today;
                    break;

                case "Yesterday":
                    start = today.AddDays(-1);
                    end = today.AddDays(-1);
                    break;

                case "ThisWeek":
                    // 本周：周一 ~ 周日
                    start = GetWeekStart(today);
                    end = start.AddDays(6);
                    break;

                case "LastWeek":
                    // 上周：上周一 ~ 上周日
                    start = GetWeekStart(today).AddDays(-7);
                    end = start.AddDays(6);
                    break;

                default:
                    return;
            }

            // Only the pickers are set here, and no search is started directly; the log list
            // updates through the pickers' change handling.
            DpStart.SelectedDate = start;
            DpEnd.SelectedDate = end;
        }

        /// <summary>
        /// 根据指定日期，获取该周【周一】
        /// 支持：中国 / 周日为每周第一天
        /// </summary>
        private DateTime GetWeekStart(DateTime date)
        {
            // 周一 = 1, 周日 = 0
            int diff = (7 + (int)date.DayOfWeek - 1) % 7;
            // Sunday (0) gives (7+0-1)%7 = 6, so the result steps back to Monday. Wednesday gives
            // 2 and Monday gives 0. Date strips any time part.
            return date.AddDays(-diff).Date;
        }

        // ================= 工具方法 =================
        private int CalcTotalPages(int total)
        {
            // Zero or negative totals count as one page, so the page display never shows 0 pages.
            if (total <= 0)
                return 1;

            // For example, 21 records give 2.1, which rounds up to 3 pages of 10.
            return (int)Math.Ceiling(total / (double)PageSize);
        }

        private int Clamp(int value, int min, int max)
        {
            // This assumes min <= max, which holds here because max is a page count of at least 1.
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }


        /// <summary>
        /// 仅允许输入数字
        /// </summary>
        private void PageIndex_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed text made of anything other than digits is swallowed, so only digits reach the
            // page box.
            e.Handled = !Regex.IsMatch(e.Text, "^[0-9]+$");
        }

        /// <summary>
        /// 禁止粘贴非数字
        /// </summary>
        private void PageIndex_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // Non-text data, such as files or images, is refused outright.
            if (!e.DataObject.GetDataPresent(DataFormats.Text))
            {
                e.CancelCommand();
                return;
            }

            string? text = e.DataObject.GetData(DataFormats.Text) as string;
            // Pasted text must be all digits; whitespace, signs or mixed text cancel the paste
            // entirely.
            if (string.IsNullOrWhiteSpace(text) ||
                !Regex.IsMatch(text, "^[0-9]+$"))
            {
                e.CancelCommand();
            }
        }

        #endregion
    }
}
