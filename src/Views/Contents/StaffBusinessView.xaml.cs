/*
 * Runs a staff work screen that looks up one customer's overview, adds and edits that customer's
 * events in overlay panels, and manages memos with pinning, tags, filters and copying, beside chat
 * room and contact tabs. On first load it fetches memo tags, then memos, then the customer
 * overview, and after that it resizes the overview list whenever the view's size changes. Customer
 * event saves depend on _overview from the last search. Memo queries are built from the shared
 * filter mode, selected tag and list type fields. The tag overlay works on _memoTagMaster and the
 * _memoEditingTags draft. Each successful change re-queries the server instead of patching the
 * lists in memory.
 */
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
using System.Windows.Input;

namespace telvolia.Views.Contents
{
    /// <summary>
    /// StaffBusinessView.xaml 的交互逻辑
    /// </summary>
    public partial class StaffBusinessView : UserControl
    {
        public StaffBusinessView()
        {
            InitializeComponent();
            // The handler unsubscribes itself on its first run, so the initial queries run once
            // even if Loaded fires again later.
            Loaded += StaffBusinessView_Loaded;
        }   // StaffBusinessView

        #region CustomerOverview

        // 事件编辑中
        private CustomerEventInfo _event;
        // 备忘录编辑中
        private NotepadInfo _editingMemo;

        /// <summary>
        /// Starts as an empty response rather than null, so BtnOpenCustomerEventAdd_Click can read
        /// CustomerNo before any search has run.
        /// </summary>
        private CustomerOverviewResp _overview = new CustomerOverviewResp();
        private int _pageIndex = 1;
        private int _totalPages = 1;
        /// <summary>
        /// Used by CalcTotalPages; for example, 25 records at 10 per page gives 3 pages.
        /// </summary>
        private const int PageSize = 10;
        private bool _updatingPageUi = false;
        /// <summary>
        /// Full tag list from the last SearchNotepadTagAsync, left unfiltered by keyword; the tag
        /// overlay and the case-insensitive duplicate-name checks read it.
        /// </summary>
        private List<NotepadTagInfo> _memoTagMaster = new List<NotepadTagInfo>();
        /// <summary>
        /// Draft tag list for the memo open in the edit overlay. BtnSaveMemo_Click turns it into
        /// tag numbers, and the tag overlay toggles entries in it.
        /// </summary>
        private List<NotepadTagInfo> _memoEditingTags = new List<NotepadTagInfo>();
        /// <summary>
        /// Zero means no tag filter; it holds a real tag number only while _memoFilterMode is
        /// "tag".
        /// </summary>
        private long _selectedMemoTagNo = 0;
        /// <summary>
        /// "no_tag" is also used. SearchNotepadAsync maps all, pinned, no_tag and tag to filter
        /// types 0, 1, 2 and 3.
        /// </summary>
        private string _memoFilterMode = "all"; // all = 全部 / pinned = 标星 / tag = 标签过滤
        /// <summary>
        /// When true, clicking a tag in the overlay toggles it on the draft memo and new tags are
        /// attached automatically. When false, the overlay only adds and deletes tags.
        /// </summary>
        private bool _isMemoEditingTagMode = false; // 是否为关联标签模式
        private string _memoTagKeyword = "";
        /// <summary>
        /// Each search takes the next number and compares it after the await. If "a" starts search
        /// 1 and "ab" starts search 2, a late reply to search 1 sees 1 != 2 and is dropped.
        /// </summary>
        private int _memoSearchNo = 0; // 只显示最后一次备忘录查询的结果

        /// <summary>
        /// 加载
        /// </summary>
        private async void StaffBusinessView_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= StaffBusinessView_Loaded;
            // Height tracking is hooked only here, so resizing starts to matter once the view has
            // loaded.
            SizeChanged += StaffBusinessView_SizeChanged;

            // Tags load before memos so the tag list is ready when memos show. The overview search
            // sends no request while both its search boxes are empty.
            await SearchNotepadTagAsync();
            await SearchNotepadAsync();
            await SearchCustomerOverviewAsync();


        }   // StaffBusinessView_Loaded

        private void StaffBusinessView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateCustomerOverviewMaxHeight();
        }   // StaffBusinessView_SizeChanged

        private void UpdateCustomerOverviewMaxHeight()
        {
            // Guards against the named list element being null, in which case there is nothing to
            // size.
            if (SvCustomerOverviewList == null)
            {
                return;
            }

            // 顶部条件区 + 标题 + 分页 + 边距，给整个页面预留一个大概总占用高度
            const double fixedTopHeight = 250;
            const double minHeight = 180;

            // The list gets whatever is left below an estimated 250 of fixed content. With
            // ActualHeight 700 that is 450; with 400 it is 150, which the floor below raises to
            // 180.
            var maxHeight = ActualHeight - fixedTopHeight;

            if (maxHeight < minHeight)
            {
                maxHeight = minHeight;
            }

            // This sets Height, not MaxHeight, so the list area fills the computed space even when
            // it has few rows.
            SvCustomerOverviewList.Height = maxHeight;
        }   // UpdateCustomerOverviewMaxHeight

        /// <summary>
        /// Returns at least 1 so a page counter never shows zero pages; 0 or a negative total gives
        /// 1.
        /// </summary>
        private int CalcTotalPages(int total)
        {
            if (total <= 0)
            {
                return 1;
            }

            // The double cast avoids integer division: 25 / 10 would give 2, while Ceiling(2.5)
            // gives 3, and 30 gives exactly 3.
            return (int)Math.Ceiling(total / (double)PageSize);
        }

        /// <summary>
        /// Inclusive bounds: Clamp(0, 1, 5) is 1, Clamp(9, 1, 5) is 5 and Clamp(3, 1, 5) is 3.
        /// </summary>
        private int Clamp(int value, int min, int max)
        {
            if (value < min)
            {
                return min;
            }

            if (value > max)
            {
                return max;
            }

            return value;
        }

        private void PageIndex_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled to true blocks the typed text, so minus signs, spaces and letters
            // never reach the page box. The numeric range is not limited here.
            e.Handled = !Regex.IsMatch(e.Text, "^[0-9]+$");
        }

        private void PageIndex_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // 只允许粘贴纯数字文本
            if (!e.DataObject.GetDataPresent(DataFormats.Text))
            {
                // Cancels pastes that carry no text at all, such as an image.
                e.CancelCommand();
                return;
            }

            var text = e.DataObject.GetData(DataFormats.Text) as string;

            // "12a" and "  " are both rejected, while "12" is pasted unchanged.
            if (string.IsNullOrWhiteSpace(text) || !Regex.IsMatch(text, "^[0-9]+$"))
            {
                e.CancelCommand();
            }
        }

        // 客户信息搜索
        private async Task SearchCustomerOverviewAsync()
        {
            try
            {
                // At least one of name or phone is required. When both are empty the method
                // returns without a request and keeps the previous results on screen.
                if (string.IsNullOrEmpty(TxtCustomerOverviewName.Text) && string.IsNullOrEmpty(TxtCustomerOverviewPhone.Text))
                {
                    return;
                }

                // The raw box text is sent without trimming.
                var res = await CustomerSrv.CustomerOverviewAsync(TxtCustomerOverviewName.Text, TxtCustomerOverviewPhone.Text);
                // The whole response replaces _overview, so the add-event overlay uses this
                // customer's CustomerNo from now on.
                this._overview = res;
                this.TxtCustomerName.Text = res.Name;
                this.TxtCustomerPhone.Text = res.Phone;
                this.CustomerOverview.ItemsSource = res.Datas;

                // Refresh makes the list read its items again even when the same collection
                // instance is assigned again.
                this.CustomerOverview.Items.Refresh();

                // The height is recomputed once the new rows are bound.
                UpdateCustomerOverviewMaxHeight();
            }
            catch (ApiException ex)
            {
                // API errors are shown as a warning mapped from the status code; anything else
                // falls to the generic system error below.
                DialogHelper.Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch (Exception)
            {
                DialogHelper.Error("系统异常");
            }
        }   // SearchCustomerOverviewAsync

        // 客户信息搜索按钮
        private async void BtnSearchCustomerOverview_Click(object sender, RoutedEventArgs e)
        {
            await SearchCustomerOverviewAsync();
        }   // BtnSearchCustomerOverview_Click

        private void TxtCustomerOverviewPhone_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Shows the placeholder element only while the box is empty. The other Ph* handlers in
            // this view follow the same pattern.
            PhCustomerOverviewPhone.Visibility = string.IsNullOrEmpty(TxtCustomerOverviewPhone.Text) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }   // TxtCustomerOverviewPhone_TextChanged

        private void TxtCustomerOverviewName_TextChanged(object sender, TextChangedEventArgs e)
        {
            PhCustomerOverviewName.Visibility = string.IsNullOrEmpty(TxtCustomerOverviewName.Text) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }   // TxtCustomerOverviewName_TextChanged

        /// <summary>
        /// 新增事件弹窗
        /// </summary>
        private void BtnOpenCustomerEventAdd_Click(object sender, RoutedEventArgs e)
        {
            // Without a customer from a search, CustomerNo stays at its initial value, and the
            // overlay does not open because an event must belong to a customer.
            if (_overview.CustomerNo <= 0)
            {
                return;
            }

            // Title and remark are cleared each time, but the status combo keeps whatever was last
            // chosen.
            this.TxtAddTitle.Text = "";
            this.TxtAddRemark.Text = "";
            this.CustomerEventAddOverlay.Visibility = Visibility.Visible;
        }   // BtnOpenCustomerEventAdd_Click

        /// <summary>
        /// 新增事件弹窗关闭
        /// </summary>
        private void BtnCloseCustomerEventAdd_Click(object sender, RoutedEventArgs e)
        {
            CustomerEventAddOverlay.Visibility = Visibility.Collapsed;
        }   // BtnCloseCustomerEventAdd_Click

        private void TxtAddTitle_TextChanged(object sender, TextChangedEventArgs e)
        {
            PhAddTitle.Visibility = string.IsNullOrEmpty(TxtAddTitle.Text) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void TxtAddRemark_TextChanged(object sender, TextChangedEventArgs e)
        {
            PhAddRemark.Visibility = string.IsNullOrEmpty(TxtAddRemark.Text) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 新增事件保存按钮
        /// </summary>
        private async void BtnSaveCustomerEventAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Both title and remark are required. Missing input returns silently, and the
                // overlay stays open.
                if (string.IsNullOrEmpty(TxtAddTitle.Text) || string.IsNullOrEmpty(TxtAddRemark.Text))
                {
                    return;
                }
                
                // Status comes from the combo's SelectedValue text, so "1" becomes 1. If nothing
                // is selected the call throws, and the general catch shows the system error.
                await CustomerSrv.CustomerEventAddAsync(new CustomerEventAddReq
                {
                    CustomerNo = _overview.CustomerNo,
                    Title = TxtAddTitle.Text.Trim(),
                    Remark = TxtAddRemark.Text.Trim(),
                    Status = int.Parse(CmbAddStatus.SelectedValue.ToString())
                });

                // The overlay closes only after both the save and the refresh succeed, so a
                // failure leaves the user's input in place.
                await SearchCustomerOverviewAsync();

                CustomerEventAddOverlay.Visibility = Visibility.Collapsed;
            }
            catch (ApiException ex)
            {
                DialogHelper.Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch (Exception)
            {
                DialogHelper.Error("系统异常");
            }
        }

        /// <summary>
        /// 编辑事件弹窗
        /// </summary>
        private void BtnOpenCustomerEventEdit_Click(object sender, RoutedEventArgs e)
        {
            // Each row's button carries its event item as DataContext, which identifies the row
            // that was clicked.
            var button = sender as Button;
            var item = button?.DataContext as CustomerEventInfo;

            if (item == null)
            {
                return;
            }

            // Remembered so the save handler can send this event's EventNo.
            _event = item;

            this.TxtEditTitle.Text = _event.Title;
            this.TxtEditRemark.Text = _event.Remark;
            this.CmbEditStatus.SelectedValue = _event.Status;
            this.CustomerEventEditOverlay.Visibility = System.Windows.Visibility.Visible;
        }   // BtnOpenCustomerEventEdit_Click

        /// <summary>
        /// 编辑事件弹窗关闭
        /// </summary>
        private void BtnCloseCustomerEventEdit_Click(object sender, RoutedEventArgs e)
        {
            CustomerEventEditOverlay.Visibility = Visibility.Collapsed;
        }   // BtnCloseCustomerEventEdit_Click

        private void TxtEditRemark_TextChanged(object sender, TextChangedEventArgs e)
        {
            PhEditRemark.Visibility = string.IsNullOrEmpty(TxtEditRemark.Text) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 编辑事件保存按钮
        /// </summary>
        private async void BtnSaveCustomerEventEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only remark is required. The title is shown but not sent, so an edit changes
                // only remark and status.
                if (string.IsNullOrEmpty(TxtEditRemark.Text))
                {
                    return;
                }
              
                // Uses the event stored by the last BtnOpenCustomerEventEdit_Click.
                await CustomerSrv.CustomerEventUpdateAsync(new CustomerEventUpdateReq 
                { 
                    EventNo = _event.EventNo,
                    Remark = TxtEditRemark.Text.Trim(),
                    Status = int.Parse(CmbEditStatus.SelectedValue.ToString())
                });

                // As with adding, the overlay stays open if the update or refresh fails.
                await SearchCustomerOverviewAsync();

                CustomerEventEditOverlay.Visibility = Visibility.Collapsed;
            }
            catch (ApiException ex)
            {
                DialogHelper.Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch (Exception)
            {
                DialogHelper.Error("系统异常");
            }
        }

        #endregion

        #region ChatRoom

        private void TabChatRoom_Click(object sender, RoutedEventArgs e)
        {
            // The three tabs are made mutually exclusive by hand; each tab handler sets all three
            // flags.
            TabChatRoom.IsChecked = true;
            TabMemo.IsChecked = false;
            TabContact.IsChecked = false;
        }

        #endregion

        #region Memo

        /// <summary>
        /// Sent as listType on every memo search. Choosing a tag in the tag list forces it back to
        /// 0.
        /// </summary>
        private int _memoListType = 0; // 0 我的备忘录 / 1 共享备忘录

        private void TabMemo_Click(object sender, RoutedEventArgs e)
        {
            TabChatRoom.IsChecked = false;
            TabMemo.IsChecked = true;
            TabContact.IsChecked = false;
        }

        private async Task SearchNotepadAsync()
        {
            try
            {
                // Whitespace-only input becomes an empty keyword, so typing spaces searches
                // everything.
                var keyword = string.IsNullOrWhiteSpace(TxtMemoKeyword.Text) ? "" : TxtMemoKeyword.Text.Trim();

                // Any mode other than pinned, no_tag and tag, including "all", maps to 0.
                int filterMode = 0;

                if (_memoFilterMode == "pinned")
                {
                    filterMode = 1;
                }
                else if (_memoFilterMode == "no_tag")
                {
                    filterMode = 2;
                }
                else if (_memoFilterMode == "tag")
                {
                    filterMode = 3;
                }

                int searchNo = ++_memoSearchNo;
                // Fetches only the first page of up to 100 memos; this code has no further paging
                // for memos.
                var res = await NotepadSrv.GetNotepadListAsync(
                    keyword: keyword,
                    filterType: filterMode,
                    notepadTagNo: _selectedMemoTagNo,
                    listType: _memoListType,
                    pageIndex: 1,
                    pageSize: 100
                );
                // Drops results from a search that has since been superseded, so the list always
                // matches the latest filters.
                if (searchNo != _memoSearchNo) return;

                // Tag is set together with ItemsSource, so it always matches the list type of the
                // results shown.
                MemoList.Tag = _memoListType;
                MemoList.ItemsSource = res.Datas;
                MemoList.Items.Refresh();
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
        private async Task SearchNotepadTagAsync()
        {
            try
            {
                var res = await NotepadSrv.GetNotepadTagListAsync();

                // A null Datas becomes an empty list, so the later Any, Where and FirstOrDefault
                // calls never run on null.
                _memoTagMaster = res.Datas ?? new List<NotepadTagInfo>();

                // The keyword filter applies only to the left-hand tag list. The comparison below
                // is case-sensitive, so "Work" does not match "work".
                var keyword = string.IsNullOrWhiteSpace(TxtMemoTagKeyword.Text) ? "" : TxtMemoTagKeyword.Text.Trim();

                var filtered = _memoTagMaster.AsEnumerable();

                if (!string.IsNullOrWhiteSpace(keyword))
                {
                    filtered = filtered.Where(x => x.TagName.Contains(keyword));
                }

                // In tag mode, assigning a tag to SelectedItem below can raise SelectionChanged,
                // which runs another memo search and resets the list type to 0.
                LstMemoTags.ItemsSource = filtered.ToList();
                LstMemoTags.Items.Refresh();
                // The reloaded list holds new objects, so an active tag filter is selected again.
                LstMemoTags.SelectedItem = _memoFilterMode == "tag" ? filtered.FirstOrDefault(x => x.NotepadTagNo == _selectedMemoTagNo) : null;

                // The overlay list always gets the unfiltered master list.
                MemoTagMasterList.ItemsSource = _memoTagMaster;
                MemoTagMasterList.Items.Refresh();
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
        /// Each keystroke starts a search. The search counter makes only the newest reply fill the
        /// list.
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

        private void TxtMemoTagName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The duplicate check trims and ignores case, so " work " is flagged when a tag named
            // "Work" exists.
            var tagName = (TxtMemoTagName.Text ?? "").Trim();

            PhMemoTagName.Visibility = string.IsNullOrWhiteSpace(TxtMemoTagName.Text) ? Visibility.Visible : Visibility.Collapsed;

            bool isDuplicate = !string.IsNullOrWhiteSpace(tagName) && _memoTagMaster.Any(x => string.Equals(x.TagName, tagName, StringComparison.OrdinalIgnoreCase));

            // This only shows a warning; BtnAddMemoTag_Click repeats the check before adding.
            TxtMemoTagNameError.Visibility = isDuplicate ? Visibility.Visible : Visibility.Collapsed;
        }

        private void BtnOpenMemoEdit_Click(object sender, RoutedEventArgs e)
        {
            // One handler serves both new and edit. A sender whose DataContext is not a memo, such
            // as a toolbar button, opens an empty new-memo form.
            var item = (sender as FrameworkElement)?.DataContext as NotepadInfo;

            if (item == null)
            {
                _editingMemo = null;
                TxtMemoEditTitle.Text = "新增备忘录";
                TxtMemoTitle.Text = "";
                TxtMemoContent.Text = "";
                ChkMemoPinned.IsChecked = false;
                _memoEditingTags = new List<NotepadTagInfo>();
            }
            else
            {
                _editingMemo = item;
                TxtMemoEditTitle.Text = "编辑备忘录";
                TxtMemoTitle.Text = item.Title ?? "";
                TxtMemoContent.Text = item.ContentText ?? "";
                ChkMemoPinned.IsChecked = item.IsPinned == 1;
                // ToList copies the tags, so toggling them in the overlay leaves item.Tags
                // untouched until a save and reload.
                _memoEditingTags = item.Tags?.ToList() ?? new List<NotepadTagInfo>();
            }

            RefreshMemoSelectedTagList();

            // Placeholders are set here as well, because assigning the same Text value again does
            // not change the content and so may not raise TextChanged.
            PhMemoTitle.Visibility = string.IsNullOrWhiteSpace(TxtMemoTitle.Text) ? Visibility.Visible : Visibility.Collapsed;
            PhMemoContent.Visibility = string.IsNullOrWhiteSpace(TxtMemoContent.Text) ? Visibility.Visible : Visibility.Collapsed;

            MemoEditOverlay.Visibility = Visibility.Visible;
        }

        private void BtnCloseMemoEdit_Click(object sender, RoutedEventArgs e)
        {
            MemoEditOverlay.Visibility = Visibility.Collapsed;
        }

        private void RefreshMemoSelectedTagList()
        {
            // Setting null first forces the list to rebuild from the fresh copy.
            MemoSelectedTagList.ItemsSource = null;
            MemoSelectedTagList.ItemsSource = _memoEditingTags.ToList();
        }

        private async void BtnSaveMemo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Blank title and content are sent as null, not as empty strings.
                var title = string.IsNullOrWhiteSpace(TxtMemoTitle.Text) ? null : TxtMemoTitle.Text.Trim();
                var content = string.IsNullOrWhiteSpace(TxtMemoContent.Text) ? null : TxtMemoContent.Text.Trim();

                int isPinned = ChkMemoPinned.IsChecked == true ? 1 : 0;

                var tagNos = _memoEditingTags.Select(x => x.NotepadTagNo).ToList();

                // The 200-character limit is checked after trimming. A 201-character title shows a
                // warning and keeps the overlay open. Content has no length check here.
                if (!string.IsNullOrEmpty(title) && title.Length > 200)
                {
                    DialogHelper.Warning("标题最多200个字");
                    return;
                }

                // A null _editingMemo means the overlay was opened as a new memo.
                if (_editingMemo == null)
                {
                    // New memos are always created with isShared 0 and isEdited 0.
                    await NotepadSrv.NotepadAdd(
                        title: title,
                        contentText: content,
                        isPinned: isPinned,
                        isShared: 0,
                        isEdited: 0,
                        notepadTagNos: tagNos
                    );
                }
                else
                {
                    // Edits pass null for isEdited and isShared, and always send the full tag list.
                    await NotepadSrv.NotepadUpdate(
                        no: _editingMemo.NotepadNo,
                        title: title,
                        contentText: content,
                        isPinned: isPinned,
                        isEdited: null,
                        isShared: null,
                        notepadTagNos: tagNos
                    );
                }

                // Tags reload first, then memos. Because each memo search takes a new counter
                // value, only the last search fills the list.
                await SearchNotepadTagAsync();

                await SearchNotepadAsync();

                // The overlay closes only when the save and both reloads succeed.
                MemoEditOverlay.Visibility = Visibility.Collapsed;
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

        private void BtnDeleteMemo_Click(object sender, RoutedEventArgs e)
        {
            var memo = (sender as FrameworkElement)?.DataContext as NotepadInfo;

            if (memo == null)
            {
                return;
            }


            // An empty title is shown as a fixed untitled label in the prompt. The async callback
            // deletes only when the user confirms.
            string title = string.IsNullOrWhiteSpace(memo.Title) ? "无标题" : memo.Title;
            DialogHelper.Confirm($"确定要删除备忘录「{title}」吗？", async (ok) =>
            {
                if (!ok)
                {
                    return;
                }

                try
                {
                    // After deletion, tags and memos both reload so counts and lists match the
                    // server.
                    await NotepadSrv.NotepadDelete(memo.NotepadNo);

                    await SearchNotepadTagAsync();

                    await SearchNotepadAsync();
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

        private void BtnOpenMemoTagManageOverlay_Click(object sender, RoutedEventArgs e)
        {
            // Management mode: tag clicks in the overlay do not touch any memo draft. Tag mirrors
            // the flag for the overlay's XAML.
            _isMemoEditingTagMode = false;
            MemoTagOverlay.Tag = false;
            OpenMemoTagOverlay();
        }

        private void BtnOpenMemoTagOverlay_Click(object sender, RoutedEventArgs e)
        {
            // Editing mode is opened from the memo editor, so tag clicks toggle tags on the draft
            // memo.
            _isMemoEditingTagMode = true;
            MemoTagOverlay.Tag = true;
            OpenMemoTagOverlay();
        }

        private void OpenMemoTagOverlay()
        {
            // Clears the leftover name input and hides any earlier duplicate warning.
            TxtMemoTagName.Text = "";
            PhMemoTagName.Visibility = Visibility.Visible;
            TxtMemoTagNameError.Visibility = Visibility.Collapsed;

            // Resetting to null and reassigning rebinds the list to the current master list.
            MemoTagMasterList.ItemsSource = null;
            MemoTagMasterList.ItemsSource = _memoTagMaster;
            MemoTagMasterList.Items.Refresh();

            MemoTagOverlay.Visibility = Visibility.Visible;
        }

        private void BtnCloseMemoTagOverlay_Click(object sender, RoutedEventArgs e)
        {
            MemoTagOverlay.Visibility = Visibility.Collapsed;
        }

        private async void BtnAddMemoTag_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The name is trimmed. An empty result warns the user, and a name matching any
                // cached tag regardless of case shows the inline error.
                var tagName = (TxtMemoTagName.Text ?? "").Trim();

                if (string.IsNullOrWhiteSpace(tagName))
                {
                    DialogHelper.Warning("请输入标签名称");
                    return;
                }

                var duplicated = _memoTagMaster.Any(x => string.Equals(x.TagName, tagName, StringComparison.OrdinalIgnoreCase));

                if (duplicated)
                {
                    TxtMemoTagNameError.Visibility = Visibility.Visible;
                    return;
                }

                // The duplicate check above compares against the last loaded list, so the server
                // may still reject the name; its error is then shown by the ApiException catch.
                await NotepadSrv.NotepadTagAdd(tagName);

                // Clearing the text raises TextChanged, which hides the duplicate warning and
                // shows the placeholder.
                TxtMemoTagName.Text = "";

                // Reloading gives the new tag its server-assigned number, which is needed before
                // it can be attached.
                await SearchNotepadTagAsync();

                if (_isMemoEditingTagMode)
                {
                    // Finds the new tag by exact name and attaches it to the draft once; the
                    // number check keeps it from being added twice.
                    var tag = _memoTagMaster.FirstOrDefault(x => x.TagName == tagName);

                    if (tag != null && !_memoEditingTags.Any(x => x.NotepadTagNo == tag.NotepadTagNo))
                    {
                        _memoEditingTags.Add(tag);
                    }

                    RefreshMemoSelectedTagList();
                }

                // Refreshes the overlay rows so their templates re-read the draft's selection
                // state.
                MemoTagMasterList.Items.Refresh();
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

        private void BtnSelectMemoTag_Click(object sender, RoutedEventArgs e)
        {
            // In management mode, clicking a tag row does nothing.
            if (!_isMemoEditingTagMode)
            {
                return;
            }

            var tag = (sender as FrameworkElement)?.DataContext as NotepadTagInfo;

            if (tag == null)
            {
                return;
            }

            // Matching is by NotepadTagNo rather than by reference, because each reload creates
            // new tag objects.
            bool exists = _memoEditingTags.Any(x => x.NotepadTagNo == tag.NotepadTagNo);

            if (exists)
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

        private void BtnRemoveMemoTag_Click(object sender, RoutedEventArgs e)
        {
            var tag = (sender as FrameworkElement)?.DataContext as NotepadTagInfo;

            if (tag == null)
            {
                return;
            }

            // Removes every draft entry with this number; it has no effect if the tag is not
            // attached.
            _memoEditingTags.RemoveAll(x => x.NotepadTagNo == tag.NotepadTagNo);

            RefreshMemoSelectedTagList();
            MemoTagMasterList.Items.Refresh();
        }

        private async void BtnMemoFilterAll_Click(object sender, RoutedEventArgs e)
        {
            // Filter buttons are made mutually exclusive by hand. These three handlers keep the
            // current list type and clear any tag selection.
            _memoFilterMode = "all";
            _selectedMemoTagNo = 0;
            LstMemoTags.SelectedItem = null;

            BtnMemoFilterAll.IsChecked = true;
            BtnMemoFilterPinned.IsChecked = false;
            BtnMemoFilterNoTag.IsChecked = false;

            await SearchNotepadAsync();
        }

        private async void BtnMemoFilterPinned_Click(object sender, RoutedEventArgs e)
        {
            _memoFilterMode = "pinned";
            _selectedMemoTagNo = 0;
            LstMemoTags.SelectedItem = null;

            BtnMemoFilterAll.IsChecked = false;
            BtnMemoFilterPinned.IsChecked = true;
            BtnMemoFilterNoTag.IsChecked = false;

            await SearchNotepadAsync();
        }

        private async void BtnMemoFilterNoTag_Click(object sender, RoutedEventArgs e)
        {
            _memoFilterMode = "no_tag";
            _selectedMemoTagNo = 0;
            LstMemoTags.SelectedItem = null;

            BtnMemoFilterAll.IsChecked = false;
            BtnMemoFilterPinned.IsChecked = false;
            BtnMemoFilterNoTag.IsChecked = true;

            await SearchNotepadAsync();
        }

        private async void TxtMemoTagKeyword_TextChanged(object sender, TextChangedEventArgs e)
        {
            PhMemoTagKeyword.Visibility = string.IsNullOrWhiteSpace(TxtMemoTagKeyword.Text) ? Visibility.Visible : Visibility.Collapsed;

            // SearchNotepadTagAsync reads the box directly and fetches the tag list from the
            // server again on each keystroke.
            _memoTagKeyword = TxtMemoTagKeyword.Text ?? "";

            await SearchNotepadTagAsync();
        }

        private async void LstMemoTags_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedTag = LstMemoTags.SelectedItem as NotepadTagInfo;

            // A null selection, for example after a filter reset, is ignored so clearing the
            // selection does not start a search.
            if (selectedTag == null)
            {
                return;
            }

            // Tag filtering always switches to my memos and unchecks all three filter buttons.
            _memoListType = 0;
            _memoFilterMode = "tag";
            _selectedMemoTagNo = selectedTag.NotepadTagNo;
            TabMyMemo.IsChecked = true;
            TabSharedMemo.IsChecked = false;

            BtnMemoFilterAll.IsChecked = false;
            BtnMemoFilterPinned.IsChecked = false;
            BtnMemoFilterNoTag.IsChecked = false;

            await SearchNotepadAsync();
        }

        private async void BtnToggleMemoPinned_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = (sender as FrameworkElement)?.DataContext as NotepadInfo;

                if (item == null)
                {
                    return;
                }

                // 1 becomes 0; any other value becomes 1.
                int newStar = item.IsPinned == 1 ? 0 : 1;

                var tagNos = item.Tags?.Select(x => x.NotepadTagNo).ToList() ?? new List<long>();

                // The memo's current title, content and tags are sent back unchanged, so the
                // update changes only the pin state. Only the memo list reloads afterwards.
                await NotepadSrv.NotepadUpdate(
                    no: item.NotepadNo,
                    title: item.Title,
                    contentText: item.ContentText,
                    isPinned: newStar,
                    isEdited: null,
                    isShared: null,
                    notepadTagNos: tagNos
                );

                await SearchNotepadAsync();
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

        private void BtnDeleteMemoTag_Click(object sender, RoutedEventArgs e)
        {
            var tag = (sender as FrameworkElement)?.DataContext as NotepadTagInfo;

            if (tag == null)
            {
                return;
            }

            DialogHelper.Confirm($"确定要删除标签「{tag.TagName}」吗？删除后，相关备忘录将会移除此标签。", async (ok) =>
            {
                if (!ok)
                {
                    return;
                }

                try
                {
                    await NotepadSrv.NotepadTagDelete(tag.NotepadTagNo);

                    // The filter resets to all whether or not the deleted tag was the selected
                    // one.
                    _selectedMemoTagNo = 0;
                    _memoFilterMode = "all";

                    LstMemoTags.SelectedItem = null;

                    BtnMemoFilterAll.IsChecked = true;
                    BtnMemoFilterPinned.IsChecked = false;
                    BtnMemoFilterNoTag.IsChecked = false;

                    await SearchNotepadTagAsync();
                    await SearchNotepadAsync();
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

        private async void BtnCopyMemo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = (sender as FrameworkElement)?.DataContext as NotepadInfo;

                if (item == null)
                {
                    return;
                }

                // The copy keeps the title trimmed, the content as it is, the pin state and the
                // tags, and is created with shared and edited set to 0.
                var title = string.IsNullOrWhiteSpace(item.Title) ? null : item.Title.Trim();
                var content = string.IsNullOrWhiteSpace(item.ContentText) ? null : item.ContentText;
                int isPinned = item.IsPinned;
                var tagNos = item.Tags?.Select(x => x.NotepadTagNo).ToList() ?? new List<long>();

                await NotepadSrv.NotepadAdd(
                    title: title,
                    contentText: content,
                    isPinned: isPinned,
                    isShared: 0,
                    isEdited: 0,
                    notepadTagNos: tagNos
                );

                await SearchNotepadTagAsync();
                await SearchNotepadAsync();

                DialogHelper.Success("复制成功");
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

        private async void TabMyMemo_Click(object sender, RoutedEventArgs e)
        {
            // My memos reloads both tags and memos. The shared tab below reloads only memos.
            _memoListType = 0;

            TabMyMemo.IsChecked = true;
            TabSharedMemo.IsChecked = false;

            ResetMemoFilterToAll();

            await SearchNotepadTagAsync();

            await SearchNotepadAsync();
        }

        private async void TabSharedMemo_Click(object sender, RoutedEventArgs e)
        {
            _memoListType = 1;

            TabMyMemo.IsChecked = false;
            TabSharedMemo.IsChecked = true;

            ResetMemoFilterToAll();

            await SearchNotepadAsync();
        }

        private void ResetMemoFilterToAll()
        {
            // Resets only the filter state and buttons. The caller sets the list type and runs the
            // searches.
            _memoFilterMode = "all";
            _selectedMemoTagNo = 0;
            LstMemoTags.SelectedItem = null;

            BtnMemoFilterAll.IsChecked = true;
            BtnMemoFilterPinned.IsChecked = false;
            BtnMemoFilterNoTag.IsChecked = false;
        }


        #endregion

        #region Contact

        private void TabContact_Click(object sender, RoutedEventArgs e)
        {
            // Same hand-made tab exclusivity as the chat room and memo tabs.
            TabChatRoom.IsChecked = false;
            TabMemo.IsChecked = false;
            TabContact.IsChecked = true;
        }

        #endregion

    }
}
