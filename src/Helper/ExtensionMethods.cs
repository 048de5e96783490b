using System;
using System.ComponentModel;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace telvolia.Helper
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// UTF-8 字节的 MD5，小写十六进制
        /// </summary>
        public static string ToMD5(this string value)
        {
            var hash = MD5.HashData(Encoding.UTF8.GetBytes(value ?? string.Empty));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }

        /// <summary>
        /// 枚举值的 [Description]，没有时用名称
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
        }

        /// <summary>
        /// 枚举值的 [StatusDescription]，没有时用名称
        /// </summary>
        public static string GetStatusDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<StatusDescriptionAttribute>()?.Description ?? value.ToString();
        }
    }
}
