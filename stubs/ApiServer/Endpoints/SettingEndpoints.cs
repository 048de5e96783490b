// Stand-in server: tags, employees, upgrade plans and the upgrade.
using telvolia.Constants;
using telvolia.Services.Models;

namespace ApiServer;

public static partial class StubServer
{
    static partial void MapSetting(WebApplication app, StubState state)
    {
        // Tags: a main account keeps its own; a staff member reads the enterprise's.
        app.Post<BaseReq>(state, "/api/tag/list", (account, _) =>
        {
            var tags = state.Tags.Where(t => t.Owner == account.Owner).Select(StubState.ToTagInfo).ToList();
            return new TagListResp { Total = tags.Count, Datas = tags };
        });
        app.Post<TagAddReq>(state, "/api/tag/add", (account, req) =>
        {
            StubState.RequireMainAccount(account);
            var (name, color) = state.CheckTag(account, 0, req.TagName, req.Color);
            state.Tags.Add(new Tag { TagNo = state.NextNo(), Owner = account, TagName = name, Color = color });
            state.Log(account, MemberActionType.TagManagement, $"新增标签 {name}");
            return null;
        });
        app.Put<TagUpdateReq>(state, "/api/tag/update", (account, req) =>
        {
            var tag = state.RequireTag(account, req.TagNo);
            var (name, color) = state.CheckTag(account, tag.TagNo, req.TagName, req.Color);
            state.Log(account, MemberActionType.TagManagement, $"修改标签 {tag.TagName} 为 {name}");
            tag.TagName = name;
            tag.Color = color;
            return null;
        });
        app.Delete<TagDeleteReq>(state, "/api/tag/delete", (account, req) =>
        {
            var tag = state.RequireTag(account, req.TagNo);
            state.Tags.Remove(tag);
            foreach (var machine in state.Machines)
                machine.TagNos.Remove(tag.TagNo);
            foreach (var member in state.Accounts)
                member.EmployeeTagNos.Remove(tag.TagNo);
            state.Log(account, MemberActionType.TagManagement, $"删除标签 {tag.TagName}");
            return null;
        });

        // Employees: the enterprise's staff accounts.
        app.Post<EmployeeListReq>(state, "/api/employee/list", (account, req) =>
        {
            StubState.RequireEnterprise(account);
            var rows = state.Employees(account).Where(e => Matches(req.SearchText, e.Username, e.Name)).ToList();
            return new EmployeeListResp
            {
                Total = rows.Count,
                Datas = rows.Page(req.PageIndex, req.PageSize).Select(e => new EmployeeInfo
                {
                    MemberNo = e.MemberNo,
                    Username = e.Username,
                    Name = e.Name,
                    Status = e.Status,
                    AttendanceEnabled = e.AttendanceEnabled,
                    BusinessEnabled = e.BusinessEnabled,
                    DomainEnabled = e.DomainEnabled,
                    CreateTime = e.EmployeeCreateTime,
                }).ToList()
            };
        });
        app.Post<EmployeeCreateReq>(state, "/api/employee/create", (account, req) =>
        {
            StubState.RequireEnterprise(account);
            if (string.IsNullOrWhiteSpace(req.Username) || string.IsNullOrEmpty(req.Password))
                throw new StubError(400, "用户名和密码不能为空");
            if (state.FindAccount(req.Username.Trim()) != null)
                throw new StubError(409, "用户名已存在");
            var employee = state.AddAccount(req.Username.Trim(), string.Empty, 2, (int)UserRole.UserRole_Staff);
            employee.PasswordMd5 = req.Password;
            employee.Name = (req.Name ?? string.Empty).Trim();
            employee.Enterprise = account;
            employee.EmployeeCreateTime = StubState.Now();
            StubState.ApplyLoginLock(employee, account.Security.EmployeeLoginLock);
            state.Log(account, MemberActionType.EmployeeManagement, $"新增员工 {employee.Username}");
            return null;
        });
        app.Put<EmployeeInfoUpdateReq>(state, "/api/employee/info/update", (account, req) =>
        {
            var employee = state.RequireEmployee(account, req.MemberNo);
            StubState.CheckStatus(req.Status);
            employee.Name = (req.Name ?? string.Empty).Trim();
            state.SetStatus(employee, req.Status);
            state.Log(account, MemberActionType.EmployeeManagement, $"修改员工 {employee.Username} 的资料");
            return null;
        });
        app.Put<EmployeeStatusBatchUpdateReq>(state, "/api/employee/status/batch/update", (account, req) =>
        {
            var employees = state.RequireEmployees(account, req.MemberNos);
            StubState.CheckStatus(req.Status);
            foreach (var employee in employees)
                state.SetStatus(employee, req.Status);
            state.Log(account, MemberActionType.EmployeeManagement, $"{(req.Status == 1 ? "启用" : "停用")}员工 {StubState.Names(employees)}");
            return null;
        });
        app.Put<EmployeePasswordReq>(state, "/api/employee/password", (account, req) =>
        {
            var employee = state.RequireEmployee(account, req.MemberNo);
            employee.PasswordMd5 = StubState.CheckPassword(req.NewPassword);
            state.Log(account, MemberActionType.EmployeeManagement, $"重置员工 {employee.Username} 的密码");
            return null;
        });
        app.Put<EmployeePasswordBatchReq>(state, "/api/employee/password/batch", (account, req) =>
        {
            var employees = state.RequireEmployees(account, req.MemberNos);
            var password = StubState.CheckPassword(req.NewPassword);
            foreach (var employee in employees)
                employee.PasswordMd5 = password;
            state.Log(account, MemberActionType.EmployeeManagement, $"重置员工 {StubState.Names(employees)} 的密码");
            return null;
        });

        app.Post<EmployeeMachinesReq>(state, "/api/employee/machines", (account, req) =>
        {
            state.RequireEmployee(account, req.MemberNo);
            return new EmployeeMachinesResp { Datas = state.MachinesOf(account).Select(state.ToInfo).ToList() };
        });
        app.Post<EmployeeMachinesAllocatedReq>(state, "/api/employee/machines/allocated", (account, req) =>
        {
            var employee = state.RequireEmployee(account, req.MemberNo);
            return new EmployeeMachinesAllocatedResp
            {
                Datas = state.MachinesOf(employee).Select(state.ToInfo).ToList()
            };
        });
        app.Put<EmployeeMachinesUpdateReq>(state, "/api/employee/machines/update", (account, req) =>
        {
            var employees = new List<Account> { state.RequireEmployee(account, req.MemberNo) };
            state.AllocateMachines(account, employees, req.MachineIds);
            return null;
        });
        app.Put<EmployeeMachinesBatchUpdateReq>(state, "/api/employee/machines/batch/update", (account, req) =>
        {
            state.AllocateMachines(account, state.RequireEmployees(account, req.MemberNos), req.MachineIds);
            return null;
        });

        app.Post<EmployeeTagsReq>(state, "/api/employee/tags", (account, req) =>
        {
            var employee = state.RequireEmployee(account, req.MemberNo);
            return new EmployeeTagsResp { Datas = state.Tags.Where(t => employee.EmployeeTagNos.Contains(t.TagNo)).Select(StubState.ToTagInfo).ToList() };
        });
        app.Put<EmployeeTagsUpdateReq>(state, "/api/employee/tags/update", (account, req) =>
        {
            var employees = new List<Account> { state.RequireEmployee(account, req.MemberNo) };
            state.SetEmployeeTags(account, employees, req.Tags);
            return null;
        });
        app.Put<EmployeeTagsBatchUpdateReq>(state, "/api/employee/tags/batch/update", (account, req) =>
        {
            state.SetEmployeeTags(account, state.RequireEmployees(account, req.MemberNos), req.Tags);
            return null;
        });

        app.Put<EmployeeAttendanceUpdateReq>(state, "/api/employee/attendance/update", (account, req) =>
            state.SetFeature(account, req.MemberNo, "考勤", req.IsEnabled, e => e.AttendanceEnabled = req.IsEnabled));
        app.Put<EmployeeBusinessUpdateReq>(state, "/api/employee/business/update", (account, req) =>
            state.SetFeature(account, req.MemberNo, "业务", req.IsEnabled, e => e.BusinessEnabled = req.IsEnabled));
        app.Put<EmployeeDomainUpdateReq>(state, "/api/employee/domain/update", (account, req) =>
            state.SetFeature(account, req.MemberNo, "域名", req.IsEnabled, e => e.DomainEnabled = req.IsEnabled));

        // Plans and the upgrade.
        app.Post<BaseReq>(state, "/api/plan/list", (account, _) =>
        {
            var plans = state.Plans.Where(p => StubState.IsUpgrade(account, p)).Select(p => new PlanInfo
            {
                PlanNo = p.PlanNo,
                PlanName = p.PlanName,
                AccountRole = p.AccountRole,
                Price = p.Price,
            }).ToList();
            return new PlanListResp { Total = plans.Count, Datas = plans };
        });
        app.Post<UserUpgradeReq>(state, "/api/user/upgrade", (account, req) =>
        {
            var plan = state.Plans.FirstOrDefault(p => p.PlanNo == req.PlanNo) ?? throw new StubError(404, "套餐不存在");
            StubState.RequireMainAccount(account);
            if (!StubState.IsUpgrade(account, plan))
                throw new StubError(409, "当前帐户已是该版本或更高版本");
            var tradeType = plan.AccountRole == (int)UserRole.UserRole_Operator ? TradeType.UpgradeEnterprise : TradeType.UpgradeFlagship;
            state.Charge(account, plan.Price, tradeType, $"升级为{plan.PlanName}");
            account.AccountRole = plan.AccountRole;
            state.Sessions.Remove(req.SessionKey);
            state.Log(account, MemberActionType.AccountUpgrade, $"升级为{plan.PlanName}", LogLevel.Success);
            state.Notify(account, NotificationType.Order, "帐户升级", $"您的帐户已升级为{plan.PlanName}，扣款 {plan.Price:0.00}");
            return new UserUpgradeResp { SessionKey = state.OpenSession(account), Username = account.Username, AccountType = account.AccountType, AccountRole = account.AccountRole };
        });
    }
}

public partial class Account
{
    /// <summary>The enterprise's tags (TagNo) given to a staff member.</summary>
    public List<long> EmployeeTagNos { get; set; } = new();
    public long EmployeeCreateTime { get; set; }
}

/// <summary>An upgrade plan: the role it gives and its price.</summary>
public class Plan
{
    public long PlanNo { get; set; }
    public string PlanName { get; set; }
    public int AccountRole { get; set; }
    public decimal Price { get; set; }
}

public partial class StubState
{
    public List<Plan> Plans { get; } = new();

    partial void SeedSettings()
    {
        Plans.Add(new Plan { PlanNo = NextNo(), PlanName = "旗舰版", AccountRole = (int)UserRole.UserRole_Flagship, Price = 99m });
        Plans.Add(new Plan { PlanNo = NextNo(), PlanName = "企业版", AccountRole = (int)UserRole.UserRole_Operator, Price = 299m });

        var enterprise = FindAccount("enterprise");
        var development = new Tag { TagNo = NextNo(), Owner = enterprise, TagName = "研发", Color = nameof(TagColorType.Blue) };
        Tags.Add(development);
        Tags.Add(new Tag { TagNo = NextNo(), Owner = enterprise, TagName = "销售", Color = nameof(TagColorType.Green) });
        Tags.Add(new Tag { TagNo = NextNo(), Owner = FindAccount("basic"), TagName = "常用", Color = nameof(TagColorType.Orange) });
        Tags.Add(new Tag { TagNo = NextNo(), Owner = FindAccount("flagship"), TagName = "常用", Color = nameof(TagColorType.Purple) });

        var staff = FindAccount("staff");
        staff.EmployeeTagNos.Add(development.TagNo);
        staff.EmployeeCreateTime = Now();
    }

    /// <summary>Upgrades go basic → flagship → enterprise, for main accounts only.</summary>
    public static bool IsUpgrade(Account account, Plan plan) =>
        account.AccountType == 1 && Rank(plan.AccountRole) > Rank(account.AccountRole);

    private static int Rank(int role) => role switch
    {
        (int)UserRole.UserRole_Basic => 1,
        (int)UserRole.UserRole_Flagship => 2,
        (int)UserRole.UserRole_Operator => 3,
        _ => 0,
    };

    public static string Names(IEnumerable<Account> employees) => string.Join("、", employees.Select(e => e.Username));

    public static void RequireMainAccount(Account account)
    {
        if (account.AccountType != 1)
            throw new StubError(403, "子帐号不能执行此操作");
    }

    public Tag RequireTag(Account account, long tagNo)
    {
        RequireMainAccount(account);
        return Tags.FirstOrDefault(t => t.TagNo == tagNo && t.Owner == account) ?? throw new StubError(404, "标签不存在");
    }

    /// <summary>A tag needs a name unique among the account's tags and a colour named by TagColorType.</summary>
    public (string Name, string Color) CheckTag(Account account, long tagNo, string tagName, string color)
    {
        var name = (tagName ?? string.Empty).Trim();
        if (name.Length == 0)
            throw new StubError(400, "标签名称不能为空");
        if (string.IsNullOrEmpty(color) || int.TryParse(color, out _) || !Enum.TryParse<TagColorType>(color, true, out var colorType))
            throw new StubError(400, "标签颜色无效");
        if (Tags.Any(t => t.Owner == account && t.TagNo != tagNo && string.Equals(t.TagName, name, StringComparison.OrdinalIgnoreCase)))
            throw new StubError(409, "标签名称已存在");
        return (name, colorType.ToString());
    }

    public IEnumerable<Account> Employees(Account enterprise) =>
        Accounts.Where(a => a.Enterprise == enterprise).OrderBy(a => a.MemberNo);

    public Account RequireEmployee(Account account, long memberNo)
    {
        RequireEnterprise(account);
        return Employees(account).FirstOrDefault(e => e.MemberNo == memberNo) ?? throw new StubError(404, "员工不存在");
    }

    /// <summary>Every member must be the enterprise's staff, or nothing changes.</summary>
    public List<Account> RequireEmployees(Account account, List<long> memberNos)
    {
        RequireEnterprise(account);
        if (memberNos == null || memberNos.Count == 0)
            throw new StubError(400, "请选择员工");
        return memberNos.Distinct().Select(no => RequireEmployee(account, no)).ToList();
    }

    public static void CheckStatus(int status)
    {
        if (status != 0 && status != 1)
            throw new StubError(400, "状态无效");
    }

    public static string CheckPassword(string passwordMd5)
    {
        if (string.IsNullOrEmpty(passwordMd5))
            throw new StubError(400, "密码不能为空");
        return passwordMd5;
    }

    /// <summary>Disabling an employee also ends the sessions the employee has open.</summary>
    public void SetStatus(Account employee, int status)
    {
        employee.Status = status;
        if (status != 1)
            EndSessions(employee);
    }

    /// <summary>Each employee gets exactly the given machines of the enterprise.</summary>
    public void AllocateMachines(Account account, List<Account> employees, List<string> machineIds)
    {
        var ids = machineIds ?? new List<string>();
        var owned = MachinesOf(account).ToList();
        if (ids.Any(id => owned.All(m => m.MachineId != id)))
            throw new StubError(404, "机器不存在");
        foreach (var machine in owned)
            foreach (var employee in employees)
            {
                machine.EmployeeNos.Remove(employee.MemberNo);
                if (ids.Contains(machine.MachineId))
                    machine.EmployeeNos.Add(employee.MemberNo);
            }
        Log(account, MemberActionType.EmployeeManagement, $"分配机器给员工 {Names(employees)}：{ids.Count} 台");
    }

    /// <summary>Each employee gets exactly the given tags of the enterprise.</summary>
    public void SetEmployeeTags(Account account, List<Account> employees, List<long> tagNos)
    {
        var nos = (tagNos ?? new List<long>()).Distinct().ToList();
        if (nos.Any(no => !Tags.Any(t => t.TagNo == no && t.Owner == account)))
            throw new StubError(404, "标签不存在");
        foreach (var employee in employees)
            employee.EmployeeTagNos = new List<long>(nos);
        Log(account, MemberActionType.EmployeeManagement, $"设置员工 {Names(employees)} 的标签");
    }

    public object SetFeature(Account account, long memberNo, string feature, bool enabled, Action<Account> apply)
    {
        var employee = RequireEmployee(account, memberNo);
        apply(employee);
        Log(account, MemberActionType.EmployeeManagement, $"{(enabled ? "开启" : "关闭")}员工 {employee.Username} 的{feature}功能");
        return null;
    }
}
