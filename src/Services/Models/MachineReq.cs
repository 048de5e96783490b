using System.Collections.Generic;

namespace telvolia.Services.Models
{
    public class MachineBaseReq : BaseReq
    {
        public string MachineId { get; set; } = string.Empty;
    }

    public class MachineListReq : BasePageReq
    {
        public string SearchText { get; set; } = string.Empty;
    }

    public class MachineAccessReq : MachineBaseReq
    {
    }

    public class MachineBuyReq : BaseReq
    {
        public long PveNo { get; set; }             // 取自 MachinePveMenuResp
        public int PaymentType { get; set; }        // PaymentType 的整数值: 1 月, 2 季, 3 年
    }

    public class MachineTagsReq : MachineBaseReq
    {
    }

    public class MachineTagsUpdateReq : MachineBaseReq
    {
        public List<long> Tags { get; set; } = new List<long>();     // TagNo 列表
    }

    public class MachineRenameReq : MachineBaseReq
    {
        public string MachineName { get; set; } = string.Empty;
    }

    public class MachinePasswordReq : MachineBaseReq
    {
        public string OldPassword { get; set; } = string.Empty;
        public string NewPassword { get; set; } = string.Empty;
    }

    public class MachineBatchReq : BaseReq
    {
        public List<string> MachineIds { get; set; } = new List<string>();
    }

    public class MachineAutoRenewalReq : MachineBaseReq
    {
        public bool AutoRenewal { get; set; }
    }

    public class MachineEmployeeAssignToReq : MachineBaseReq
    {
        public List<long> MemberNos { get; set; } = new List<long>();
    }

    public class MachineEmployeeAssignToBatchReq : BaseReq
    {
        public List<string> MachineIds { get; set; } = new List<string>();
        public List<long> MemberNos { get; set; } = new List<long>();
    }

    public class MachineMonitorReq : MachineBaseReq
    {
    }

    public class MachinePveMenuReq : BaseReq
    {
    }
}
