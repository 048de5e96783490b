/*
 * Manages enterprise banners: a list loaded from BannerSrv, and an overlay for adding or editing
 * one banner whose content is an AdsListResp serialized to JSON. Add and edit both go through
 * OpenBannerEdit, which stores the banner number (0 for add), fills the titles and binds a fresh
 * ad collection to the ad grid. Saving commits pending grid edits, drops blank rows, checks image
 * addresses, serializes the rest, calls add or update depending on the stored number, then closes
 * the overlay and reloads the list. Delete asks for confirmation and reloads on success.
 */
using Newtonsoft.Json;
using telvolia.Helper;
using telvolia.Services;
using telvolia.Services.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace telvolia.Views.Contents
{
    /// <summary>
    /// 企业横幅：列表与新增、编辑、删除；横幅内容是 AdsListResp 的 JSON，弹窗里按行编辑其广告
    /// </summary>
    public partial class EnterpriseBannerView : UserControl
    {
        /// <summary>
        /// 弹窗正在编辑的横幅编号；0 表示新增
        /// </summary>
        private long _editBannerJsonNo;

        /// <summary>
        /// 弹窗里的广告行；DataGrid 的空白行可新增一条
        /// </summary>
        private ObservableCollection<AdsInfo> _ads = new ObservableCollection<AdsInfo>();

        public EnterpriseBannerView()
        {
            InitializeComponent();
            Loaded += EnterpriseBannerView_Loaded;
        }

        /// <summary>
        /// Unhooks itself first, so the list is fetched only on the first Loaded even if the
        /// control is loaded again later.
        /// </summary>
        private async void EnterpriseBannerView_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= EnterpriseBannerView_Loaded;
            await LoadBannerListAsync();
        }

        /// <summary>
        /// Used by the first load, save and delete; a null response or null Datas shows an empty
        /// list. API failures show the status message and other exceptions a generic error, and
        /// neither is rethrown, so callers carry on after it.
        /// </summary>
        private async Task LoadBannerListAsync()
        {
            try
            {
                var resp = await BannerSrv.BannerJsonListAsync(new BannerJsonListReq());
                BannerList.ItemsSource = resp?.Datas ?? new List<BannerJsonInfo>();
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

        private void BtnOpenBannerAdd_Click(object sender, RoutedEventArgs e)
        {
            // Number 0 marks the overlay as add, which BtnSaveBanner_Click turns into a
            // BannerJsonAddAsync call.
            OpenBannerEdit(0, "新增横幅", string.Empty, new List<AdsInfo>());
        }

        private void BtnOpenBannerEdit_Click(object sender, RoutedEventArgs e)
        {
            if (!(BannerList.SelectedItem is BannerJsonInfo banner))
            {
                DialogHelper.Warning("请先选择横幅");
                return;
            }

            try
            {
                // A null JsonContent is parsed as an empty string; a null result or null Datas
                // opens the editor with no ad rows, while JSON that fails to parse lands in the
                // catch and the overlay stays closed.
                var ads = JsonConvert.DeserializeObject<AdsListResp>(banner.JsonContent ?? "");
                OpenBannerEdit(banner.BannerJsonNo, "编辑横幅", banner.Title, ads?.Datas ?? new List<AdsInfo>());
            }
            catch
            {
                DialogHelper.Error("系统异常");
            }
        }

        private void OpenBannerEdit(long bannerJsonNo, string title, string bannerTitle, List<AdsInfo> ads)
        {
            _editBannerJsonNo = bannerJsonNo;
            TextBannerEditTitle.Text = title;
            TxtBannerTitle.Text = bannerTitle;
            // A new collection each time, so rows from an earlier unsaved edit are not carried
            // over; the grid is rebound to it.
            _ads = new ObservableCollection<AdsInfo>(ads);
            AdsList.ItemsSource = _ads;
            BannerEditOverlay.Visibility = Visibility.Visible;
        }

        private void BtnDeleteAd_Click(object sender, RoutedEventArgs e)
        {
            if (!(AdsList.SelectedItem is AdsInfo ad)) return;
            // A row still in edit cannot be removed from the collection; end the edit first.
            AdsList.CommitEdit(DataGridEditingUnit.Row, true);
            _ads.Remove(ad);
        }

        private void BtnCloseBannerEdit_Click(object sender, RoutedEventArgs e)
        {
            // Drops a row edit in progress so its uncommitted text is not written into _ads after
            // the overlay is hidden.
            AdsList.CancelEdit(DataGridEditingUnit.Row);
            BannerEditOverlay.Visibility = Visibility.Collapsed;
        }

        private async void BtnSaveBanner_Click(object sender, RoutedEventArgs e)
        {
            var bannerTitle = (TxtBannerTitle.Text ?? "").Trim();
            if (bannerTitle.Length == 0)
            {
                DialogHelper.Warning("横幅标题不能为空");
                return;
            }

            // Ends a cell or row still being typed in, so its text is in _ads.
            AdsList.CommitEdit(DataGridEditingUnit.Row, true);
            // Rows whose title, image and link are all blank, such as the grid's empty new-item
            // row, are dropped; a row with only a title, e.g. Title "A" and a blank ImageUrl, is
            // kept and then stops the save at the next check.
            var ads = _ads.Where(a => !string.IsNullOrWhiteSpace(a.Title) || !string.IsNullOrWhiteSpace(a.ImageUrl) || !string.IsNullOrWhiteSpace(a.LinkUrl)).ToList();
            if (ads.Any(a => string.IsNullOrWhiteSpace(a.ImageUrl)))
            {
                DialogHelper.Warning("广告图片地址不能为空");
                return;
            }

            try
            {
                // The rows are stored as the Datas of an AdsListResp, the same shape
                // BtnOpenBannerEdit_Click reads back.
                var jsonContent = JsonConvert.SerializeObject(new AdsListResp { Datas = ads });
                if (_editBannerJsonNo == 0)
                    await BannerSrv.BannerJsonAddAsync(new BannerJsonAddReq { Title = bannerTitle, JsonContent = jsonContent });
                else
                    await BannerSrv.BannerJsonUpdateAsync(new BannerJsonUpdateReq { BannerJsonNo = _editBannerJsonNo, Title = bannerTitle, JsonContent = jsonContent });

                // If the save throws, the overlay stays open with the typed rows.
                BannerEditOverlay.Visibility = Visibility.Collapsed;
                await LoadBannerListAsync();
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

        private void BtnDeleteBanner_Click(object sender, RoutedEventArgs e)
        {
            if (!(BannerList.SelectedItem is BannerJsonInfo banner))
            {
                DialogHelper.Warning("请先选择横幅");
                return;
            }

            // The banner is captured when the button is clicked, so the number deleted is the one
            // named in the prompt even if the selection changes before confirming.
            DialogHelper.Confirm($"确定删除横幅 {banner.Title}？", async ok =>
            {
                if (!ok) return;
                try
                {
                    await BannerSrv.BannerJsonDeleteAsync(new BannerJsonDeleteReq { BannerJsonNo = banner.BannerJsonNo });
                    await LoadBannerListAsync();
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
    }
}
