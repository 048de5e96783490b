/*
 * Exceptions carrying an integer status code, with a login variant that also keeps the server's
 * login error details.
 */
using System;

namespace telvolia.Services.Models
{
    public class ApiException : Exception
    {
        public int StatusCode { get; set; }

        /// <summary>
        /// Leaves Message at the base Exception default.
        /// </summary>
        public ApiException(int code)
        {
            StatusCode = code;
        }

        public ApiException(int code, string message) : base(message)
        {
            StatusCode = code;
        }
    }

    /// <summary>
    /// Login error with additional LoginError details
    /// </summary>
    public class LoginErrorException : ApiException
    {
        public UserLoginErrorResp? LoginError { get; }

        /// <summary>
        /// The message falls back to "Login failed" when loginError or its Errors is null; an empty
        /// Errors stays empty.
        /// </summary>
        public LoginErrorException(int statusCode, UserLoginErrorResp? loginError)
            : base(statusCode, loginError?.Errors ?? "Login failed")
        {
            LoginError = loginError;
        }
    }
}
