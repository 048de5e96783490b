/*
 * Runs the sign-in screen. One form serves plain login, sub-account login and registration. When
 * the login service throws a LoginErrorException asking for an unlock PIN or a one-time code, an
 * overlay asks for it as a second step. Registration, a direct login and a successful second step
 * all end in CompleteLogin, which saves the auto-login choice and raises LoggedIn for the host. A
 * scrolling marquee of server messages loads on Loaded, and it fails silently.
 */
using telvolia.Constants;
using telvolia.Helper;
using telvolia.Properties;
using telvolia.Services;
using telvolia.Services.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace telvolia.Views
{
    /// <summary>
    /// 登录 / 子帐号登录 / 注册
    /// </summary>
    public partial class LoginView : UserControl
    {
        public event Action LoggedIn;

        /// <summary>
        /// Set by TabMode_Checked. Only Register changes what BtnSubmit_Click sends; SubLogin takes
        /// the same LoginAsync path as Login.
        /// </summary>
        private TabMode _tabMode = TabMode.Login;

        // The second step asks for the unlock PIN when true, else for a one-time code.
        private bool _secondStepIsPin;

        public LoginView()
        {
            InitializeComponent();
            // The saved username is restored only when RemeberUsername is on. Both checkboxes show
            // the saved settings either way.
            if (Settings.Default.RemeberUsername)
                TxtUsername.Text = Settings.Default.Username;
            ChkRemember.IsChecked = Settings.Default.RemeberUsername;
            ChkAutoLogin.IsChecked = Settings.Default.IsAutoLogin;
            // Each Loaded event fetches the marquee again and starts a new animation, which
            // replaces the earlier one on the same property.
            Loaded += async (_, _) => await LoadMarqueeAsync();
        }

        private async Task LoadMarqueeAsync()
        {
            try
            {
                var resp = await MessagesSrv.GetMessagesMarqueeAsync();
                // With no messages, TxtMarquee is left as it is and no animation starts.
                if (resp == null || resp.Count == 0)
                    return;
                TxtMarquee.Text = string.Join("        ", resp.Datas.Select(x => x.Content));
                // Measuring with unbounded space gives the text's full one-line width, which the
                // animation needs to know where to stop.
                TxtMarquee.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                var width = TxtMarquee.DesiredSize.Width;
                // Slides from the right edge of MarqueeHost until the text has passed the left
                // edge. The duration is width/40 seconds but at least 10: 800 px of text takes 20
                // s and 200 px takes 10 s.
                var animation = new DoubleAnimation(MarqueeHost.ActualWidth, -width, TimeSpan.FromSeconds(Math.Max(10, width / 40)))
                {
                    RepeatBehavior = RepeatBehavior.Forever
                };
                TxtMarquee.BeginAnimation(Canvas.LeftProperty, animation);
            }
            catch
            {
                // The marquee is decoration; the sign-in works without it.
            }
        }

        private void TabMode_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can fire during InitializeComponent, before BtnSubmit is assigned. Those
            // calls are skipped, and _tabMode keeps its Login default.
            if (BtnSubmit == null)
                return;
            // Any sender other than RbRegister or RbSubLogin maps to Login.
            _tabMode = sender == RbRegister ? TabMode.Register : sender == RbSubLogin ? TabMode.SubLogin : TabMode.Login;
            var register = _tabMode == TabMode.Register;
            PanelRegister.Visibility = register ? Visibility.Visible : Visibility.Collapsed;
            PanelLoginOptions.Visibility = register ? Visibility.Collapsed : Visibility.Visible;
            BtnSubmit.Content = register ? "注册" : "登录";
        }

        private async void BtnSubmit_Click(object sender, RoutedEventArgs e)
        {
            var username = TxtUsername.Text.Trim();
            var password = PwdPassword.Password;
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                DialogHelper.Warning("请输入用户名和密码");
                return;
            }

            // Disabled for the whole request and re-enabled in finally, which also covers the
            // early return on a password mismatch.
            BtnSubmit.IsEnabled = false;
            try
            {
                if (_tabMode == TabMode.Register)
                {
                    if (password != PwdConfirm.Password)
                    {
                        DialogHelper.Warning("两次输入的密码不一致");
                        return;
                    }
                    // A successful registration counts as signed in: CompleteLogin follows it just
                    // as it follows LoginAsync.
                    await UserSrv.RegisterAsync(username, password, TxtEmail.Text.Trim());
                }
                else
                {
                    await UserSrv.LoginAsync(username, password, ChkRemember.IsChecked == true);
                }
                CompleteLogin();
            }
            catch (LoginErrorException ex) when (ex.LoginError != null && (IsPinUnlock(ex.LoginError) || ex.LoginError.OtpRequired))
            {
                // The filter let in only a PIN unlock or an OTP request. When both hold, the PIN
                // wins.
                _secondStepIsPin = IsPinUnlock(ex.LoginError);
                TxtSecondStepTitle.Text = _secondStepIsPin ? "帐户已锁定，请输入解锁 PIN" : "请输入一次性验证码";
                TxtSecondStepCode.Text = string.Empty;
                // Nothing is saved yet; CompleteLogin saves the auto-login choice only after the
                // second step succeeds.
                SecondStepOverlay.Visibility = Visibility.Visible;
            }
            catch (LoginErrorException ex)
            {
                // Any other LoginErrorException shows its message, for example a lock that is not
                // in UnlockMode 2 and needs no OTP.
                DialogHelper.Warning(ex.Message);
            }
            catch (ApiException ex)
            {
                DialogHelper.Warning(RefusalMessage(ex));
            }
            catch
            {
                DialogHelper.Error("系统异常");
            }
            finally
            {
                BtnSubmit.IsEnabled = true;
            }
        }

        // ApiClient puts the server's ErrorResp.Errors into the message, or "HTTP nnn" when it sent none.
        private static string RefusalMessage(ApiException ex) =>
            ex.Message != $"HTTP {ex.StatusCode}" ? ex.Message : ErrorHandling.ApiMessage(ex.StatusCode);

        // UnlockMode 2 unlocks with the PIN; a lock in mode 1 only lifts after its lock hours.
        private static bool IsPinUnlock(UserLoginErrorResp error) => error.IsLocked && error.UnlockMode == 2;

        private async void BtnSecondStepOk_Click(object sender, RoutedEventArgs e)
        {
            var code = TxtSecondStepCode.Text.Trim();
            if (string.IsNullOrEmpty(code))
            {
                DialogHelper.Warning(_secondStepIsPin ? "请输入 PIN" : "请输入验证码");
                return;
            }
            try
            {
                // Uses the username as it is now in TxtUsername, read again rather than kept from
                // the first step.
                if (_secondStepIsPin)
                    await UserSrv.LoginPinAsync(TxtUsername.Text.Trim(), code);
                else
                    await UserSrv.LoginOtpAsync(TxtUsername.Text.Trim(), code);
                // On failure the overlay stays open, so the user can try the code again.
                SecondStepOverlay.Visibility = Visibility.Collapsed;
                CompleteLogin();
            }
            catch (ApiException ex)
            {
                DialogHelper.Warning(RefusalMessage(ex));
            }
            catch
            {
                DialogHelper.Error("系统异常");
            }
        }

        private void BtnSecondStepCancel_Click(object sender, RoutedEventArgs e)
        {
            // Only hides the overlay; the next submit starts again from the password step.
            SecondStepOverlay.Visibility = Visibility.Collapsed;
        }

        private void CompleteLogin()
        {
            // Saved on every successful path, registration included, from ChkAutoLogin as it
            // stands at that moment.
            Settings.Default.IsAutoLogin = ChkAutoLogin.IsChecked == true;
            Settings.Default.Save();
            LoggedIn?.Invoke();
        }
    }
}
