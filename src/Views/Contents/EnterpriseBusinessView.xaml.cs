/*
 * Code-behind for a WPF page with three working areas. The first is a paged, filterable
 * customer-event grid with detail, edit, copy, Excel export and phone-number import. The second is
 * a memo list with filter buttons, tags and an add/edit overlay. The third is a row of three tab
 * toggles. On first load it fetches memo tags, then memos, then the first page of events, and only
 * then starts resizing the event grid on size changes. Event paging lives in _pageIndex and
 * _totalPages, the chosen row in _event, and memo filtering and tag picking in the memo fields
 * that the save handlers send to NotepadSrv or CustomerSrv. Each service call sits in a try block
 * where an ApiException becomes a warning chosen by status code and any other exception a generic
 * error.
 */
using telvolia.Helper;
using telvolia.Services;
using telvolia.Services.Models;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static telvolia.Helper.DialogHelper;

namespace telvolia.Views.Contents
{
    public partial class EnterpriseBusinessView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// One-based event page that the next search requests. Prev, Next and Enter in the page box
        /// change it before calling SearchCustomerEventAsync, and each completed search clamps it
        /// into 1.._totalPages.
        /// </summary>
        private int _pageIndex = 1;
        /// <summary>
        /// Page count from the last event response. CalcTotalPages never returns less than 1, so
        /// this stays a valid upper bound for Clamp.
        /// </summary>
        private int _totalPages = 1;
        /// <summary>
        /// Event row last picked for detail or edit. The log lookup and the update request both
        /// read its EventNo, so it must be set before either runs.
        /// </summary>
        private CustomerEventInfo _event;
        /// <summary>
        /// Date taken at construction, used only to seed the completion-date pickers.
        /// </summary>
        private DateTime _currentDate;
        private const int PageSize = 10;
        /// <summary>
        /// True only while code itself writes the page-box text. The Enter handler returns early
        /// while it is set.
        /// </summary>
        private bool _updatingPageUi = false;

        public EnterpriseBusinessView()
        {
            InitializeComponent();
            _currentDate = DateTime.Today;
            // The default completion range runs from today to tomorrow. It is not sent anywhere
            // until the checkbox below is ticked.
            DpCustomerEventCompleteStart.SelectedDate = _currentDate;
            DpCustomerEventCompleteEnd.SelectedDate = _currentDate.AddDays(1);
            ChkCustomerEventUseCompleteTime.IsChecked = false;

            // Loading waits for Loaded, so the named elements and the control's size exist when
            // the first searches and height calculation run.
            this.Loaded += EnterpriseBusinessView_Loaded;
        }
        private async void EnterpriseBusinessView_Loaded(object sender, RoutedEventArgs e)
        {
            // WPF can raise Loaded more than once, for example when the control is re-added to a
            // visual tree. Unsubscribing here keeps the initial fetch to a single run.
            this.Loaded -= EnterpriseBusinessView_Loaded;
            this.SizeChanged += EnterpriseBusinessView_SizeChanged;
            // The three loads run one after another. Each search method catches its own
            // exceptions, so a failure in one still lets the next one run.
            await SearchNotepadTagAsync();
            await SearchNotepadAsync();
            await SearchCustomerEventAsync();
        }
        private void EnterpriseBusinessView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateCustomerEventMaxHeight();
        }

        /// <summary>
        /// Sets the event grid's Height from the control's current height, keeping 324 units for
        /// paging, buttons and margin. For example, an ActualHeight of 800 gives 476, while 450
        /// gives 126, which is raised to the 180 floor.
        /// </summary>
        private void UpdateCustomerEventMaxHeight()
        {
            // Returns quietly if the named grid element is not there.
            if (CustomerEvent == null)
                return;

            // 预估的页面下边高度：分页+按钮+留白
            const double bottomReserved = 324;

            // 给一个最小高度兜底
            const double minHeight = 180;

            double newHeight = ActualHeight - bottomReserved;
            if (newHeight < minHeight) newHeight = minHeight;

            CustomerEvent.Height = newHeight;
        }

        /// <summary>
        /// The three tab toggles behave as one radio group. Each click checks the clicked toggle
        /// and clears the other two, so clicking a toggle that is already checked leaves it checked
        /// instead of clearing it.
        /// </summary>
        private void TabChatRoom_Click(object sender, RoutedEventArgs e)
        {
            TabChatRoom.IsChecked = true;
            TabMemo.IsChecked = false;
            TabContact.IsChecked = false;
        }

        private void TabMemo_Click(object sender, RoutedEventArgs e)
        {
            TabChatRoom.IsChecked = false;
            TabMemo.IsChecked = true;
            TabContact.IsChecked = false;
        }

        private void TabContact_Click(object sender, RoutedEventArgs e)
        {
            TabChatRoom.IsChecked = false;
            TabMemo.IsChecked = false;
            TabContact.IsChecked = true;
        }

        /* 以下是我方客服相关方法 */
        #region 我方客服
        private int CalcTotalPages(int total)
        {
            if (total <= 0) return 1;
            return (int)Math.Ceiling(total / (double)PageSize);
        }
        /// <summary>
        /// Bounds a value into min..max. Callers always pass 1 as min and _totalPages, which is at
        /// least 1, as max.
        /// </summary>
        private int Clamp(int value, int min, int max)
        {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }
        /// <summary>
        /// Together with the paste handler below, this keeps the page box to digit characters, so a
        /// minus sign cannot be typed. A digit string too long for int still fails TryParse in the
        /// Enter handler and is reset there.
        /// </summary>
        private void PageIndex_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // 只允许数字
            e.Handled = !Regex.IsMatch(e.Text, "^[0-9]+$");
        }

        /// <summary>
        /// Cancels a paste into the page box unless the clipboard holds text made only of digits. A
        /// paste with no text format, an empty or whitespace-only string, or any non-digit
        /// character is refused.
        /// </summary>
        private void PageIndex_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (!e.DataObject.GetDataPresent(DataFormats.Text))
            {
                e.CancelCommand();
                return;
            }

            var text = e.DataObject.GetData(DataFormats.Text) as string;
            if (string.IsNullOrWhiteSpace(text) || !Regex.IsMatch(text, "^[0-9]+$"))
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// A new search always starts from page 1, so changed filters are not applied to a page
        /// number left over from the previous result.
        /// </summary>
        private async void BtnSearchCustomerEvent_Click(object sender, RoutedEventArgs e)
        {
            _pageIndex = 1;
            await SearchCustomerEventAsync();
        }

        /// <summary>
        /// Reads the filter boxes, asks the service for page _pageIndex, binds the returned rows,
        /// then recomputes the page count, page labels and Prev/Next buttons. When the date filter
        /// is on but incomplete or reversed, it returns before any request and without a message,
        /// so the grid keeps its previous rows.
        /// </summary>
        private async Task SearchCustomerEventAsync()
        {
            try
            {
                // Empty boxes are sent as "" rather than null, and any other text is trimmed.
                string name = string.IsNullOrEmpty(TxtCustomerEventName.Text) ? "" : TxtCustomerEventName.Text.Trim();
                string phone = string.IsNullOrEmpty(TxtCustomerEventPhone.Text) ? "" : TxtCustomerEventPhone.Text.Trim();
                string title = string.IsNullOrEmpty(TxtCustomerEventTitle.Text) ? "" : TxtCustomerEventTitle.Text.Trim();
                string completeStartDate = "";
                string completeEndDate = "";

                // 开始小于结束才可选
                if (ChkCustomerEventUseCompleteTime.IsChecked == true)
                {
                    if (!DpCustomerEventCompleteStart.SelectedDate.HasValue ||
                        !DpCustomerEventCompleteEnd.SelectedDate.HasValue)
                    {
                        return;
                    }

                    DateTime start = DpCustomerEventCompleteStart.SelectedDate.Value.Date;
                    DateTime end = DpCustomerEventCompleteEnd.SelectedDate.Value.Date;

                    // An equal start and end is allowed and filters a single day. Only a start
                    // later than the end stops the search.
                    if (start > end) return;

                    // Only the date part is sent, formatted as yyyy-MM-dd, because the times were
                    // dropped by .Date above.
                    completeStartDate = start.ToString("yyyy-MM-dd");
                    completeEndDate = end.ToString("yyyy-MM-dd");
                }

                // Captures the requested page before the await. Another click can change
                // _pageIndex while the request is in flight, and the clamp below should use the
                // page this request actually asked for.
                int pageIndex = _pageIndex;
                // The status filter is the combo's SelectedValue text parsed as an int. A
                // selection that does not parse ends in the generic catch.
                CustomerEventListResp resp = await CustomerSrv.CustomerEventListAsync(new CustomerEventListReq()
                {
                    Name = name,
                    Phone = phone,
                    Title = title,
                    Status = int.Parse(CmbCustomerEventStatus.SelectedValue.ToString()),
                    CompleteStartDate = completeStartDate,
                    CompleteEndDate = completeEndDate,
                    PageIndex = pageIndex,
                    PageSize = PageSize
                });
                int total = resp.Total;
                CustomerEvent.ItemsSource = resp.Datas;
                // Refresh makes the grid re-read its items even when the service hands back the
                // same list instance.
                CustomerEvent.Items.Refresh();

                // The page may now be out of range, for example after rows were removed since the
                // last request (a new search starts at page 1). With 23 rows and PageSize 10 there
                // are 3 pages, so a request for page 5 is shown as page 3. The rows already shown
                // are still the ones the service returned for page 5.
                _totalPages = CalcTotalPages(total);
                _pageIndex = Clamp(pageIndex, 1, _totalPages);

                // Raises the guard while the page labels are rewritten, then lowers it straight
                // after.
                _updatingPageUi = true;
                TxtCustomerEventPageIndex.Text = _pageIndex.ToString();
                TextCustomerEventTotalPages.Text = _totalPages.ToString();
                _updatingPageUi = false;

                // Prev is enabled only after page 1 and Next only before the last page. With a
                // single page, both are disabled.
                BtnCustomerEventPrev.IsEnabled = _pageIndex > 1;
                BtnCustomerEventNext.IsEnabled = _pageIndex < _totalPages;
                // Reapplies the grid height after every search, not only when the control is
                // resized.
                UpdateCustomerEventMaxHeight();
            }
            catch (ApiException ex)
            {
                // The warning text is chosen by ErrorHandling from the HTTP status code carried by
                // the exception.
                Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch
            {
                Error("系统异常");
            }
        }
        private void TxtCustomerEventPhone_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The placeholder label shows only while the box is empty.
            PhCustomerEventPhone.Visibility = string.IsNullOrEmpty(TxtCustomerEventPhone.Text) ? Visibility.Visible : Visibility.Collapsed;
        }
        private void TxtCustomerEventName_TextChanged(object sender, TextChangedEventArgs e)
        {
            PhCustomerEventName.Visibility = string.IsNullOrEmpty(TxtCustomerEventName.Text) ? Visibility.Visible : Visibility.Collapsed;
        }
        private void TxtCustomerEventTitle_TextChanged(object sender, TextChangedEventArgs e)
        {
            PhCustomerEventTitle.Visibility = string.IsNullOrEmpty(TxtCustomerEventTitle.Text) ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// The clicked button's DataContext is its row's CustomerEventInfo. The row is stored in
        /// _event before the log lookup because SearchCustomerEventDetailAsync reads it from there.
        /// </summary>
        private async void BtnCustomerEventDetail_Click(object sender, RoutedEventArgs e)
        {
            var item = ((FrameworkElement)sender).DataContext as CustomerEventInfo;
            if (item == null)
                return;

            _event = item;
            await SearchCustomerEventDetailAsync();
        }
        private async void BtnCustomerEventPrev_Click(object sender, RoutedEventArgs e)
        {
            // The guard keeps the page at 1 or above. The page number is changed before the
            // request so that the search sends the new page.
            if (_pageIndex <= 1) return;
            _pageIndex--;
            await SearchCustomerEventAsync();
        }

        private async void BtnCustomerEventNext_Click(object sender, RoutedEventArgs e)
        {
            // The guard keeps the page at or below the last known page count.
            if (_pageIndex >= _totalPages) return;
            _pageIndex++;
            await SearchCustomerEventAsync();
        }

        /// <summary>
        /// Enter in the page box jumps to the typed page after clamping it. With 3 pages, "0" goes
        /// to page 1 and "99" goes to page 3. Text that does not parse, such as an empty box, is
        /// replaced with the current page and no request is made.
        /// </summary>
        private async void TxtCustomerEventPageIndex_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;
            // Marking Enter as handled stops it from travelling on to other key handlers.
            e.Handled = true;
            if (_updatingPageUi) return;

            if (!int.TryParse(TxtCustomerEventPageIndex.Text, out int idx))
            {
                // 不是数字 → 还原
                _updatingPageUi = true;
                TxtCustomerEventPageIndex.Text = _pageIndex.ToString();
                _updatingPageUi = false;
                return;
            }

            idx = Clamp(idx, 1, _totalPages);
            _pageIndex = idx;

            await SearchCustomerEventAsync();
        }

        /// <summary>
        /// Copies the clicked row's phone number to the clipboard. Rows whose phone is null, empty
        /// or blank do nothing.
        /// </summary>
        private void Phone_MouseLeftButtonUp(object sender, RoutedEventArgs e)
        {
            var item = ((FrameworkElement)sender).DataContext as CustomerEventInfo;
            if (item == null)
                return;

            if (string.IsNullOrWhiteSpace(item.Phone))
            {
                return;
            }

            Clipboard.SetText(item.Phone);
        }
        /// <summary>
        /// Copies the rows currently bound to the grid, which is only the current page, as
        /// tab-separated text with a header row and CRLF line ends. Null fields become empty text
        /// through string concatenation, and statuses and timestamps are turned into readable text
        /// by the two helpers below.
        /// </summary>
        private void BtnCopyCustomerEvent_Click(object sender, RoutedEventArgs e)
        {
            var list = CustomerEvent.ItemsSource as IEnumerable<CustomerEventInfo>;
            if (list == null)
                return;

            string content = "";

            // 表头
            content += "名称\t手机号\t标题\t状态\t备注\t建立时间\t完成时间\t操作人员\r\n";

            // 数据行
            foreach (var item in list)
            {
                content +=
                    item.Name + "\t" +
                    item.Phone + "\t" +
                    item.Title + "\t" +
                    GetCustomerEventStatusText(item.Status) + "\t" +
                    item.Remark + "\t" +
                    FormatUnixMs(item.CreateTime) + "\t" +
                    FormatUnixMs(item.CompleteTime) + "\t" +
                    item.Operator + "\r\n";
            }

            if (string.IsNullOrWhiteSpace(content))
                return;
            Clipboard.SetText(content);
        }
        /// <summary>
        /// Maps status codes 0 to 3 to their labels: pending, in progress, completed and rejected.
        /// Any other code gives an empty string, so the copied cell is left blank.
        /// </summary>
        private string GetCustomerEventStatusText(int status)
        {
            switch (status)
            {
                case 0:
                    return "待处理";
                case 1:
                    return "处理中";
                case 2:
                    return "已完成";
                case 3:
                    return "已拒绝";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Turns Unix milliseconds into local time as yyyy-MM-dd HH:mm:ss. Null, zero or a negative
        /// value gives "", so events with no completion time show an empty cell.
        /// </summary>
        private string FormatUnixMs(long? time)
        {
            if (!time.HasValue || time.Value <= 0) return "";
            return DateTimeOffset
                .FromUnixTimeMilliseconds(time.Value)
                .LocalDateTime
                .ToString("yyyy-MM-dd HH:mm:ss");
        }
        /// <summary>
        /// Reads the same filters as the search, but without paging, and saves the service's Excel
        /// bytes to a file. A bad date filter returns silently, just like the search does. The file
        /// dialog comes before the request, so cancelling it sends nothing.
        /// </summary>
        private async void BtnExportCustomerEventExcel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string name = string.IsNullOrEmpty(TxtCustomerEventName.Text) ? "" : TxtCustomerEventName.Text.Trim();
                string phone = string.IsNullOrEmpty(TxtCustomerEventPhone.Text) ? "" : TxtCustomerEventPhone.Text.Trim();
                string title = string.IsNullOrEmpty(TxtCustomerEventTitle.Text) ? "" : TxtCustomerEventTitle.Text.Trim();
                string completeStartDate = "";
                string completeEndDate = "";
                // 开始小于结束才可选
                if (ChkCustomerEventUseCompleteTime.IsChecked == true)
                {
                    if (!DpCustomerEventCompleteStart.SelectedDate.HasValue ||
                        !DpCustomerEventCompleteEnd.SelectedDate.HasValue)
                    {
                        return;
                    }

                    DateTime start = DpCustomerEventCompleteStart.SelectedDate.Value.Date;

                    DateTime end = DpCustomerEventCompleteEnd.SelectedDate.Value.Date;

                    if (start > end) return;

                    completeStartDate = start.ToString("yyyy-MM-dd");
                    completeEndDate = end.ToString("yyyy-MM-dd");
                }
                // The suggested file name is a fixed prefix plus the current local time written as
                // 14 digits (yyyyMMddHHmmss).
                var dialog = new SaveFileDialog
                {
                    Title = "汇出Excel",
                    Filter = "Excel 文件 (*.xlsx)|*.xlsx",
                    FileName = string.Format("联络人列表_{0:yyyyMMddHHmmss}.xlsx", DateTime.Now)
                };

                if (dialog.ShowDialog() != true)
                    return;
                byte[] bytes = await CustomerSrv.CustomerEventExportAsync(new CustomerEventExportReq()
                {
                    Name = name,
                    Phone = phone,
                    Title = title,
                    Status = int.Parse(CmbCustomerEventStatus.SelectedValue.ToString()),
                    CompleteStartDate = completeStartDate,
                    CompleteEndDate = completeEndDate
                });
                // WriteAllBytes creates the file or replaces an existing one at the chosen path.
                // The success message appears only after the write returns.
                File.WriteAllBytes(dialog.FileName, bytes);
                Success("汇出完成");
            }
            catch (ApiException ex)
            {
                Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch
            {
                Error("系统异常");
            }
        }
        /// <summary>
        /// 处理纪录查询
        /// </summary>
        private async Task SearchCustomerEventDetailAsync()
        {
            // Relies on _event having been set by the caller. The overlay becomes visible only
            // after the log loads, so a failed request leaves it hidden and shows the warning or
            // error instead.
            try
            {
                CustomerEventLogResp resp = await CustomerSrv.CustomerEventLogAsync(_event.EventNo);

                CustomerEventDetailList.ItemsSource = resp.Datas;
                CustomerEventDetailList.Items.Refresh();

                CustomerEventDetailOverlay.Visibility = Visibility.Visible;
            }
            catch (ApiException ex)
            {
                Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch
            {
                Error("系统异常");
            }
        }
        private void BtnCloseCustomerEventDetail_Click(object sender, RoutedEventArgs e)
        {
            CustomerEventDetailOverlay.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Opens the edit overlay filled from the clicked row and records that row in _event, which
        /// the save handler later reads for EventNo.
        /// </summary>
        private void BtnOpenCustomerEventEdit_Click(object sender, RoutedEventArgs e)
        {
            var item = ((FrameworkElement)sender).DataContext as CustomerEventInfo;
            if (item == null)
                return;

            _event = item;

            TxtEditTitle.Text = _event.Title;
            TxtEditRemark.Text = _event.Remark;
            CmbEditStatus.SelectedValue = _event.Status;
            CustomerEventEditOverlay.Visibility = Visibility.Visible;
        }
        private void BtnCloseCustomerEventEdit_Click(object sender, RoutedEventArgs e)
        {
            CustomerEventEditOverlay.Visibility = Visibility.Collapsed;
        }
        private void TxtEditRemark_TextChanged(object sender, TextChangedEventArgs e)
        {
            PhEditRemark.Visibility = string.IsNullOrEmpty(TxtEditRemark.Text) ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// Sends the remark and chosen status for _event. An empty remark returns without a message
        /// and leaves the overlay open.
        /// </summary>
        private async void BtnSaveCustomerEventEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(TxtEditRemark.Text))
                    return;

                await CustomerSrv.CustomerEventUpdateAsync(new CustomerEventUpdateReq()
                {
                    EventNo = _event.EventNo,
                    Remark = TxtEditRemark.Text.Trim(),
                    Status = int.Parse(CmbEditStatus.SelectedValue.ToString())
                });
                // SearchCustomerEventAsync catches its own failures, so the overlay closes after a
                // successful update even if the list reload then fails.
                await SearchCustomerEventAsync();
                CustomerEventEditOverlay.Visibility = Visibility.Collapsed;
            }
            catch (ApiException ex)
            {
                Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch
            {
                Error("系统异常");
            }
        }
        #endregion


        /* 以下是备忘录方法 */
        #region 备忘录
        private int _memoListType = 0;
        /// <summary>
        /// The full tag list from the last fetch, before any keyword filtering. The duplicate-name
        /// checks and the tag overlay list read from it.
        /// </summary>
        private List<NotepadTagInfo> _memoTagMaster = new List<NotepadTagInfo>();
        /// <summary>
        /// Tags chosen in the memo edit overlay. It is always a new list, so picking or removing
        /// tags does not change the memo's own Tags list until the memo is saved.
        /// </summary>
        private List<NotepadTagInfo> _memoEditingTags = new List<NotepadTagInfo>();
        /// <summary>
        /// Null means the overlay is adding a new memo; otherwise it is updating this memo.
        /// </summary>
        private NotepadInfo _editingMemo = null;
        /// <summary>
        /// One of "all", "pinned", "no_tag" or "tag". SearchNotepadAsync maps it to a numeric
        /// filter type.
        /// </summary>
        private string _memoFilterMode = "all";
        /// <summary>
        /// The tag number filtered on in "tag" mode, and 0 in every other mode.
        /// </summary>
        private long _selectedMemoTagNo = 0;
        private string _memoTagKeyword = "";
        /// <summary>
        /// True when the tag overlay was opened from the memo editor, so clicks on tags pick them.
        /// False when it was opened only to manage tags, so clicks do not pick.
        /// </summary>
        private bool _isMemoEditingTagMode = false;
        /// <summary>
        /// A counter for memo searches. Each search takes the next number, and a response is
        /// applied only if no newer search has started since.
        /// </summary>
        private int _memoSearchNo = 0;

        /// <summary>
        /// Maps the filter mode to a type: all = 0, pinned = 1, no_tag = 2, tag = 3, and any other
        /// string also gives 0. It then requests the first page of up to 100 memos with the
        /// keyword, tag number and list type (0, or 2 for the shared filter).
        /// </summary>
        private async Task SearchNotepadAsync()
        {
            try
            {
                string keyword = string.IsNullOrWhiteSpace(TxtMemoKeyword.Text) ? "" : TxtMemoKeyword.Text.Trim();

                int filterType = 0;
                if (_memoFilterMode == "pinned") filterType = 1;
                else if (_memoFilterMode == "no_tag") filterType = 2;
                else if (_memoFilterMode == "tag") filterType = 3;

                // For example, typing "a" then "ab" starts searches 5 and 6. If the answer to 5
                // arrives after the answer to 6, the check below sees 5 != 6 and drops it.
                int searchNo = ++_memoSearchNo;
                var resp = await NotepadSrv.GetNotepadListAsync(
                    keyword,
                    filterType,
                    _selectedMemoTagNo,
                    _memoListType,
                    1,
                    100);
                if (searchNo != _memoSearchNo) return;

                MemoList.ItemsSource = resp.Datas;
                MemoList.Items.Refresh();
            }
            catch (ApiException ex)
            {
                Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch
            {
                Error("系统异常");
            }
        }

        /// <summary>
        /// Fetches every tag again, stores the full list in _memoTagMaster, shows only the tags
        /// whose name contains the keyword (a case-sensitive match) in the sidebar list, and gives
        /// the unfiltered list to the tag overlay.
        /// </summary>
        private async Task SearchNotepadTagAsync()
        {
            try
            {
                var resp = await NotepadSrv.GetNotepadTagListAsync();
                // A null list from the service becomes an empty list, so the later Any and
                // FirstOrDefault calls always have a list to read.
                _memoTagMaster = resp.Datas ?? new List<NotepadTagInfo>();

                string keyword = string.IsNullOrWhiteSpace(TxtMemoTagKeyword.Text) ? "" : TxtMemoTagKeyword.Text.Trim();

                var filtered = _memoTagMaster.AsEnumerable();
                if (!string.IsNullOrWhiteSpace(keyword))
                {
                    filtered = filtered.Where(x => x.TagName.Contains(keyword));
                }

                LstMemoTags.ItemsSource = filtered.ToList();
                LstMemoTags.Items.Refresh();
                // The reloaded list holds new objects, so an active tag filter is selected again.
                LstMemoTags.SelectedItem = _memoFilterMode == "tag" ? filtered.FirstOrDefault(x => x.NotepadTagNo == _selectedMemoTagNo) : null;

                // The overlay always lists every tag, whatever keyword is typed in the sidebar
                // filter.
                MemoTagMasterList.ItemsSource = _memoTagMaster;
                MemoTagMasterList.Items.Refresh();
            }
            catch (ApiException ex)
            {
                Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch
            {
                Error("系统异常");
            }
        }

        /// <summary>
        /// Every keystroke starts a search. Responses can come back in a different order from the
        /// keystrokes, and only the latest search's answer sets the list.
        /// </summary>
        private async void TxtMemoKeyword_TextChanged(object sender, TextChangedEventArgs e)
        {
            PhMemoKeyword.Visibility = string.IsNullOrWhiteSpace(TxtMemoKeyword.Text) ? Visibility.Visible : Visibility.Collapsed;
            await SearchNotepadAsync();
        }
        private void TxtMemoTitle_TextChanged(object sender, TextChangedEventArgs e)
        {
            PhMemoTitle.Visibility = string.IsNullOrWhiteSpace(TxtMemoTitle.Text) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void TxtMemoContent_TextChanged(object sender, TextChangedEventArgs e)
        {
            PhMemoContent.Visibility = string.IsNullOrWhiteSpace(TxtMemoContent.Text) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the duplicate-name error while the trimmed name matches an existing tag, ignoring
        /// case. For example, "Work" is flagged when "work" exists. The check uses the tag list
        /// from the last fetch.
        /// </summary>
        private void TxtMemoTagName_TextChanged(object sender, TextChangedEventArgs e)
        {
            var name = (TxtMemoTagName.Text ?? "").Trim();
            PhMemoTagName.Visibility = string.IsNullOrWhiteSpace(TxtMemoTagName.Text) ? Visibility.Visible : Visibility.Collapsed;
            bool duplicated = !string.IsNullOrWhiteSpace(name) && _memoTagMaster.Any(x => string.Equals(x.TagName, name, StringComparison.OrdinalIgnoreCase));
            TxtMemoTagNameError.Visibility = duplicated ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// Opens the memo overlay. When the sender's DataContext is not a NotepadInfo, it opens in
        /// add mode with empty fields; otherwise it edits that memo.
        /// </summary>
        private void BtnOpenMemoEdit_Click(object sender, RoutedEventArgs e)
        {
            var memo = (sender as FrameworkElement)?.DataContext as NotepadInfo;

            if (memo == null)
            {
                _editingMemo = null;
                TxtMemoEditTitle.Text = "新增备忘录";
                TxtMemoTitle.Text = "";
                TxtMemoContent.Text = "";
                ChkMemoPinned.IsChecked = false;
                ChkMemoShared.IsChecked = false;
                ChkMemoEdited.IsChecked = false;
                // In add mode, the edited option starts unchecked and disabled because shared
                // starts unchecked.
                ChkMemoEdited.IsEnabled = false;
                _memoEditingTags = new List<NotepadTagInfo>();
            }
            else
            {
                _editingMemo = memo;
                TxtMemoEditTitle.Text = "编辑备忘录";
                TxtMemoTitle.Text = memo.Title ?? "";
                TxtMemoContent.Text = memo.ContentText ?? "";
                ChkMemoPinned.IsChecked = memo.IsPinned == 1;
                ChkMemoShared.IsChecked = memo.IsShared == 1;
                ChkMemoEdited.IsChecked = memo.IsEdited == 1;
                // Edited can be changed only while the memo is shared. The shared checkbox
                // handlers below keep this in step when sharing is toggled.
                ChkMemoEdited.IsEnabled = memo.IsShared == 1;
                // Copies the memo's tags into a new list, so picking tags in the overlay leaves
                // memo.Tags untouched.
                _memoEditingTags = memo.Tags?.ToList() ?? new List<NotepadTagInfo>();
            }

            // The placeholders are set directly here because TextChanged does not fire when the
            // new text equals the old text.
            RefreshMemoSelectedTagList();
            PhMemoTitle.Visibility = string.IsNullOrWhiteSpace(TxtMemoTitle.Text) ? Visibility.Visible : Visibility.Collapsed;
            PhMemoContent.Visibility = string.IsNullOrWhiteSpace(TxtMemoContent.Text) ? Visibility.Visible : Visibility.Collapsed;
            MemoEditOverlay.Visibility = Visibility.Visible;
        }

        private void BtnCloseMemoEdit_Click(object sender, RoutedEventArgs e)
        {
            MemoEditOverlay.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Clearing ItemsSource first and then binding a new copy of the list makes the control
        /// rebuild its items after each change.
        /// </summary>
        private void RefreshMemoSelectedTagList()
        {
            MemoSelectedTagList.ItemsSource = null;
            MemoSelectedTagList.ItemsSource = _memoEditingTags.ToList();
        }

        /// <summary>
        /// Saves the overlay's fields. Blank title or content is sent as null, and everything else
        /// is trimmed. Edited is sent as 1 only when shared is 1. A trimmed title longer than 200
        /// characters, for example 201, is refused with a warning before any request.
        /// </summary>
        private async void BtnSaveMemo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string title = string.IsNullOrWhiteSpace(TxtMemoTitle.Text) ? null : TxtMemoTitle.Text.Trim();
                string contentText = string.IsNullOrWhiteSpace(TxtMemoContent.Text) ? null : TxtMemoContent.Text.Trim();
                int isPinned = ChkMemoPinned.IsChecked == true ? 1 : 0;
                int isShared = ChkMemoShared.IsChecked == true ? 1 : 0;
                int isEdited = isShared == 1 && ChkMemoEdited.IsChecked == true ? 1 : 0;
                if (isShared == 0) isEdited = 0;

                // Only the tag numbers are sent, not the tag objects.
                var tagNos = _memoEditingTags.Select(x => x.NotepadTagNo).ToList();

                if (!string.IsNullOrEmpty(title) && title.Length > 200)
                {
                    Warning("标题最多200个字");
                    return;
                }

                // Adding or updating depends on whether the overlay was opened for an existing
                // memo.
                if (_editingMemo == null)
                {
                    await NotepadSrv.NotepadAdd(title, contentText, isPinned, isShared, isEdited, tagNos);
                }
                else
                {
                    await NotepadSrv.NotepadUpdate(_editingMemo.NotepadNo, title, contentText, isPinned, isShared, isEdited, tagNos);
                }

                // Tags reload first and then memos. Both catch their own exceptions, so the
                // overlay closes after a successful save even if a reload fails.
                await SearchNotepadTagAsync();
                await SearchNotepadAsync();
                MemoEditOverlay.Visibility = Visibility.Collapsed;
            }
            catch (ApiException ex)
            {
                Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch
            {
                Error("系统异常");
            }
        }

        /// <summary>
        /// Deletes a memo after confirmation. A blank title is shown in the prompt as the untitled
        /// label.
        /// </summary>
        private void BtnDeleteMemo_Click(object sender, RoutedEventArgs e)
        {
            var memo = (sender as FrameworkElement)?.DataContext as NotepadInfo;
            if (memo == null) return;

            string title = string.IsNullOrWhiteSpace(memo.Title) ? "无标题" : memo.Title;

            // The delete and both reloads run only when the callback is given true. Exceptions are
            // caught inside the lambda.
            DialogHelper.Confirm("确定要删除备忘录「" + title + "」吗？", async ok =>
            {
                if (!ok) return;
                try
                {
                    await NotepadSrv.NotepadDelete(memo.NotepadNo);
                    await SearchNotepadTagAsync();
                    await SearchNotepadAsync();
                }
                catch (ApiException ex)
                {
                    Warning(ErrorHandling.ApiMessage(ex.StatusCode));
                }
                catch
                {
                    Error("系统异常");
                }
            });
        }

        /// <summary>
        /// Opens the tag overlay for managing only, so tag clicks do not pick. The overlay's Tag
        /// property carries the same flag.
        /// </summary>
        private void BtnOpenMemoTagManageOverlay_Click(object sender, RoutedEventArgs e)
        {
            _isMemoEditingTagMode = false;
            MemoTagOverlay.Tag = false;
            OpenMemoTagOverlay();
        }

        /// <summary>
        /// Opens the tag overlay from the memo editor, so clicking a tag adds it to or removes it
        /// from _memoEditingTags.
        /// </summary>
        private void BtnOpenMemoTagOverlay_Click(object sender, RoutedEventArgs e)
        {
            _isMemoEditingTagMode = true;
            MemoTagOverlay.Tag = true;
            OpenMemoTagOverlay();
        }

        /// <summary>
        /// Clears the name box and its error, then rebinds the overlay list to the current full tag
        /// list. Setting ItemsSource to null first forces that rebind.
        /// </summary>
        private void OpenMemoTagOverlay()
        {
            TxtMemoTagName.Text = "";
            PhMemoTagName.Visibility = Visibility.Visible;
            TxtMemoTagNameError.Visibility = Visibility.Collapsed;
            MemoTagMasterList.ItemsSource = null;
            MemoTagMasterList.ItemsSource = _memoTagMaster;
            MemoTagMasterList.Items.Refresh();
            MemoTagOverlay.Visibility = Visibility.Visible;
        }

        private void BtnCloseMemoTagOverlay_Click(object sender, RoutedEventArgs e)
        {
            MemoTagOverlay.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Adds a tag. A blank name gets a warning and a case-insensitive duplicate shows the
        /// inline error, in both cases with no request. After a successful add, the tags are
        /// fetched again.
        /// </summary>
        private async void BtnAddMemoTag_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string tagName = (TxtMemoTagName.Text ?? "").Trim();
                if (string.IsNullOrWhiteSpace(tagName))
                {
                    Warning("请输入标签名称");
                    return;
                }

                if (_memoTagMaster.Any(x => string.Equals(x.TagName, tagName, StringComparison.OrdinalIgnoreCase)))
                {
                    TxtMemoTagNameError.Visibility = Visibility.Visible;
                    return;
                }

                await NotepadSrv.NotepadTagAdd(tagName);
                TxtMemoTagName.Text = "";

                await SearchNotepadTagAsync();

                if (_isMemoEditingTagMode)
                {
                    // The new tag is found by exact, case-sensitive name in the reloaded list. If
                    // none matches, nothing is added to the editor's selection.
                    var tag = _memoTagMaster.FirstOrDefault(x => x.TagName == tagName);
                    if (tag != null && !_memoEditingTags.Any(x => x.NotepadTagNo == tag.NotepadTagNo))
                    {
                        _memoEditingTags.Add(tag);
                    }
                    RefreshMemoSelectedTagList();
                }

                MemoTagMasterList.Items.Refresh();
            }
            catch (ApiException ex)
            {
                Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch
            {
                Error("系统异常");
            }
        }

        /// <summary>
        /// Works only in picking mode. It toggles the clicked tag in the editor's selection,
        /// comparing by NotepadTagNo because a reload creates new tag objects that would not match
        /// by reference.
        /// </summary>
        private void BtnSelectMemoTag_Click(object sender, RoutedEventArgs e)
        {
            if (!_isMemoEditingTagMode) return;
            var tag = (sender as FrameworkElement)?.DataContext as NotepadTagInfo;
            if (tag == null) return;

            if (_memoEditingTags.Any(x => x.NotepadTagNo == tag.NotepadTagNo))
            {
                _memoEditingTags.RemoveAll(x => x.NotepadTagNo == tag.NotepadTagNo);
            }
            else
            {
                _memoEditingTags.Add(tag);
            }

            RefreshMemoSelectedTagList();
            MemoTagMasterList.Items.Refresh();
        }

        /// <summary>
        /// Removes every selected entry with the clicked tag's number, then redraws both lists.
        /// </summary>
        private void BtnRemoveMemoTag_Click(object sender, RoutedEventArgs e)
        {
            var tag = (sender as FrameworkElement)?.DataContext as NotepadTagInfo;
            if (tag == null) return;

            _memoEditingTags.RemoveAll(x => x.NotepadTagNo == tag.NotepadTagNo);
            RefreshMemoSelectedTagList();
            MemoTagMasterList.Items.Refresh();
        }

        /// <summary>
        /// The four filter buttons act as one radio group. Each one clears the tag selection and
        /// _selectedMemoTagNo, sets its own mode, and searches again.
        /// </summary>
        private async void BtnMemoFilterAll_Click(object sender, RoutedEventArgs e)
        {
            _memoListType = 0;
            _memoFilterMode = "all";
            _selectedMemoTagNo = 0;
            LstMemoTags.SelectedItem = null;
            BtnMemoFilterAll.IsChecked = true;
            BtnMemoFilterPinned.IsChecked = false;
            BtnMemoFilterShared.IsChecked = false;
            BtnMemoFilterNoTag.IsChecked = false;
            await SearchNotepadAsync();
        }

        private async void BtnMemoFilterPinned_Click(object sender, RoutedEventArgs e)
        {
            _memoListType = 0;
            _memoFilterMode = "pinned";
            _selectedMemoTagNo = 0;
            LstMemoTags.SelectedItem = null;
            BtnMemoFilterAll.IsChecked = false;
            BtnMemoFilterPinned.IsChecked = true;
            BtnMemoFilterShared.IsChecked = false;
            BtnMemoFilterNoTag.IsChecked = false;
            await SearchNotepadAsync();
        }

        private async void BtnMemoFilterShared_Click(object sender, RoutedEventArgs e)
        {
            // The shared filter uses list type 2 with the "all" mode. The other buttons set list
            // type 0.
            _memoListType = 2;
            _memoFilterMode = "all";
            _selectedMemoTagNo = 0;
            LstMemoTags.SelectedItem = null;
            BtnMemoFilterAll.IsChecked = false;
            BtnMemoFilterPinned.IsChecked = false;
            BtnMemoFilterShared.IsChecked = true;
            BtnMemoFilterNoTag.IsChecked = false;
            await SearchNotepadAsync();
        }

        private async void BtnMemoFilterNoTag_Click(object sender, RoutedEventArgs e)
        {
            _memoListType = 0;
            _memoFilterMode = "no_tag";
            _selectedMemoTagNo = 0;
            LstMemoTags.SelectedItem = null;
            BtnMemoFilterAll.IsChecked = false;
            BtnMemoFilterPinned.IsChecked = false;
            BtnMemoFilterShared.IsChecked = false;
            BtnMemoFilterNoTag.IsChecked = true;
            await SearchNotepadAsync();
        }

        /// <summary>
        /// Every keystroke fetches the tags again. The keyword itself is applied on the client
        /// inside SearchNotepadTagAsync.
        /// </summary>
        private async void TxtMemoTagKeyword_TextChanged(object sender, TextChangedEventArgs e)
        {
            PhMemoTagKeyword.Visibility = string.IsNullOrWhiteSpace(TxtMemoTagKeyword.Text) ? Visibility.Visible : Visibility.Collapsed;
            _memoTagKeyword = TxtMemoTagKeyword.Text ?? "";
            await SearchNotepadTagAsync();
        }

        /// <summary>
        /// A null selection, as when a filter button clears the list, returns at once so clearing
        /// does not start a search. Picking a tag switches to "tag" mode and unchecks all four
        /// filter buttons.
        /// </summary>
        private async void LstMemoTags_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var tag = LstMemoTags.SelectedItem as NotepadTagInfo;
            if (tag == null) return;

            _memoListType = 0;
            _memoFilterMode = "tag";
            _selectedMemoTagNo = tag.NotepadTagNo;
            BtnMemoFilterAll.IsChecked = false;
            BtnMemoFilterPinned.IsChecked = false;
            BtnMemoFilterShared.IsChecked = false;
            BtnMemoFilterNoTag.IsChecked = false;

            await SearchNotepadAsync();
        }

        /// <summary>
        /// Flips pinned and sends the memo's other fields back unchanged. IsPinned 1 becomes 0, and
        /// any other value becomes 1. Only the memo list is reloaded afterwards.
        /// </summary>
        private async void BtnToggleMemoPinned_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var memo = (sender as FrameworkElement)?.DataContext as NotepadInfo;
                if (memo == null) return;

                int isPinned = memo.IsPinned == 1 ? 0 : 1;
                var tagNos = memo.Tags?.Select(x => x.NotepadTagNo).ToList() ?? new List<long>();

                await NotepadSrv.NotepadUpdate(
                    memo.NotepadNo,
                    memo.Title,
                    memo.ContentText,
                    isPinned,
                    memo.IsShared,
                    memo.IsEdited,
                    tagNos);

                await SearchNotepadAsync();
            }
            catch (ApiException ex)
            {
                Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch
            {
                Error("系统异常");
            }
        }

        /// <summary>
        /// Deletes a tag after confirmation. The filters are then reset to "all", because the tag
        /// being filtered on may be the one just deleted. Tags reload before memos.
        /// </summary>
        private void BtnDeleteMemoTag_Click(object sender, RoutedEventArgs e)
        {
            var tag = (sender as FrameworkElement)?.DataContext as NotepadTagInfo;
            if (tag == null) return;

            DialogHelper.Confirm("确定要删除标签「" + tag.TagName + "」吗？删除后，相关备忘录将会移除此标签。", async ok =>
            {
                if (!ok) return;
                try
                {
                    await NotepadSrv.NotepadTagDelete(tag.NotepadTagNo);
                    _memoListType = 0;
                    _selectedMemoTagNo = 0;
                    _memoFilterMode = "all";
                    LstMemoTags.SelectedItem = null;
                    BtnMemoFilterAll.IsChecked = true;
                    BtnMemoFilterPinned.IsChecked = false;
                    BtnMemoFilterShared.IsChecked = false;
                    BtnMemoFilterNoTag.IsChecked = false;
                    await SearchNotepadTagAsync();
                    await SearchNotepadAsync();
                }
                catch (ApiException ex)
                {
                    Warning(ErrorHandling.ApiMessage(ex.StatusCode));
                }
                catch
                {
                    Error("系统异常");
                }
            });
        }

        /// <summary>
        /// Adds a new memo with the clicked memo's title (trimmed), content (untrimmed), pinned,
        /// shared and edited values and the same tag numbers. Blank title or content is sent as
        /// null.
        /// </summary>
        private async void BtnCopyMemo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var memo = (sender as FrameworkElement)?.DataContext as NotepadInfo;
                if (memo == null) return;

                string title = string.IsNullOrWhiteSpace(memo.Title) ? null : memo.Title.Trim();
                string contentText = string.IsNullOrWhiteSpace(memo.ContentText) ? null : memo.ContentText;
                int isPinned = memo.IsPinned;
                var tagNos = memo.Tags?.Select(x => x.NotepadTagNo).ToList() ?? new List<long>();

                await NotepadSrv.NotepadAdd(title, contentText, isPinned, memo.IsShared, memo.IsEdited, tagNos);
                await SearchNotepadTagAsync();
                await SearchNotepadAsync();
                Success("复制成功");
            }
            catch (ApiException ex)
            {
                Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch
            {
                Error("系统异常");
            }
        }

        /// <summary>
        /// Runs only when the saved account type is 1; otherwise it returns with no message.
        /// Unsharing also clears edited, while sharing keeps the memo's current edited value. For
        /// example, shared 1 and edited 1 become 0 and 0.
        /// </summary>
        private async void BtnToggleMemoShared_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Properties.Settings.Default.AccountType != 1) return;
                var memo = (sender as FrameworkElement)?.DataContext as NotepadInfo;
                if (memo == null) return;

                int newShared = memo.IsShared == 1 ? 0 : 1;
                int newEdited = newShared == 1 ? memo.IsEdited : 0;
                var tagNos = memo.Tags?.Select(x => x.NotepadTagNo).ToList() ?? new List<long>();

                await NotepadSrv.NotepadUpdate(memo.NotepadNo, memo.Title, memo.ContentText, memo.IsPinned, newShared, newEdited, tagNos);
                await SearchNotepadAsync();
            }
            catch (ApiException ex)
            {
                Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch
            {
                Error("系统异常");
            }
        }

        /// <summary>
        /// Flips edited. Turning it on also forces shared to 1, and turning it off leaves shared as
        /// it was. For example, shared 0 and edited 0 become shared 1 and edited 1.
        /// </summary>
        private async void BtnToggleMemoEdited_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var memo = (sender as FrameworkElement)?.DataContext as NotepadInfo;
                if (memo == null) return;

                int newEdited = memo.IsEdited == 1 ? 0 : 1;
                var tagNos = memo.Tags?.Select(x => x.NotepadTagNo).ToList() ?? new List<long>();
                int shared = memo.IsShared;
                if (newEdited == 1) shared = 1;

                await NotepadSrv.NotepadUpdate(memo.NotepadNo, memo.Title, memo.ContentText, memo.IsPinned, shared, newEdited, tagNos);
                await SearchNotepadAsync();
            }
            catch (ApiException ex)
            {
                Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch
            {
                Error("系统异常");
            }
        }

        private void ChkMemoShared_Checked(object sender, RoutedEventArgs e)
        {
            ChkMemoEdited.IsEnabled = true;
        }

        /// <summary>
        /// Unchecking shared also clears and disables edited, matching the rule that the save
        /// handler applies to isEdited.
        /// </summary>
        private void ChkMemoShared_Unchecked(object sender, RoutedEventArgs e)
        {
            ChkMemoEdited.IsChecked = false;
            ChkMemoEdited.IsEnabled = false;
        }
        #endregion

        /* 以下是汇入方法 */
        #region 汇入
        private string _base64Data = "";
        /// <summary>
        /// Clears any earlier file data each time the overlay opens. The title box keeps its text.
        /// </summary>
        private void BtnImportCustomerEvent_Click(object sender, RoutedEventArgs e)
        {
            TxtImportFileMsg.Text = "尚未选择文件";
            _base64Data = "";
            CustomerEventImportOverlay.Visibility = Visibility.Visible;
        }
        private void BtnCloseCustomerEventImport_Click(object sender, RoutedEventArgs e)
        {
            CustomerEventImportOverlay.Visibility = Visibility.Collapsed;
        }
        private void TxtImportTitle_TextChanged(object sender, TextChangedEventArgs e)
        {
            PhImportTitle.Visibility = string.IsNullOrEmpty(TxtImportTitle.Text) ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// Lets the user pick a .txt file and passes it to PhoneFileValidator. Any errors are shown
        /// together, one per line, and the method returns without changing _base64Data.
        /// </summary>
        private async void BtnUpload_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Title = "选择文件",
                Filter = "文字档案 (*.txt)|*.txt"
            };
            if (dialog.ShowDialog() != true)
                return;

            var result = PhoneFileValidator.Validate(dialog.FileName);

            if (!result.IsValid)
            {
                Warning(string.Join("\n", result.Errors));
                return;
            }
            TxtImportFileMsg.Text = string.Format("✅ 验证成功！ \n共读取 {0} 笔号码", result.PhoneNumbers.Count);

            // For example, three numbers become "n1\r\nn2\r\nn3", and those UTF-8 bytes are
            // Base64-encoded for the import request.
            string text = string.Join("\r\n", result.PhoneNumbers);
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            _base64Data = Convert.ToBase64String(bytes);
        }
        /// <summary>
        /// Needs both a title and loaded data; otherwise it returns with no message. The title is
        /// sent untrimmed. After the import, the event list reloads at the current page and then
        /// the overlay closes.
        /// </summary>
        private async void BtnSaveCustomerEventImport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(TxtImportTitle.Text) || string.IsNullOrEmpty(_base64Data))
                    return;

                await CustomerSrv.CustomerEventImportAsync(new CustomerEventImportReq()
                {
                    EventTitle = TxtImportTitle.Text,
                    Base64Data = _base64Data
                });
                await SearchCustomerEventAsync();
                CustomerEventImportOverlay.Visibility = Visibility.Collapsed;
            }
            catch (ApiException ex)
            {
                Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch
            {
                Error("系统异常");
            }
        }
        #endregion
    }
}
