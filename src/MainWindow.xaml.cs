using telvolia.Helper;
using telvolia.Properties;
using telvolia.Views;
using System;
using System.Windows;

namespace telvolia
{
    /// <summary>
    /// 主窗口：在登录页与主界面之间切换
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // A 401 from any call arrives off the UI thread.
            AuthSession.Unauthorized += () => Dispatcher.BeginInvoke(new Action(ShowLoginView));
            Closed += (_, _) => Application.Current.Shutdown();

            if (Settings.Default.IsAutoLogin && !string.IsNullOrEmpty(Settings.Default.SessionKey))
                ShowMainView();
            else
                ShowLoginView();
        }

        private void ShowLoginView()
        {
            if (MainContent.Content is LoginView)
                return;
            var login = new LoginView();
            login.LoggedIn += ShowMainView;
            MainContent.Content = login;
        }

        private void ShowMainView()
        {
            var main = new MainView();
            main.ShowLogin += ShowLoginView;
            MainContent.Content = main;
        }
    }
}
