/*
 * Shows a read-only, paged list of domains from DomainSrv, ten per page. The first Loaded event
 * starts LoadDomainListAsync, and the Prev and Next handlers move _pageIndex before calling it
 * again. Because the loader is public, a host can call it to refresh after changing the data, and
 * the view stays on the current page. _pageIndex and _totalPages are shared by the loader and the
 * buttons, and the loader pulls _pageIndex back when the total shrinks.
 */
using telvolia.Helper;
using telvolia.Services;
using telvolia.Services.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace telvolia.Views.Contents
{
    /// <summary>
    /// 域名列表（只读）；EnterpriseDomainView 承载它并加上新增、编辑、删除
    /// </summary>
    public partial class StaffDomainView : UserControl
    {
        private const int PageSize = 10;

        /// <summary>
        /// One-based page number sent as PageIndex. It survives reloads, so a refresh shows the
        /// same page again.
        /// </summary>
        private int _pageIndex = 1;

        /// <summary>
        /// Never below 1, so an empty list shows page 1 of 1 with both buttons disabled.
        /// </summary>
        private int _totalPages = 1;

        public StaffDomainView()
        {
            InitializeComponent();
            Loaded += StaffDomainView_Loaded;
        }

        /// <summary>
        /// 列表中选中的域名，未选中时为 null
        /// </summary>
        public DomainInfo SelectedDomain => DomainList.SelectedItem as DomainInfo;

        private async void StaffDomainView_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires again when the control re-enters the visual tree; load only once.
            Loaded -= StaffDomainView_Loaded;
            await LoadDomainListAsync();
        }

        /// <summary>
        /// 载入当前页；总数变少时页码收回到最后一页
        /// </summary>
        public async Task LoadDomainListAsync()
        {
            try
            {
                var resp = await DomainSrv.DomainListAsync(new DomainListReq { PageIndex = _pageIndex, PageSize = PageSize });
                var total = resp?.Total ?? 0;
                // Ceiling division: 21 domains at 10 per page give 3 pages. A total of 0, or a
                // null response, gives 1.
                _totalPages = total <= 0 ? 1 : (int)Math.Ceiling(total / (double)PageSize);
                if (_pageIndex > _totalPages)
                {
                    // The last page was emptied (a deletion): reload the page that now is last.
                    _pageIndex = _totalPages;
                    resp = await DomainSrv.DomainListAsync(new DomainListReq { PageIndex = _pageIndex, PageSize = PageSize });
                }

                DomainList.ItemsSource = resp?.Datas ?? new List<DomainInfo>();
                TextDomainCount.Text = $"{total} 个域名";
                TextDomainPageIndex.Text = _pageIndex.ToString();
                TextDomainTotalPages.Text = _totalPages.ToString();
                // Set from the corrected page: page 3 of 3 enables Prev and disables Next.
                BtnDomainPrev.IsEnabled = _pageIndex > 1;
                BtnDomainNext.IsEnabled = _pageIndex < _totalPages;
            }
            catch (ApiException ex)
            {
                // On failure the list, labels and buttons keep their last values, while _pageIndex
                // keeps the value the caller set.
                DialogHelper.Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch
            {
                DialogHelper.Error("系统异常");
            }
        }

        private async void BtnDomainPrev_Click(object sender, RoutedEventArgs e)
        {
            if (_pageIndex <= 1) return;
            _pageIndex--;
            await LoadDomainListAsync();
        }

        private async void BtnDomainNext_Click(object sender, RoutedEventArgs e)
        {
            if (_pageIndex >= _totalPages) return;
            _pageIndex++;
            await LoadDomainListAsync();
        }
    }
}
