using System.Collections.Generic;

namespace telvolia.Services.Models
{
    public class EmployeeListReq : BasePageReq
    {
        public string SearchText { get; set; } = string.Empty;
    }

    public class EmployeeCreateReq : BaseReq
    {
        public string Username { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;        // MD5
        public string Name { get; set; } = string.Empty;
    }

    public class EmployeeMachinesReq : BaseReq
    {
        public long MemberNo { get; set; }
    }

    public class EmployeeMachinesAllocatedReq : BaseReq
    {
        public long MemberNo { get; set; }
    }

    public class EmployeeMachinesUpdateReq : BaseReq
    {
        public long MemberNo { get; set; }
        public List<string> MachineIds { get; set; } = new List<string>();
    }

    public class EmployeeTagsReq : BaseReq
    {
        public long MemberNo { get; set; }
    }

    public class EmployeeTagsUpdateReq : BaseReq
    {
        public long MemberNo { get; set; }
        public List<long> Tags { get; set; } = new List<long>();     // TagNo 列表
    }

    public class EmployeePasswordReq : BaseReq
    {
        public long MemberNo { get; set; }
        public string OldPassword { get; set; } = string.Empty;
        public string NewPassword { get; set; } = string.Empty;     // MD5
    }

    public class EmployeeInfoUpdateReq : BaseReq
    {
        public long MemberNo { get; set; }
        public string Name { get; set; } = string.Empty;
        public int Status { get; set; }
    }

    public class EmployeeTagsBatchUpdateReq : BaseReq
    {
        public List<long> MemberNos { get; set; } = new List<long>();
        public List<long> Tags { get; set; } = new List<long>();
    }

    public class EmployeeStatusBatchUpdateReq : BaseReq
    {
        public List<long> MemberNos { get; set; } = new List<long>();
        public int Status { get; set; }
    }

    public class EmployeePasswordBatchReq : BaseReq
    {
        public List<long> MemberNos { get; set; } = new List<long>();
        public string OldPassword { get; set; } = string.Empty;
        public string NewPassword { get; set; } = string.Empty;     // MD5
    }

    public class EmployeeMachinesBatchUpdateReq : BaseReq
    {
        public List<long> MemberNos { get; set; } = new List<long>();
        public List<string> MachineIds { get; set; } = new List<string>();
    }

    public class EmployeeAttendanceUpdateReq : BaseReq
    {
        public long MemberNo { get; set; }
        public bool IsEnabled { get; set; }
    }

    public class EmployeeBusinessUpdateReq : BaseReq
    {
        public long MemberNo { get; set; }
        public bool IsEnabled { get; set; }
    }

    public class EmployeeDomainUpdateReq : BaseReq
    {
        public long MemberNo { get; set; }
        public bool IsEnabled { get; set; }
    }
}
