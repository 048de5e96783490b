namespace telvolia.Helper
{
    /// <summary>
    /// 把服务器的状态码转成给用户看的提示
    /// </summary>
    public static class ErrorHandling
    {
        public static string ApiMessage(int statusCode)
        {
            switch (statusCode)
            {
                case 400: return "请求参数有误";
                case 401: return "登录已失效，请重新登录";
                case 402: return "余额不足，请先充值";
                case 403: return "没有权限执行此操作";
                case 404: return "请求的资源不存在";
                case 409: return "数据已存在或状态冲突";
                case 423: return "帐户已锁定";
                case 428: return "需要输入验证码";
                case 429: return "操作过于频繁，请稍后再试";
                default:
                    return statusCode >= 500 ? "服务器异常，请稍后再试" : $"请求失败（{statusCode}）";
            }
        }

        /// <summary>
        /// 登录时需要第二步（PIN 解锁、一次性验证码）的状态码，服务器以 UserLoginErrorResp 回答
        /// </summary>
        public static bool IsLoginError(int statusCode) => statusCode == 423 || statusCode == 428;
    }
}
