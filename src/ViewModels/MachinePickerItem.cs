/*
 * Plain row for a machine picker: id, status code, name, IP, connection flag and the text to show,
 * all set by whoever builds the item.
 */
namespace telvolia.ViewModels
{
    public class MachinePickerItem
    {
        public string MachineId { get; set; } = string.Empty;
        public int Status { get; set; }
        public string MachineName { get; set; } = string.Empty;
        public string MachineIp { get; set; } = string.Empty;
        public bool IsConnected { get; set; }
        public string DisplayText { get; set; } = string.Empty;
    }
}
