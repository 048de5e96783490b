/*
 * Shows staff attendance in three tabs: a month calendar of who worked each day, a paged and
 * filtered attendance log, and a monthly report grid. The Loaded handler runs the first calendar
 * load, log search and report fetch; until then the log and report flags keep the combo-box
 * handlers from searching. Clicking an employee in the calendar fills the log filters with that
 * name and day and switches to the log tab. Calendar loads and log searches are numbered, so a
 * reply that arrives after a newer request is dropped. The report is fetched once per month and
 * kept in memory, so switching between total, break and work hours only rebuilds the grid.
 */
using telvolia.Constants;
using telvolia.Helper;
using telvolia.Services;
using telvolia.Services.Models;
using telvolia.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace telvolia.Views.Contents
{
    public partial class EnterpriseAttendanceView : UserControl
    {
        /// <summary>
        /// Month shown by the calendar; only its year and month are used, and the previous and next
        /// buttons move it by one month.
        /// </summary>
        DateTime _currentDate;
        /// <summary>
        /// Year, month and day count of the report data last received, set only after a successful
        /// fetch, so re-rendering by mode builds day columns for the data's month rather than the
        /// combo-box selection.
        /// </summary>
        int _reportYear;
        int _reportMonth;
        int _reportDaysInMonth;
        /// <summary>
        /// Set just before the first log search and the first report fetch; the combo-box handlers
        /// return early until then, so selection changes before the first load, such as the
        /// defaults set in the constructor, start no search.
        /// </summary>
        bool _logLoaded;
        bool _reportLoaded;
        /// <summary>
        /// Sent as the request page size and used by CalcTotalPages, so both sides count pages the
        /// same way.
        /// </summary>
        const int PageSize = 10;
        /// <summary>
        /// True while code writes the page text box, so the Return handler ignores that moment.
        /// </summary>
        bool _updatingPageUi;

        List<string> _reportHeader = new List<string>();
        List<AttendanceReportBody> _reportBody = new List<AttendanceReportBody>();
        List<AttendanceReportInfo> _reportList = new List<AttendanceReportInfo>();
        /// <summary>
        /// One-based page of the log; _totalPages is never below 1, so clamping to it always has a
        /// valid range.
        /// </summary>
        int _pageIndex = 1;
        int _totalPages = 1;
        // Numbers each month load and log search, so only the latest answer is shown.
        int _monthLoadNo;
        int _logSearchNo;

        public EnterpriseAttendanceView()
        {
            InitializeComponent();
            _currentDate = DateTime.Today;
            DpStart.SelectedDate = _currentDate;
            // Searches cover whole days, so this default range spans today and tomorrow.
            DpEnd.SelectedDate = _currentDate.AddDays(1);

            // The current year and the nine before it, newest first, so index 0 is the current
            // year.
            CmbReportYear.ItemsSource = Enumerable.Range(DateTime.Now.Year - 9, 10).Reverse();
            CmbReportYear.SelectedIndex = 0;
            CmbReportMonth.ItemsSource = Enumerable.Range(1, 12);
            // The list starts at 1, so the month's index is one less than the month.
            CmbReportMonth.SelectedIndex = DateTime.Now.Month - 1;

            this.Loaded += EnterpriseAttendanceView_Loaded;
        }
        async void EnterpriseAttendanceView_Loaded(object sender, RoutedEventArgs e)
        {
            // Unhooked so the first loading runs once even if WPF raises Loaded again; SizeChanged
            // is hooked only now, once the control has a size.
            this.Loaded -= EnterpriseAttendanceView_Loaded;
            this.SizeChanged += EnterpriseAttendanceView_SizeChanged;

            // Not awaited, so the calendar load runs alongside the log search and report fetch
            // that follow.
            LoadCurrentMonth();

            if (!_logLoaded)
            {
                _logLoaded = true;
                await SearchAttendanceLogAsync();
            }

            if (!_reportLoaded)
            {
                _reportLoaded = true;
                await SearchAttendanceReportAsync();
            }
        }

        void EnterpriseAttendanceView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateAttendanceLogListMaxHeight();
            UpdateAttendanceReportListMaxHeight();
        }

        void UpdateAttendanceLogListMaxHeight()
        {
            if (SvAttendanceLogList == null) return;

            // Height left for the log list after the fixed space; for an ActualHeight of 600 it
            // gets 350, and for 400 the 150 is raised to the 180 minimum.
            int headerFooterSpace = 250;
            double minHeight = 180;

            double h = this.ActualHeight - headerFooterSpace;
            if (h < minHeight) h = minHeight;

            SvAttendanceLogList.Height = h;
        }

        void UpdateAttendanceReportListMaxHeight()
        {
            if (SvAttendanceReportList == null) return;

            // Same sizing as the log list, with 260 reserved instead of 250.
            int headerFooterSpace = 260;
            double minHeight = 180;

            double h = this.ActualHeight - headerFooterSpace;
            if (h < minHeight) h = minHeight;

            SvAttendanceReportList.Height = h;
        }

        /// <summary>
        /// The three tab handlers keep exactly one tab toggle checked by setting all three.
        /// </summary>
        void TabCalendar_Click(object sender, RoutedEventArgs e)
        {
            TabCalendar.IsChecked = true;
            TabRecord.IsChecked = false;
            TabReport.IsChecked = false;
        }

        void TabRecord_Click(object sender, RoutedEventArgs e)
        {
            TabCalendar.IsChecked = false;
            TabRecord.IsChecked = true;
            TabReport.IsChecked = false;
        }

        void TabReport_Click(object sender, RoutedEventArgs e)
        {
            TabCalendar.IsChecked = false;
            TabRecord.IsChecked = false;
            TabReport.IsChecked = true;
        }

        void LoadCurrentMonth()
        {
            LoadMonth(_currentDate.Year, _currentDate.Month);
        }

        List<DayModelItem> _daysList = new List<DayModelItem>();

        /// <summary>
        /// The request and title come from _currentDate while the grid uses year and month; callers
        /// here pass _currentDate's own year and month, so they agree.
        /// </summary>
        public async void LoadMonth(int year, int month)
        {
            // Takes a new load number; after the await, a reply whose number is no longer the
            // latest is dropped.
            int loadNo = ++_monthLoadNo;
            try
            {
                // The month key is the four-digit year followed by the two-digit month, read as an
                // integer.
                var data = await AttendanceSrv.GetAttendanceDashboardAsync(int.Parse(_currentDate.ToString("yyyyMM")));
                if (loadNo != _monthLoadNo) return;
                TxtMonth.Text = _currentDate.ToString("yyyy MMM") + " (所有时间均以GMT" + data.TimeZone + "显示)";
                // Entries sharing a date are merged into one list of employees for that day.
                var groupDict = data.Datas
            .GroupBy(x => x.WorkDate2.Date)
            .ToDictionary(
                g => g.Key,
                g => g.SelectMany(x => x.Employees).ToList()
            );

                _daysList.Clear();

                // The grid begins on the Sunday on or before the first of the month; DayOfWeek
                // counts Sunday as 0, so a month starting on a Wednesday (3) begins three days
                // earlier.
                var firstDay = new DateTime(year, month, 1);
                int dayOfWeek = (int)firstDay.DayOfWeek;
                var startDate = firstDay.AddDays(-dayOfWeek);


                // 42 cells are six weeks of seven days, enough for any month; days outside the
                // month are marked so the view can tell them apart.
                for (int i = 0; i < 42; i++)
                {
                    var cellDate = startDate.AddDays(i);

                    // 判断是否是当前月份
                    var dayItem = new DayModelItem
                    {
                        Date = cellDate,
                        IsCurrentMonth = (cellDate.Month == month),

                        // 根据日期拿人员数据
                        Employees = groupDict.TryGetValue(cellDate.Date, out var list) ? list : new List<AttendanceDashboardEmployeeInfo>()
                    };

                    _daysList.Add(dayItem);
                }

                CalendarItems.ItemsSource = _daysList;
                // The same list object is reassigned each time, so an explicit refresh is needed
                // to redraw it.
                CalendarItems.Items.Refresh();
            }
            catch (ApiException ex)
            {
                // API errors show a message for their status code; any other failure shows a
                // generic error.
                DialogHelper.Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch
            {
                DialogHelper.Error("系统异常");
            }
        }

        void PrevMonth_Click(object sender, RoutedEventArgs e)
        {
            // AddMonths moves the day back when the target month is shorter, which does not matter
            // since only year and month are read.
            _currentDate = _currentDate.AddMonths(-1);
            LoadCurrentMonth();
        }

        void NextMonth_Click(object sender, RoutedEventArgs e)
        {
            _currentDate = _currentDate.AddMonths(1);
            LoadCurrentMonth();
        }

        void Today_Click(object sender, RoutedEventArgs e)
        {
            _currentDate = DateTime.Today;
            LoadCurrentMonth();
        }

        /// <summary>
        /// The button's DataContext is the employee and its CommandParameter the calendar day;
        /// start and end are both set to that day, so the log shows a single day.
        /// </summary>
        async void BtnSearchEmployee_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn)
            {
                var emp = btn.DataContext as AttendanceDashboardEmployeeInfo;
                if (emp != null)
                {
                    var day = btn.CommandParameter as DayModelItem;
                    // With no day, both pickers are cleared and the search below returns without
                    // sending anything.
                    var date = day?.Date;

                    TxtSearchUsername.Text = emp.Username;
                    DpStart.SelectedDate = date;
                    DpEnd.SelectedDate = date;

                    _pageIndex = 1;
                    await SearchAttendanceLogAsync();
                    TabRecord_Click(null, null);
                }
            }
        }

        void TxtSearchUsername_TextChanged(object sender, TextChangedEventArgs e)
        {
            PhSearchUsername.Visibility = string.IsNullOrWhiteSpace(TxtSearchUsername.Text) ? Visibility.Visible : Visibility.Collapsed;
        }

        async void TxtSearchUsername_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;

            _pageIndex = 1;
            await SearchAttendanceLogAsync();
        }

        async Task SearchAttendanceLogAsync()
        {
            var startDate = DpStart.SelectedDate;
            var endDate = DpEnd.SelectedDate;

            if (startDate == null || endDate == null) return;

            // Start is local midnight of the start date and end is 23:59:59 of the end date, both
            // in Unix milliseconds; a one-day range spans 86,399,000 ms.
            long startTimeMs = new DateTimeOffset(startDate.Value.Date).ToUnixTimeMilliseconds();
            long endTimeMs = new DateTimeOffset(endDate.Value.Date.AddDays(1).AddSeconds(-1)).ToUnixTimeMilliseconds();
            // A start after the end sends nothing and leaves the current list as it is.
            if (startTimeMs > endTimeMs) return;

            var req = new AttendanceLogReq
            {
                Action = GetSelectedAction(),
                Username = (TxtSearchUsername.Text ?? "").Trim(),
                StartTime = startTimeMs,
                EndTime = endTimeMs,
                PageIndex = _pageIndex,
                PageSize = PageSize
            };

            // The requested page is kept here because handlers can change _pageIndex while the
            // request is awaited.
            int requestPageIndex = _pageIndex;
            int searchNo = ++_logSearchNo;

            try
            {
                var resp = await AttendanceSrv.GetAttendanceLogAsync(req);
                if (searchNo != _logSearchNo) return;
                var datas = resp.Datas;
                int total = resp.Total;

                AttendanceLogList.ItemsSource = datas;

                AttendanceLogList.Items.Refresh();

                _totalPages = CalcTotalPages(total);

                // The requested page is clamped to the new page count, because the records can
                // shrink between requests (a filter change starts again at page 1). For example,
                // asking for page 4 when only 2 pages come back shows page 2.
                _pageIndex = Clamp(requestPageIndex, 1, _totalPages);
                // The flag brackets these writes so the page box's Return handler ignores them.
                _updatingPageUi = true;
                TxtAttendanceLogPageIndex.Text = _pageIndex.ToString();
                TextAttendanceLogTotalPages.Text = _totalPages.ToString();
                _updatingPageUi = false;

                // Prev and Next are enabled only when a page exists on that side.
                BtnAttendanceLogPrev.IsEnabled = _pageIndex > 1;
                BtnAttendanceLogNext.IsEnabled = _pageIndex < _totalPages;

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


        int GetSelectedAction()
        {
            // Falls back to All (-1) when nothing is selected or the Tag is not a number.
            if (CmbAction?.SelectedItem is ComboBoxItem item)
            {
                if (int.TryParse(item.Tag?.ToString(), out var v))
                    return v;
            }
            return (int)AttendanceAction.All;
        }

        async void CmbAction_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes before the first load, such as the XAML default, start no search.
            if (!_logLoaded) return;
            _pageIndex = 1;
            await SearchAttendanceLogAsync();
        }

        async void BtnAttendanceLogPrev_Click(object sender, RoutedEventArgs e)
        {
            // Prev and Next stop at the bounds, so _pageIndex stays within 1 to _totalPages.
            if (_pageIndex <= 1) return;

            _pageIndex--;

            await SearchAttendanceLogAsync();
        }

        async void BtnAttendanceLogNext_Click(object sender, RoutedEventArgs e)
        {
            if (_pageIndex >= _totalPages) return;

            _pageIndex++;

            await SearchAttendanceLogAsync();
        }

        async void TxtAttendanceLogPageIndex_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;

            // Marked handled so Return goes no further, whether or not a search follows.
            e.Handled = true;

            if (_updatingPageUi) return;

            // Text that is not a number, such as an empty box, is replaced with the current page
            // and nothing is searched.
            if (!int.TryParse(TxtAttendanceLogPageIndex.Text, out var target))
            {

                _updatingPageUi = true;
                TxtAttendanceLogPageIndex.Text = _pageIndex.ToString();
                _updatingPageUi = false;
                return;
            }

            // Out-of-range pages are pulled in, so 99 with 5 pages asks for page 5; the reply is
            // clamped again against the new page count.
            target = Clamp(target, 1, _totalPages);

            _pageIndex = target;

            await SearchAttendanceLogAsync();
        }

        async void DateChanged(object sender, SelectionChangedEventArgs e)
        {
            _pageIndex = 1;
            await SearchAttendanceLogAsync();
        }

        /// <summary>
        /// Quick filters only set the two pickers; this method starts no search itself.
        /// </summary>
        void BtnDateFilter_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn && btn.Tag is string tag)
            {
                var today = DateTime.Today;

                DateTime startDate;
                DateTime endDate;

                switch (tag)
                {
                    case "Today":
                        startDate = today;
                        endDate = today;
                        break;

                    case "Yesterday":
                        startDate = today.AddDays(-1);
                        endDate = today.AddDays(-1);
                        break;

                    // Weeks run Monday to Sunday, so ThisWeek ends six days after its Monday.
                    case "ThisWeek":
                        startDate = GetWeekStart(today);
                        endDate = startDate.AddDays(6);
                        break;
                    case "LastWeek":
                        var thisWeekStart = GetWeekStart(today);
                        startDate = thisWeekStart.AddDays(-7);
                        endDate = startDate.AddDays(6);
                        break;
                    default:
                        return;
                }

                DpStart.SelectedDate = startDate;
                DpEnd.SelectedDate = endDate;
            }
        }

        DateTime GetWeekStart(DateTime date)
        {
            // Days since the most recent Monday: Sunday gives (7 + (0 - 1)) % 7 = 6, Wednesday
            // gives (7 + 2) % 7 = 2, Monday gives 0.
            int daysToSubtract = ((7 + ((int)date.DayOfWeek - (int)DayOfWeek.Monday)) % 7);
            return date.AddDays(-daysToSubtract).Date;
        }

        private int CalcTotalPages(int total)
        {
            // Zero or negative totals give one page; 25 records give ceil(2.5) = 3 pages.
            if (total <= 0) return 1;
            return (int)Math.Ceiling(total / (double)PageSize);
        }

        private int Clamp(int value, int min, int max)
        {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }

        void PageIndex_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Any typed text with a non-digit is rejected, so the box holds only digits.
            e.Handled = !Regex.IsMatch(e.Text, @"^[0-9]+$");
        }

        void PageIndex_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // Pastes that are not text, are blank, or contain non-digits are cancelled.
            if (!e.DataObject.GetDataPresent(DataFormats.Text))
            {
                e.CancelCommand();
                return;
            }

            var text = e.DataObject.GetData(DataFormats.Text) as string;
            if (string.IsNullOrWhiteSpace(text) || !Regex.IsMatch(text, @"^[0-9]+$"))
                e.CancelCommand();
        }

        async Task SearchAttendanceReportAsync()
        {
            // Falls back to the current year and month when a combo box has no whole-number
            // selection.
            int year = DateTime.Now.Year;
            int month = DateTime.Now.Month;
            if (CmbReportYear.SelectedItem is int targetYear)
            {
                year = targetYear;
            }
            if (CmbReportMonth.SelectedItem is int targetMonth)
            {
                month = targetMonth;
            }

            try
            {
                DateTime date = new DateTime(year, month, 1);
                var data = await AttendanceSrv.GetAttendanceReportAsync(int.Parse(date.ToString("yyyyMM")));
                // Stored only after the fetch succeeds, so a failed fetch leaves the old report
                // and its month in place.
                _reportYear = year;
                _reportMonth = month;
                _reportDaysInMonth = data.DaysInMonth;
                _reportList?.Clear();
                _reportList = data.Datas;

                // Each new report is first shown in Total mode.
                RefreshUI("Total");

                UpdateAttendanceReportListMaxHeight();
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

        void RefreshUI(string mode)
        {
            // A report with no data list leaves the grid as it was.
            if (_reportList == null) return;

            var dt = GenerateAttendanceTable(mode);
            AttendanceDataGrid.ItemsSource = dt.DefaultView;

            AttendanceDataGrid.Items.Refresh();
        }

        /// <summary>
        /// Builds four summary columns and then one column per day, named by the day number and a
        /// one-character weekday, such as "5(三)"; each day's hours are placed by rebuilding that
        /// name from its date.
        /// </summary>
        DataTable GenerateAttendanceTable(string mode)
        {
            var dt = new DataTable();

            string colUser = "昵称";
            string colSumTotal = "总时数";
            string colSumBreak = "休息时数";
            string colSumWork = "实际工时";

            dt.Columns.Add(colUser, typeof(string));
            dt.Columns.Add(colSumTotal, typeof(string));
            dt.Columns.Add(colSumBreak, typeof(string));
            dt.Columns.Add(colSumWork, typeof(string));

            string[] weekNames = { "日", "一", "二", "三", "四", "五", "六" };

            for (int day = 1; day <= _reportDaysInMonth; day++)
            {
                var date = new DateTime(_reportYear, _reportMonth, day);
                string colName = $"{day}({weekNames[(int)date.DayOfWeek]})";
                dt.Columns.Add(colName, typeof(string));
            }

            if (_reportList != null)
            {
                foreach (var user in _reportList)
                {
                    var row = dt.NewRow();

                    long totalAllMs = user.TotalAllMs;
                    long totalBreakMs = user.TotalBreakMs;
                    long totalWorkMs = user.TotalWorkMs;

                    // Milliseconds become hours to two decimals, and non-zero values under 0.01
                    // show as 0.01; 5,400,000 ms shows as 1.50 and 18,000 ms as 0.01, while zero
                    // totals show "0".
                    double totalAllH = totalAllMs / 3600000.0;
                    string strTotal = totalAllH > 0 ? Math.Max(0.01, totalAllH).ToString("F2") : "0";
                    double totalBreakH = totalBreakMs / 3600000.0;
                    string strBreak = totalBreakH > 0 ? Math.Max(0.01, totalBreakH).ToString("F2") : "0";
                    double totalWorkH = totalWorkMs / 3600000.0;
                    string strWork = totalWorkH > 0 ? Math.Max(0.01, totalWorkH).ToString("F2") : "0";

                    row[colUser] = user.Nickname;
                    row[colSumTotal] = strTotal;
                    row[colSumBreak] = strBreak;
                    row[colSumWork] = strWork;

                    foreach (var dbDay in user.Days)
                    {
                        var workDate = dbDay.WorkDate2;
                        string dbDayName = $"{workDate.Day}({weekNames[(int)workDate.DayOfWeek]})";

                        long? workMs = null;
                        // Mode picks which day value is shown; an unknown mode leaves it null, so
                        // every day cell is empty.
                        switch (mode)
                        {
                            case "Total": workMs = dbDay.TotalMs; break;
                            case "Break": workMs = dbDay.BreakMs; break;
                            case "Work": workMs = dbDay.WorkMs; break;
                        }

                        double viewWorkH = workMs.GetValueOrDefault() / 3600000.0;
                        // Day cells with no time are left empty, unlike the summary columns, which
                        // show "0".
                        string strWorkDay = viewWorkH > 0 ? Math.Max(0.01, viewWorkH).ToString("F2") : "";

                        // Days whose name has no column in this month are skipped.
                        if (dt.Columns.Contains(dbDayName))
                        {
                            row[dbDayName] = strWorkDay;
                        }
                    }

                    dt.Rows.Add(row);
                }
            }

            return dt;
        }

        async void CmbReportYear_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored until the first report has been requested.
            if (!_reportLoaded) return;
            await SearchAttendanceReportAsync();
        }

        async void CmbReportMonth_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_reportLoaded) return;
            await SearchAttendanceReportAsync();
        }

        /// <summary>
        /// The three mode buttons keep one toggle checked and re-render the cached report without
        /// fetching again.
        /// </summary>
        void BtnTotalMs_Click(object sender, RoutedEventArgs e)
        {
            BtnTotalMs.IsChecked = true;
            BtnBreakMs.IsChecked = false;
            BtnWorkMs.IsChecked = false;

            RefreshUI("Total");
        }

        void BtnBreakMs_Click(object sender, RoutedEventArgs e)
        {
            BtnTotalMs.IsChecked = false;
            BtnBreakMs.IsChecked = true;
            BtnWorkMs.IsChecked = false;

            RefreshUI("Break");
        }

        void BtnWorkMs_Click(object sender, RoutedEventArgs e)
        {
            BtnTotalMs.IsChecked = false;
            BtnBreakMs.IsChecked = false;
            BtnWorkMs.IsChecked = true;

            RefreshUI("Work");
        }
    }
}
