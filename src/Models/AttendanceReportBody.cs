namespace telvolia.Models
{
    public class AttendanceReportBody
    {
    }
}
