using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace telvolia.Helper
{
    public class PhoneFileResult
    {
        public bool IsValid => Errors.Count == 0;
        public List<string> Errors { get; } = new List<string>();
        public List<string> PhoneNumbers { get; } = new List<string>();
    }

    /// <summary>
    /// 校验导入的号码文件：每行一个号码，空行跳过
    /// </summary>
    public static class PhoneFileValidator
    {
        private static readonly Regex PhonePattern = new Regex(@"^\+?\d{6,15}$");

        public static PhoneFileResult Validate(string filePath)
        {
            var result = new PhoneFileResult();
            var lines = File.ReadAllLines(filePath);
            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i].Trim();
                if (line.Length == 0)
                    continue;
                if (PhonePattern.IsMatch(line))
                    result.PhoneNumbers.Add(line);
                else
                    result.Errors.Add($"第 {i + 1} 行号码格式错误：{line}");
            }
            if (result.PhoneNumbers.Count == 0 && result.Errors.Count == 0)
                result.Errors.Add("文件中没有号码");
            return result;
        }
    }
}
