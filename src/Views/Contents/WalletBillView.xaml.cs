/*
 * Shows the wallet balance and lets the user request a deposit address for an amount, then report
 * the payment. It also pages through either the consume log or the deposit log. The balance and
 * then the current log load on each Loaded event. Both logs share one page counter, one page total
 * and one set of pager controls, and RbConsumeLog decides which service call and grid LoadLogAsync
 * uses. The balance text is always read from Settings.Default.Balance after a wallet call returns,
 * not from that call's result.
 */
using telvolia.Helper;
using telvolia.Properties;
using telvolia.Services;
using telvolia.Services.Models;
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace telvolia.Views.Contents
{
    /// <summary>
    /// 钱包账单：余额、充值、充值记录与消费记录
    /// </summary>
    public partial class WalletBillView : UserControl
    {
        private const int PageSize = 10;

        /// <summary>
        /// Shared by both logs. It is reset to 1 when the log type changes, when a keyword search
        /// starts and after a deposit while the deposit log is shown.
        /// </summary>
        private int _pageIndex = 1;

        private int _totalPages = 1;

        // The amount the shown deposit address was issued for.
        private decimal _depositAmount;

        public WalletBillView()
        {
            InitializeComponent();
            // This handler is never removed, so each time the control is loaded again the balance
            // and the current log page are fetched again. The log waits for the balance to finish.
            Loaded += async (_, _) =>
            {
                await LoadBalanceAsync();
                await LoadLogAsync();
            };
        }

        private async Task LoadBalanceAsync()
        {
            try
            {
                // The response is discarded; the text below takes the balance from
                // Settings.Default.
                await WalletSrv.GetBalanceAsync();
                TxtBalance.Text = $"余额：{Settings.Default.Balance:0.00}";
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

        private async void BtnDepositAddress_Click(object sender, RoutedEventArgs e)
        {
            // Parsed with the current culture's number format, so the decimal separator follows
            // the user's locale. Empty, non-numeric, zero or negative input is refused before any
            // request.
            if (!decimal.TryParse(TxtAmount.Text.Trim(), NumberStyles.Number, CultureInfo.CurrentCulture, out var amount) || amount <= 0)
            {
                DialogHelper.Warning("请输入正确的充值金额");
                return;
            }
            try
            {
                var resp = await WalletSrv.GetDepositAddressAsync(amount, ChkRenew.IsChecked == true);
                // Stored only after the request succeeds, so a failed request leaves the earlier
                // amount and address shown together.
                _depositAmount = amount;
                TxtDepositAddress.Text = resp?.Address ?? string.Empty;
                PanelDepositAddress.Visibility = Visibility.Visible;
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

        private async void BtnPaid_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Sends the stored amount, not what TxtAmount holds now, so editing the amount
                // after requesting an address changes nothing here.
                await WalletSrv.DepositAsync(_depositAmount, TxtDepositAddress.Text);
                PanelDepositAddress.Visibility = Visibility.Collapsed;
                TxtBalance.Text = $"余额：{Settings.Default.Balance:0.00}";
                DialogHelper.Success("已提交，到帐后余额会更新");
                // Switching to the deposit log loads it; when it is already shown, reload it.
                if (RbDepositLog.IsChecked == true)
                {
                    _pageIndex = 1;
                    await LoadLogAsync();
                }
                else
                    RbDepositLog.IsChecked = true;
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

        private async Task LoadLogAsync()
        {
            var keyword = TxtKeyword.Text.Trim();
            try
            {
                int total;
                if (RbConsumeLog.IsChecked == true)
                {
                    var resp = await LogSrv.GetConsumeLogAsync(keyword, _pageIndex, PageSize);
                    // Only the chosen log's grid is filled; the other grid keeps its old rows
                    // while it is collapsed.
                    ConsumeGrid.ItemsSource = resp?.Datas;
                    total = resp?.Total ?? 0;
                }
                else
                {
                    var resp = await LogSrv.GetDepositLogAsync(keyword, _pageIndex, PageSize);
                    DepositGrid.ItemsSource = resp?.Datas;
                    total = resp?.Total ?? 0;
                }

                // Integer ceiling division: a total of 25 gives (25 + 9) / 10 = 3 pages. A total
                // of 0 gives 0, which Math.Max raises to 1.
                _totalPages = Math.Max(1, (total + PageSize - 1) / PageSize);
                TextLogCount.Text = $"{total} 条记录";
                TextPage.Text = $"{_pageIndex} / {_totalPages}";
                BtnPrev.IsEnabled = _pageIndex > 1;
                BtnNext.IsEnabled = _pageIndex < _totalPages;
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

        private async void LogType_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can fire while InitializeComponent is still building the XAML, before
            // ConsumeGrid is assigned. Those calls are skipped.
            if (ConsumeGrid == null)
                return;
            var consume = RbConsumeLog.IsChecked == true;
            ConsumeGrid.Visibility = consume ? Visibility.Visible : Visibility.Collapsed;
            DepositGrid.Visibility = consume ? Visibility.Collapsed : Visibility.Visible;
            _pageIndex = 1;
            // Before the first Loaded event, the constructor's Loaded handler does the first load,
            // so this only fetches for switches made after that.
            if (IsLoaded)
                await LoadLogAsync();
        }

        private async void TxtKeyword_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Return starts a search; other keys are left unhandled.
            if (e.Key != Key.Return) return;
            _pageIndex = 1;
            await LoadLogAsync();
        }

        private async void BtnPrev_Click(object sender, RoutedEventArgs e)
        {
            if (_pageIndex <= 1) return;
            _pageIndex--;
            await LoadLogAsync();
        }

        private async void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            if (_pageIndex >= _totalPages) return;
            _pageIndex++;
            await LoadLogAsync();
        }
    }
}
