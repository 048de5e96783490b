/*
 * Shows the signed-in account from the stored settings and, depending on its role and account
 * type, a plan list to upgrade to and a tag editor. Loading runs once: ShowAccount first decides
 * which panels are visible, and only visible panels fetch data. Upgrades and tag changes each call
 * their service and reload their list. Failures show a warning for API errors or a generic error
 * otherwise. Tags are added and edited in one overlay whose mode is held in _editingTag.
 */
using telvolia.Constants;
using telvolia.Helper;
using telvolia.Properties;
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
    /// 设置：帐户与自动登录；基础版、旗舰版可升级套餐；主帐号管理标签
    /// </summary>
    public partial class SettingView : UserControl
    {
        /// <summary>
        /// The tag the overlay edits; null while it adds a new one.
        /// </summary>
        private TagInfo _editingTag;

        public SettingView()
        {
            InitializeComponent();
            // The colour choices are the enum's names as strings, so each item is a plain string,
            // compared directly with a tag's Color when editing.
            CmbTagColor.ItemsSource = Enum.GetNames(typeof(TagColorType));
            this.Loaded += SettingView_Loaded;
        }

        private async void SettingView_Loaded(object sender, RoutedEventArgs e)
        {
            // Unhooked at once so the view loads its data only the first time it enters the visual
            // tree.
            this.Loaded -= SettingView_Loaded;
            ChkAutoLogin.IsChecked = Settings.Default.IsAutoLogin;
            // ShowAccount must run before the checks below, since it sets the visibility that
            // decides which lists are fetched.
            ShowAccount();
            if (PlanPanel.Visibility == Visibility.Visible)
                await LoadPlansAsync();
            if (TagPanel.Visibility == Visibility.Visible)
                await LoadTagsAsync();
        }

        /// <summary>
        /// Only basic and flagship accounts have plans to upgrade to; every main account keeps
        /// tags, staff members use the enterprise's.
        /// </summary>
        private void ShowAccount()
        {
            int role = Settings.Default.AccountRole;
            TxtUsername.Text = Settings.Default.Username;
            TxtRole.Text = RoleName(role);

            bool canUpgrade = role == (int)UserRole.UserRole_Basic || role == (int)UserRole.UserRole_Flagship;
            PlanPanel.Visibility = canUpgrade ? Visibility.Visible : Visibility.Collapsed;
            TagPanel.Visibility = Settings.Default.AccountType == 1 ? Visibility.Visible : Visibility.Collapsed;
        }

        private static string RoleName(int role)
        {
            switch (role)
            {
                case (int)UserRole.UserRole_Operator:
                    return "企业版";
                case (int)UserRole.UserRole_Flagship:
                    return "旗舰版";
                case (int)UserRole.UserRole_Staff:
                    return "子帐号";
                // Any role not listed, including unknown values, is shown as the basic edition.
                default:
                    return "基础版";
            }
        }

        private void ChkAutoLogin_Click(object sender, RoutedEventArgs e)
        {
            // The choice is written to the user settings at once, with no separate save button.
            Settings.Default.IsAutoLogin = ChkAutoLogin.IsChecked == true;
            Settings.Default.Save();
        }

        #region 升级套餐
        private async Task LoadPlansAsync()
        {
            // Failures are shown here rather than thrown, because neither the Loaded handler nor
            // the upgrade callback catches around this call.
            try
            {
                var resp = await PlanSrv.GetPlanListAsync();
                PlanList.ItemsSource = resp?.Datas ?? new List<PlanInfo>();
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

        private void BtnUpgrade_Click(object sender, RoutedEventArgs e)
        {
            // Each plan row's button carries its PlanInfo as DataContext; any other sender does
            // nothing.
            var plan = (sender as FrameworkElement)?.DataContext as PlanInfo;
            if (plan == null) return;

            // The server takes the price from the balance (402 when it is short) and answers a new
            // session, which UpgradeAsync stores with the new role.
            DialogHelper.Confirm($"确定支付 {plan.Price:0.00} 升级为{plan.PlanName}吗？", async (ok) =>
            {
                if (!ok) return;
                try
                {
                    await UserSrv.UpgradeAsync(plan.PlanNo);
                    // ShowAccount runs again to pick up the stored role: if it is no longer basic
                    // or flagship, the plan panel collapses and no list is fetched; otherwise the
                    // list reloads.
                    ShowAccount();
                    if (PlanPanel.Visibility == Visibility.Visible)
                        await LoadPlansAsync();
                    DialogHelper.Success($"已升级为{plan.PlanName}，重新登录后菜单随新版本更新");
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
        #endregion

        #region 标签管理
        private async Task LoadTagsAsync()
        {
            try
            {
                var resp = await TagSrv.GetTagListAsync();
                TagList.ItemsSource = resp?.Datas ?? new List<TagInfo>();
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

        private void BtnAddTag_Click(object sender, RoutedEventArgs e)
        {
            // A null _editingTag is what makes the save handler add instead of update.
            _editingTag = null;
            TxtTagEditTitle.Text = "新增标签";
            TxtTagName.Text = string.Empty;
            CmbTagColor.SelectedIndex = 0;
            TagEditOverlay.Visibility = Visibility.Visible;
        }

        private void BtnEditTag_Click(object sender, RoutedEventArgs e)
        {
            var tag = (sender as FrameworkElement)?.DataContext as TagInfo;
            if (tag == null) return;

            _editingTag = tag;
            TxtTagEditTitle.Text = "编辑标签";
            TxtTagName.Text = tag.TagName;
            // If the tag's Color is not one of the enum names, nothing is selected, the index is
            // -1, and the first colour is chosen instead.
            CmbTagColor.SelectedItem = tag.Color;
            if (CmbTagColor.SelectedIndex < 0)
                CmbTagColor.SelectedIndex = 0;
            TagEditOverlay.Visibility = Visibility.Visible;
        }

        private void BtnCloseTagEdit_Click(object sender, RoutedEventArgs e)
        {
            TagEditOverlay.Visibility = Visibility.Collapsed;
        }

        private async void BtnSaveTag_Click(object sender, RoutedEventArgs e)
        {
            var name = (TxtTagName.Text ?? "").Trim();
            if (name.Length == 0)
            {
                DialogHelper.Warning("请输入标签名称");
                return;
            }
            // With no colour selected, Blue's name is used as the fallback.
            var color = CmbTagColor.SelectedItem as string ?? TagColorType.Blue.ToString();

            try
            {
                if (_editingTag == null)
                    await TagSrv.TagAdd(name, color);
                else
                    await TagSrv.TagUpdate(_editingTag.TagNo, name, color);
                // The overlay closes only after the add or update succeeded, so on failure the
                // typed name stays for another try.
                TagEditOverlay.Visibility = Visibility.Collapsed;
                await LoadTagsAsync();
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

        private void BtnDeleteTag_Click(object sender, RoutedEventArgs e)
        {
            var tag = (sender as FrameworkElement)?.DataContext as TagInfo;
            if (tag == null) return;

            DialogHelper.Confirm($"确定要删除标签「{tag.TagName}」吗？", async (ok) =>
            {
                if (!ok) return;
                try
                {
                    // The tag is deleted by TagNo; the list reloads only when the delete did not
                    // throw.
                    await TagSrv.TagDelete(tag.TagNo);
                    await LoadTagsAsync();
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
        #endregion
    }
}
