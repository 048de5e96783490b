namespace telvolia.Services.Models
{
    public class DashboardOverviewResp
    {
        public int MachineTotal { get; set; }
        public int MachineRunning { get; set; }
        public int MachineExpired { get; set; }
    }
}
