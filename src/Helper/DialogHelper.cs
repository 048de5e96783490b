using telvolia.Constants;
using System;
using System.Windows;

namespace telvolia.Helper
{
    /// <summary>
    /// 消息框：级别决定标题与图标
    /// </summary>
    public static class DialogHelper
    {
        public static void Success(string message) => Show(message, DialogLevel.Success);

        public static void Warning(string message) => Show(message, DialogLevel.Warning);

        public static void Error(string message) => Show(message, DialogLevel.Error);

        /// <summary>
        /// 确认框：回调收到用户的选择（确定为 true）
        /// </summary>
        public static void Confirm(string message, Action<bool> callback)
        {
            var result = MessageBox.Show(message, "确认", MessageBoxButton.OKCancel, MessageBoxImage.Question);
            callback?.Invoke(result == MessageBoxResult.OK);
        }

        private static void Show(string message, DialogLevel level)
        {
            switch (level)
            {
                case DialogLevel.Success:
                    MessageBox.Show(message, "成功", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
                case DialogLevel.Warning:
                    MessageBox.Show(message, "警告", MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;
                case DialogLevel.Error:
                    MessageBox.Show(message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                default:
                    MessageBox.Show(message, "提示", MessageBoxButton.OK, MessageBoxImage.None);
                    break;
            }
        }
    }
}
