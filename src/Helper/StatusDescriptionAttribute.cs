using System;

namespace telvolia.Helper
{
    /// <summary>
    /// 枚举值对应的状态文字（例如考勤动作之后的状态）
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class StatusDescriptionAttribute : Attribute
    {
        public string Description { get; }

        public StatusDescriptionAttribute(string description)
        {
            Description = description;
        }
    }
}
