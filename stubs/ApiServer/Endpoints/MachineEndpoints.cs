// Stand-in server: machines (list, access, manage, buy, renew, assign to staff) and the dashboard.
using System.Security.Cryptography;
using System.Text;
using telvolia.Constants;
using telvolia.Services.Models;

namespace ApiServer;

public static partial class StubServer
{
    static partial void MapMachine(WebApplication app, StubState state)
    {
        app.Post<MachineListReq>(state, "/api/machine/my", (account, req) =>
        {
            var rows = state.MachinesOf(account)
                .Where(m => Matches(req.SearchText, new[] { m.MachineName, m.MachineIp, m.MachineId }.Concat(state.TagsOf(m).Select(t => t.TagName)).ToArray()))
                .OrderByDescending(m => m.CreateTime).ToList();
            return new MachineListResp { Total = rows.Count, Datas = rows.Page(req.PageIndex, req.PageSize).Select(state.ToInfo).ToList() };
        });
        app.Post<BaseReq>(state, "/api/machine/recent", (account, _) => new MachineRecentResp
        {
            Datas = state.MachinesOf(account).Where(m => m.LastAccessTime > 0).OrderByDescending(m => m.LastAccessTime).Take(5).Select(state.ToInfo).ToList()
        });
        app.Post<BaseReq>(state, "/api/dashboard/overview", (account, _) =>
        {
            var statuses = state.MachinesOf(account).Select(m => m.CurrentStatus()).Where(s => s != MachineStatus.Terminated).ToList();
            return new DashboardOverviewResp
            {
                MachineTotal = statuses.Count,
                MachineRunning = statuses.Count(s => s == MachineStatus.Running),
                MachineExpired = statuses.Count(s => s == MachineStatus.Expired),
            };
        });

        foreach (var command in Enum.GetValues<MachineCommand>())
        {
            var path = "/api/machine/" + command.ToString().ToLowerInvariant();
            app.Post<MachineBaseReq>(state, path, (account, req) => { state.RunCommand(account, new List<string> { req.MachineId }, command); return null; });
            app.Post<MachineBatchReq>(state, path + "/batch", (account, req) => { state.RunCommand(account, req.MachineIds, command); return null; });
        }

        app.Post<MachineAccessReq>(state, "/api/machine/access", (account, req) =>
        {
            var machine = state.FindMachine(account, req.MachineId);
            StubState.RequireRunning(machine);
            machine.LastAccessTime = StubState.Now();
            state.Log(account, MemberActionType.RemoteConnection, $"远程连接机器 {machine.MachineName}（{machine.MachineIp}）");
            return new MachineAccessResp
            {
                MachineId = machine.MachineId,
                MachineIp = machine.MachineIp,
                MachinePort = machine.Port,
                MachineUsername = machine.LoginUser,
                MachinePassword = StubState.EncryptPassword(machine.Password),
            };
        });
        app.Put<MachineRenameReq>(state, "/api/machine/rename", (account, req) =>
        {
            var machine = state.ManagedMachine(account, req.MachineId);
            StubState.RequireNotTerminated(machine);
            var name = (req.MachineName ?? "").Trim();
            if (name.Length == 0 || name.Length > 30)
                throw new StubError(400, "机器名称须为 1 到 30 个字");
            state.Log(account, MemberActionType.MachineManagement, $"机器 {machine.MachineName} 改名为 {name}");
            machine.MachineName = name;
            return null;
        });
        app.Put<MachinePasswordReq>(state, "/api/machine/password", (account, req) =>
        {
            var machine = state.ManagedMachine(account, req.MachineId);
            StubState.RequireUsable(machine);
            if (string.IsNullOrEmpty(req.NewPassword) || req.NewPassword.Length < 8)
                throw new StubError(400, "密码至少 8 位");
            machine.Password = req.NewPassword;
            state.Log(account, MemberActionType.MachineManagement, $"修改机器 {machine.MachineName} 的密码");
            return null;
        });
        app.Post<MachineTagsReq>(state, "/api/machine/tags", (account, req) =>
            new MachineTagsResp { Datas = state.TagsOf(state.ManagedMachine(account, req.MachineId)).Select(StubState.ToTagInfo).ToList() });
        app.Put<MachineTagsUpdateReq>(state, "/api/machine/tags/update", (account, req) =>
        {
            var machine = state.ManagedMachine(account, req.MachineId);
            var tagNos = (req.Tags ?? new List<long>()).Distinct().ToList();
            if (tagNos.Any(no => !state.Tags.Any(t => t.TagNo == no && t.Owner == account)))
                throw new StubError(400, "标签不存在");
            machine.TagNos = tagNos;
            state.Log(account, MemberActionType.TagManagement, $"设置机器 {machine.MachineName} 的标签");
            return null;
        });
        app.Put<MachineAutoRenewalReq>(state, "/api/machine/autorenewal", (account, req) =>
        {
            var machine = state.ManagedMachine(account, req.MachineId);
            StubState.RequireNotTerminated(machine);
            machine.AutoRenewal = req.AutoRenewal;
            state.Log(account, MemberActionType.MachineManagement, $"{(req.AutoRenewal ? "开启" : "关闭")}机器 {machine.MachineName} 的自动续约");
            return null;
        });
        app.Put<MachineAutoRenewalReq>(state, "/api/machine/renewal", (account, req) =>
        {
            state.Renew(account, state.ManagedMachine(account, req.MachineId));
            return null;
        });
        app.Post<MachinePveMenuReq>(state, "/api/machine/pve/menu", (account, _) => new MachinePveMenuResp { Datas = state.PveMenu });
        app.Post<MachineBuyReq>(state, "/api/machine/buy", (account, req) =>
        {
            state.Buy(account, req.PveNo, req.PaymentType);
            return null;
        });

        app.Post<MachineBaseReq>(state, "/api/machine/employee", (account, req) =>
        {
            StubState.RequireEnterprise(account);
            state.ManagedMachine(account, req.MachineId);
            return new MachineEmployeeResp { Datas = state.Employees(account).Select(ToEmployeeInfo).ToList() };
        });
        app.Post<MachineBaseReq>(state, "/api/machine/employee/allocated", (account, req) =>
        {
            StubState.RequireEnterprise(account);
            var machine = state.ManagedMachine(account, req.MachineId);
            return new MachineEmployeeAllocatedResp { Datas = state.Employees(account).Where(a => machine.EmployeeNos.Contains(a.MemberNo)).Select(ToEmployeeInfo).ToList() };
        });
        app.Put<MachineEmployeeAssignToReq>(state, "/api/machine/employee/assignto", (account, req) =>
        {
            state.AssignEmployees(account, new List<string> { req.MachineId }, req.MemberNos);
            return null;
        });
        app.Put<MachineEmployeeAssignToBatchReq>(state, "/api/machine/employee/assignto/batch", (account, req) =>
        {
            state.AssignEmployees(account, req.MachineIds, req.MemberNos);
            return null;
        });

        app.Post<MachineMonitorReq>(state, "/api/machine/monitor", (account, req) =>
        {
            var machine = state.ManagedMachine(account, req.MachineId);
            var sample = StubState.Sample(machine);
            return new MachineMonitorResp { MachineId = machine.MachineId, CpuUsage = sample.CpuUsage, MemoryUsage = sample.MemoryUsage, DiskUsage = sample.DiskUsage, UpdateTime = sample.CollectTime };
        });
        app.Post<MachineMonitorReq>(state, "/api/machine/monitorcollect", (account, req) =>
        {
            var machine = state.ManagedMachine(account, req.MachineId);
            return new MachineMonitorCollectResp { MachineId = machine.MachineId, Datas = machine.Samples.TakeLast(20).ToList() };
        });
        app.Post<MachineMonitorReq>(state, "/api/machine/monitorscreenshot", (account, req) =>
        {
            var machine = state.ManagedMachine(account, req.MachineId);
            StubState.RequireRunning(machine);
            return new MachineMonitorScreenshotResp { MachineId = machine.MachineId, Base64Data = Convert.ToBase64String(StubState.Screenshot(machine)), CaptureTime = StubState.Now() };
        });
    }

    private static EmployeeInfo ToEmployeeInfo(Account account) => new EmployeeInfo { MemberNo = account.MemberNo, Username = account.Username, Name = account.Name, Status = account.Status };
}

public enum MachineCommand
{
    Reboot,
    Shutdown,
    Restore,
    Terminate,
}

public partial class Machine
{
    public int Port { get; set; } = 3389;
    public string LoginUser { get; set; } = "Administrator";
    public string Password { get; set; }
    public bool AutoRenewal { get; set; }
    public long CreateTime { get; set; }
    public long LastAccessTime { get; set; }
    public MachinePveMenuInfo Pve { get; set; }
    public PaymentType PaymentType { get; set; } = PaymentType.Month;
    /// <summary>When a set-up, reboot or restore in progress ends (Unix ms); 0 when none is.</summary>
    public long BusyUntil { get; set; }
    public List<MachineMonitorInfo> Samples { get; } = new();

    public decimal RenewalPrice => Pve.MonthPrice * StubState.Months(PaymentType);

    /// <summary>The status the machine shows now: a set-up, reboot or restore ends at BusyUntil; past its expiry it shows 已过期.</summary>
    public MachineStatus CurrentStatus()
    {
        if (BusyUntil > 0 && BusyUntil <= StubState.Now())
        {
            Status = MachineStatus.Running;
            BusyUntil = 0;
        }
        if (Status != MachineStatus.Terminated && ExpireTime <= StubState.Now())
            return MachineStatus.Expired;
        return Status;
    }
}

public partial class StubState
{
    private const long BusyMs = 5000;

    public List<MachinePveMenuInfo> PveMenu { get; } = new()
    {
        new MachinePveMenuInfo { PveNo = 1, Name = "2 核 4G 内存 60G 硬盘", MonthPrice = 30m },
        new MachinePveMenuInfo { PveNo = 2, Name = "4 核 8G 内存 120G 硬盘", MonthPrice = 60m },
        new MachinePveMenuInfo { PveNo = 3, Name = "8 核 16G 内存 240G 硬盘", MonthPrice = 120m },
    };

    partial void SeedMachines()
    {
        var day = 24L * 3600 * 1000;
        var enterprise = FindAccount("enterprise");
        AddMachine(enterprise, "办公机-01", PveMenu[1], PaymentType.Year, Now() + 200 * day);
        AddMachine(enterprise, "客服机-01", PveMenu[0], PaymentType.Month, Now() + 20 * day).EmployeeNos.Add(FindAccount("staff").MemberNo);
        AddMachine(enterprise, "测试机-01", PveMenu[0], PaymentType.Quarter, Now() + 60 * day).Status = MachineStatus.Closed;
        var basic = FindAccount("basic");
        AddMachine(basic, "我的云电脑", PveMenu[0], PaymentType.Month, Now() + 15 * day).LastAccessTime = Now() - day;
        AddMachine(basic, "旧云电脑", PveMenu[0], PaymentType.Month, Now() - 3 * day);
        AddMachine(FindAccount("flagship"), "旗舰机-01", PveMenu[2], PaymentType.Year, Now() + 300 * day);
    }

    public Machine AddMachine(Account owner, string name, MachinePveMenuInfo pve, PaymentType paymentType, long expireTime)
    {
        var no = NextNo();
        var machine = new Machine
        {
            MachineId = "M" + no,
            MachineName = name,
            MachineIp = $"203.0.113.{no % 250 + 1}",
            Owner = owner,
            ExpireTime = expireTime,
            Pve = pve,
            PaymentType = paymentType,
            Password = RandomNumberGenerator.GetString("abcdefghijkmnpqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789", 12),
            CreateTime = Now(),
        };
        Machines.Add(machine);
        return machine;
    }

    /// <summary>The public half of the key pair whose private half the client holds (RsaFixed).</summary>
    private const string MachinePasswordPublicKeyPem = @"
-----BEGIN PUBLIC KEY-----
MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAiE6+3P2dlmtZjIf7FKoR
ITaulkQ+Z6ulRdnQMJg4TGG13/Btn6ecPnpfK8vy+R+bQ4tAuCrTOOSRaa0adB00
cCI1EzCReAykQRXFmj9SbTCJXniB65K3hQMWhlIoeDjZqzNiJ+rSKqWoPT3WxD/a
w/2NeyiocNOaeqA1cSuy+aph1agfPXLgHPX2oX8sLlsOhQNOHbRyqHfs2lNmv5oH
+q+8H3EKdktZXwe+I+nVYDD33L9rlRuCf4UG8gAtOcyJCyFT7QWpP/8qFPl/Extt
73gmJvWINAIzBPEiDeqo4p9ZUA0k0uhRFDNEM1XoKQVSfiafqLHx5UoKZ3eTgHWd
GQIDAQAB
-----END PUBLIC KEY-----
";

    /// <summary>A machine password as it travels: RSA OAEP-SHA256 with the client's public key, base64.</summary>
    public static string EncryptPassword(string password)
    {
        using var rsa = RSA.Create();
        rsa.ImportFromPem(MachinePasswordPublicKeyPem);
        return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(password), RSAEncryptionPadding.OaepSHA256));
    }

    public static int Months(PaymentType paymentType) => paymentType switch
    {
        PaymentType.Quarter => 3,
        PaymentType.Year => 12,
        _ => 1,
    };

    private static long AddMonths(long unixMs, int months) =>
        DateTimeOffset.FromUnixTimeMilliseconds(unixMs).AddMonths(months).ToUnixTimeMilliseconds();

    /// <summary>The machines an account sees: its own, or for a staff member those assigned to him.</summary>
    public IEnumerable<Machine> MachinesOf(Account account) => account.Enterprise != null
        ? Machines.Where(m => m.Owner == account.Enterprise && m.EmployeeNos.Contains(account.MemberNo))
        : Machines.Where(m => m.Owner == account);

    public Machine FindMachine(Account account, string machineId) =>
        MachinesOf(account).FirstOrDefault(m => m.MachineId == machineId) ?? throw new StubError(404, "机器不存在");

    /// <summary>A machine the caller may manage: staff members only list and connect.</summary>
    public Machine ManagedMachine(Account account, string machineId)
    {
        if (account.Enterprise != null)
            throw new StubError(403, "员工帐户不能管理机器");
        return FindMachine(account, machineId);
    }

    public IEnumerable<Tag> TagsOf(Machine machine) => Tags.Where(t => machine.TagNos.Contains(t.TagNo));

    public MachineInfo ToInfo(Machine machine) => new MachineInfo
    {
        MachineId = machine.MachineId,
        MachineName = machine.MachineName,
        MachineIp = machine.MachineIp,
        Status = (int)machine.CurrentStatus(),
        AutoRenewal = machine.AutoRenewal,
        ExpireTime = machine.ExpireTime,
        CreateTime = machine.CreateTime,
        RenewalPrice = machine.RenewalPrice,
        Tags = TagsOf(machine).Select(ToTagInfo).ToList(),
    };

    public static TagInfo ToTagInfo(Tag tag) => new TagInfo { TagNo = tag.TagNo, TagName = tag.TagName, Color = tag.Color };

    public static void RequireNotTerminated(Machine machine)
    {
        if (machine.Status == MachineStatus.Terminated)
            throw new StubError(409, "机器已销毁");
    }

    /// <summary>Refuses a machine that is destroyed, expired or busy with a set-up, reboot or restore.</summary>
    public static void RequireUsable(Machine machine)
    {
        switch (machine.CurrentStatus())
        {
            case MachineStatus.Terminated:
                throw new StubError(409, "机器已销毁");
            case MachineStatus.Expired:
                throw new StubError(403, "机器已过期，请先续约");
            case MachineStatus.Configuring:
            case MachineStatus.Rebooting:
            case MachineStatus.Restoring:
                throw new StubError(409, "机器正在处理中，请稍后再试");
        }
    }

    public static void RequireRunning(Machine machine)
    {
        RequireUsable(machine);
        if (machine.Status != MachineStatus.Running)
            throw new StubError(409, "机器未运行");
    }

    /// <summary>Checks every machine first, so a batch either runs on all of them or on none.</summary>
    public void RunCommand(Account account, List<string> machineIds, MachineCommand command)
    {
        var machines = (machineIds ?? new List<string>()).Distinct().Select(id => ManagedMachine(account, id)).ToList();
        if (machines.Count == 0)
            throw new StubError(400, "请选择机器");
        foreach (var machine in machines)
        {
            if (command == MachineCommand.Terminate)
                RequireNotTerminated(machine);
            else
                RequireUsable(machine);
            if (command == MachineCommand.Shutdown && machine.Status == MachineStatus.Closed)
                throw new StubError(409, "机器已关机");
        }
        foreach (var machine in machines)
        {
            switch (command)
            {
                case MachineCommand.Reboot:
                    machine.Status = MachineStatus.Rebooting;
                    machine.BusyUntil = Now() + BusyMs;
                    break;
                case MachineCommand.Restore:
                    machine.Status = MachineStatus.Restoring;
                    machine.BusyUntil = Now() + 2 * BusyMs;
                    break;
                case MachineCommand.Shutdown:
                    machine.Status = MachineStatus.Closed;
                    break;
                case MachineCommand.Terminate:
                    machine.Status = MachineStatus.Terminated;
                    machine.BusyUntil = 0;
                    machine.AutoRenewal = false;
                    machine.EmployeeNos.Clear();
                    break;
            }
            var action = command switch { MachineCommand.Reboot => "重启", MachineCommand.Restore => "还原", MachineCommand.Shutdown => "关机", _ => "销毁" };
            Log(account, MemberActionType.MachineManagement, $"{action}机器 {machine.MachineName}");
        }
    }

    public void Buy(Account account, long pveNo, int paymentType)
    {
        if (account.Enterprise != null)
            throw new StubError(403, "员工帐户不能购买机器");
        var pve = PveMenu.FirstOrDefault(p => p.PveNo == pveNo) ?? throw new StubError(400, "机器配置不存在");
        if (!Enum.IsDefined(typeof(PaymentType), paymentType))
            throw new StubError(400, "付款周期无效");
        var period = (PaymentType)paymentType;
        var price = pve.MonthPrice * Months(period);
        Charge(account, price, TradeType.BuyMachine, $"购买机器 {pve.Name}（{Months(period)} 个月）");
        var machine = AddMachine(account, "云机器-" + (Machines.Count(m => m.Owner == account) + 1), pve, period, AddMonths(Now(), Months(period)));
        machine.Status = MachineStatus.Configuring;
        machine.BusyUntil = Now() + BusyMs;
        Notify(account, NotificationType.Order, "购买成功", $"机器 {machine.MachineName}（{pve.Name}）已购买，支付 {price:0.00}，到期时间 {DateTimeOffset.FromUnixTimeMilliseconds(machine.ExpireTime):yyyy-MM-dd}");
        Log(account, MemberActionType.MachineSetup, $"购买机器 {machine.MachineName}");
    }

    public void Renew(Account account, Machine machine)
    {
        RequireNotTerminated(machine);
        var months = Months(machine.PaymentType);
        Charge(account, machine.RenewalPrice, TradeType.RenewalMachine, $"续约机器 {machine.MachineName}（{months} 个月）");
        machine.ExpireTime = AddMonths(Math.Max(machine.ExpireTime, Now()), months);
        Notify(account, NotificationType.Order, "续约成功", $"机器 {machine.MachineName} 已续约，支付 {machine.RenewalPrice:0.00}，到期时间 {DateTimeOffset.FromUnixTimeMilliseconds(machine.ExpireTime):yyyy-MM-dd}");
        Log(account, MemberActionType.MachineManagement, $"续约机器 {machine.MachineName}");
    }

    /// <summary>Sets the staff members of each machine to the given ones (of the caller's enterprise).</summary>
    public void AssignEmployees(Account account, List<string> machineIds, List<long> memberNos)
    {
        RequireEnterprise(account);
        var machines = (machineIds ?? new List<string>()).Distinct().Select(id => ManagedMachine(account, id)).ToList();
        if (machines.Count == 0)
            throw new StubError(400, "请选择机器");
        machines.ForEach(RequireNotTerminated);
        var nos = (memberNos ?? new List<long>()).Distinct().ToList();
        if (nos.Any(no => !Employees(account).Any(a => a.MemberNo == no)))
            throw new StubError(400, "员工不存在");
        foreach (var machine in machines)
        {
            machine.EmployeeNos = new List<long>(nos);
            Log(account, MemberActionType.EmployeeManagement, $"机器 {machine.MachineName} 分配给 {nos.Count} 名员工");
        }
    }

    /// <summary>Takes a reading of a running machine's load and keeps the last 60.</summary>
    public static MachineMonitorInfo Sample(Machine machine)
    {
        RequireRunning(machine);
        var sample = new MachineMonitorInfo
        {
            CollectTime = Now(),
            CpuUsage = Math.Round(5 + Random.Shared.NextDouble() * 60, 1),
            MemoryUsage = Math.Round(20 + Random.Shared.NextDouble() * 50, 1),
            DiskUsage = Math.Round(30 + machine.Samples.Count * 0.1, 1),
        };
        machine.Samples.Add(sample);
        if (machine.Samples.Count > 60)
            machine.Samples.RemoveAt(0);
        return sample;
    }

    /// <summary>A stand-in screen: a 24-bit BMP of an empty desktop with a taskbar, its colour taken from the machine id.</summary>
    public static byte[] Screenshot(Machine machine)
    {
        const int width = 160, height = 90, taskbar = 10;
        var rowSize = (width * 3 + 3) / 4 * 4;
        var bmp = new byte[54 + rowSize * height];
        bmp[0] = (byte)'B';
        bmp[1] = (byte)'M';
        BitConverter.GetBytes(bmp.Length).CopyTo(bmp, 2);
        BitConverter.GetBytes(54).CopyTo(bmp, 10);
        BitConverter.GetBytes(40).CopyTo(bmp, 14);
        BitConverter.GetBytes(width).CopyTo(bmp, 18);
        BitConverter.GetBytes(height).CopyTo(bmp, 22);
        BitConverter.GetBytes((short)1).CopyTo(bmp, 26);
        BitConverter.GetBytes((short)24).CopyTo(bmp, 28);
        var hue = (byte)(machine.MachineId.Sum(c => c) & 0x7F);
        for (var y = 0; y < height; y++)
            for (var x = 0; x < width; x++)
            {
                var i = 54 + y * rowSize + x * 3;
                var isTaskbar = y < taskbar; // BMP rows run bottom-up
                bmp[i] = isTaskbar ? (byte)40 : (byte)(128 + hue);
                bmp[i + 1] = isTaskbar ? (byte)40 : (byte)(64 + hue / 2);
                bmp[i + 2] = isTaskbar ? (byte)40 : (byte)20;
            }
        return bmp;
    }
}
