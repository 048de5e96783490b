/*
 * Error reply body holding the server's error text in Errors.
 */
namespace telvolia.Services.Models
{
    public class ErrorResp
    {
        public string Errors { get; set; } = string.Empty;
    }
}
