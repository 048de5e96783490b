/*
 * Wraps one shared HttpClient in typed GET, POST, PUT and DELETE helpers that the service classes
 * call with relative API paths. Each helper serializes its payload to JSON and passes the request
 * to SendAsync. On a 2xx status, SendAsync returns the body as a raw string or as deserialized
 * JSON. On any other status it hands off to HandleError, which throws on every path. PostFileAsync
 * uses the same error path but returns raw bytes on success.
 */
using telvolia.Helper;
using telvolia.Services.Models;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace telvolia.Services
{
    public static class ApiClient
    {
        // 静态 HttpClient
        public static readonly HttpClient _httpClient = CreateHttpClient();

        private static HttpClient CreateHttpClient()
        {
            // The API URL is read from settings only once, and relative paths such as
            // "/api/domain/list" resolve against it. A request slower than 30 seconds surfaces as
            // a TaskCanceledException.
            var httpClient = new HttpClient
            {
                BaseAddress = new Uri(Properties.Settings.Default.ApiUrl),
                Timeout = TimeSpan.FromSeconds(30)
            };
            var version = typeof(ApiClient).Assembly.GetName().Version;
            // Every request carries the assembly version in its User-Agent.
            httpClient.DefaultRequestHeaders.UserAgent.ParseAdd($"CloudLink/{version}");
            return httpClient;
        }

        // 基于 HttpMethod 的统一请求实现
        private static async Task<T> SendAsync<T>(HttpRequestMessage request)
        {
            // The body is read as text before the status is checked, because both the success
            // branch and the error branch need it.
            using var resp = await _httpClient.SendAsync(request).ConfigureAwait(false);
            var result = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);

            // 字符串返回类型跳过 JSON 解析（仅成功时，错误仍走 HandleError）
            if (typeof(T) == typeof(string) && resp.IsSuccessStatusCode)
                return (T)(object)result;

            // An empty body deserializes to null, so callers can receive null instead of an
            // exception.
            if (resp.IsSuccessStatusCode)
                return JsonConvert.DeserializeObject<T>(result);

            // HandleError throws on every path, so this return only satisfies the compiler.
            HandleError(resp, result);
            return default(T);
        }

        private static void HandleError(HttpResponseMessage resp, string resultJson)
        {
            // After the unauthorized notification, execution continues, so the caller still
            // receives an exception.
            if (resp.StatusCode == HttpStatusCode.Unauthorized)
                AuthSession.HandleUnauthorized();

            if (ErrorHandling.IsLoginError((int)resp.StatusCode))
            {
                // This parse has no guard, so a non-JSON body raises a Json.NET exception instead
                // of LoginErrorException.
                var loginErr = JsonConvert.DeserializeObject<UserLoginErrorResp>(resultJson);
                throw new LoginErrorException((int)resp.StatusCode, loginErr);
            }

            ErrorResp errorResp = null;
            try { errorResp = JsonConvert.DeserializeObject<ErrorResp>(resultJson); } catch { }
            // For example, a 404 with an HTML body fails to parse and becomes "HTTP 404". A JSON
            // body whose Errors is blank gets the same fallback.
            var errorMessage = errorResp != null && !string.IsNullOrWhiteSpace(errorResp.Errors)
                ? errorResp.Errors
                : $"HTTP {(int)resp.StatusCode}";
            throw new ApiException((int)resp.StatusCode, errorMessage);
        }

        public static Task<T> GetAsync<T>(string url) =>
            SendAsync<T>(new HttpRequestMessage(HttpMethod.Get, url));

        public static Task<T> PostAsync<T>(string url, object data)
        {
            // Serialization uses default Json.NET settings, so null data sends the literal body
            // null.
            var json = JsonConvert.SerializeObject(data);
            return SendAsync<T>(new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            });
        }

        public static Task<T> PutAsync<T>(string url, object data)
        {
            var json = JsonConvert.SerializeObject(data);
            return SendAsync<T>(new HttpRequestMessage(HttpMethod.Put, url)
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            });
        }

        public static Task<T> DeleteAsync<T>(string url, object data)
        {
            var json = JsonConvert.SerializeObject(data);
            return SendAsync<T>(new HttpRequestMessage(HttpMethod.Delete, url)
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            });
        }

        // 文件下载（返回二进制）
        public static async Task<byte[]> PostFileAsync(string url, object data)
        {
            var json = JsonConvert.SerializeObject(data);
            var request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            };
            using var resp = await _httpClient.SendAsync(request).ConfigureAwait(false);
            // On success the bytes come back without any JSON parsing. Only the error path decodes
            // the body as text, and HandleError then throws, so the final null is never reached.
            if (resp.IsSuccessStatusCode)
                return await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);

            var result = await resp.Content.ReadAsStringAsync().ConfigureAwait(false);
            HandleError(resp, result);
            return null;
        }
    }
}
