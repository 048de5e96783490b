/*
 * Adds create, edit and delete of enterprise domains on top of a hosted list view, DomainListView,
 * and uses its selection and reload method. Add and edit share one overlay and are told apart by
 * _editDomainNo, which is 0 for add. Save trims the inputs, calls the DomainSrv add or update,
 * then closes the overlay and reloads the hosted list. Delete asks for confirmation and reloads
 * the list on success.
 */
using telvolia.Helper;
using telvolia.Services;
using telvolia.Services.Models;
using System.Windows;
using System.Windows.Controls;

namespace telvolia.Views.Contents
{
    /// <summary>
    /// 企业域名：承载 StaffDomainView 的列表，加上新增、编辑、删除
    /// </summary>
    public partial class EnterpriseDomainView : UserControl
    {
        /// <summary>
        /// 弹窗正在编辑的域名编号；0 表示新增
        /// </summary>
        private long _editDomainNo;

        public EnterpriseDomainView()
        {
            InitializeComponent();
        }

        private void BtnOpenDomainAdd_Click(object sender, RoutedEventArgs e)
        {
            // Resetting the number to 0 is what makes the later save an add, even after an earlier
            // edit set it.
            _editDomainNo = 0;
            TextDomainEditTitle.Text = "新增域名";
            TxtDomainName.Text = string.Empty;
            TxtDomainRemark.Text = string.Empty;
            DomainEditOverlay.Visibility = Visibility.Visible;
        }

        private void BtnOpenDomainEdit_Click(object sender, RoutedEventArgs e)
        {
            var domain = DomainListView.SelectedDomain;
            if (domain == null)
            {
                DialogHelper.Warning("请先选择域名");
                return;
            }

            _editDomainNo = domain.DomainNo;
            TextDomainEditTitle.Text = "编辑域名";
            TxtDomainName.Text = domain.DomainName;
            TxtDomainRemark.Text = domain.Remark;
            DomainEditOverlay.Visibility = Visibility.Visible;
        }

        private void BtnCloseDomainEdit_Click(object sender, RoutedEventArgs e)
        {
            DomainEditOverlay.Visibility = Visibility.Collapsed;
        }

        private async void BtnSaveDomain_Click(object sender, RoutedEventArgs e)
        {
            // Only the name is required, and whitespace alone counts as empty; the remark may be
            // empty and is sent trimmed.
            var domainName = (TxtDomainName.Text ?? "").Trim();
            if (domainName.Length == 0)
            {
                DialogHelper.Warning("域名不能为空");
                return;
            }

            try
            {
                var remark = (TxtDomainRemark.Text ?? "").Trim();
                if (_editDomainNo == 0)
                    await DomainSrv.DomainAddAsync(new DomainAddReq { DomainName = domainName, Remark = remark });
                else
                    await DomainSrv.DomainUpdateAsync(new DomainUpdateReq { DomainNo = _editDomainNo, DomainName = domainName, Remark = remark });

                // If the save throws, the overlay stays open with the typed input.
                DomainEditOverlay.Visibility = Visibility.Collapsed;
                // Reloading through the hosted view makes its list and selection reflect the
                // change.
                await DomainListView.LoadDomainListAsync();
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

        private void BtnDeleteDomain_Click(object sender, RoutedEventArgs e)
        {
            var domain = DomainListView.SelectedDomain;
            if (domain == null)
            {
                DialogHelper.Warning("请先选择域名");
                return;
            }

            // The domain is captured at click time, so the confirmed delete uses the number of the
            // domain named in the prompt.
            DialogHelper.Confirm($"确定删除域名 {domain.DomainName}？", async ok =>
            {
                if (!ok) return;
                try
                {
                    await DomainSrv.DomainDeleteAsync(new DomainDeleteReq { DomainNo = domain.DomainNo });
                    await DomainListView.LoadDomainListAsync();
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
