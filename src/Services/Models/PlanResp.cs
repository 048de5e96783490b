/*
 * Upgrade plans offered to the account: a Total and a list of plans, each with a number, a name, a
 * role and a decimal price.
 */
using System.Collections.Generic;

namespace telvolia.Services.Models
{
    public class PlanListResp
    {
        public int Total { get; set; }
        public List<PlanInfo> Datas { get; set; } = new List<PlanInfo>();
    }

    public class PlanInfo
    {
        public long PlanNo { get; set; }
        public string PlanName { get; set; } = string.Empty;
        public int AccountRole { get; set; }            // 升级后的 UserRole
        public decimal Price { get; set; }
    }
}
