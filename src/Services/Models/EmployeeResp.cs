using System.Collections.Generic;

namespace telvolia.Services.Models
{
    public class EmployeeListResp
    {
        public int Total { get; set; }
        public List<EmployeeInfo> Datas { get; set; } = new List<EmployeeInfo>();
    }

    public class EmployeeInfo
    {
        public long MemberNo { get; set; }
        public string Username { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public int Status { get; set; }
        public bool AttendanceEnabled { get; set; }
        public bool BusinessEnabled { get; set; }
        public bool DomainEnabled { get; set; }
        public long CreateTime { get; set; }
    }

    public class EmployeeMachinesResp
    {
        public List<MachineInfo> Datas { get; set; } = new List<MachineInfo>();
    }

    public class EmployeeMachinesAllocatedResp
    {
        public List<MachineInfo> Datas { get; set; } = new List<MachineInfo>();
    }

    public class EmployeeTagsResp
    {
        public List<TagInfo> Datas { get; set; } = new List<TagInfo>();
    }
}
