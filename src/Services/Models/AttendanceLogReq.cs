/*
 * Attendance log query: the timed paging request plus optional username and action filters.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace telvolia.Services.Models
{
    public class AttendanceLogReq: TimePageReq
    {
        [DefaultValue("")]
        public string Username { get; set; } = string.Empty;

        [DefaultValue(-1)]
        public int Action { get; set; }
    }
}
