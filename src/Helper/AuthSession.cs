using System;
using telvolia.Properties;

namespace telvolia.Helper
{
    /// <summary>
    /// 会话失效（401）：清除保存的会话并通知界面回到登录
    /// </summary>
    public static class AuthSession
    {
        public static event Action Unauthorized;

        public static void HandleUnauthorized()
        {
            Settings.Default.SessionKey = string.Empty;
            Settings.Default.Save();
            Unauthorized?.Invoke();
        }
    }
}
