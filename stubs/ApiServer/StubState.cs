// Stand-in server: the in-memory state (accounts, sessions, machines, tags, logs) and the demo seed.
using telvolia.Constants;
using telvolia.Helper;

namespace ApiServer;

/// <summary>An account: a main account (AccountType 1) or an enterprise's staff member (AccountType 2).</summary>
public partial class Account
{
    public long MemberNo { get; set; }
    public string Username { get; set; }
    public string PasswordMd5 { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public int AccountType { get; set; } = 1;
    public int AccountRole { get; set; } = (int)UserRole.UserRole_Basic;
    /// <summary>1 enabled, 0 disabled: a disabled account cannot sign in.</summary>
    public int Status { get; set; } = 1;
    /// <summary>The main account a staff member belongs to; null for a main account.</summary>
    public Account Enterprise { get; set; }
    public bool AttendanceEnabled { get; set; }
    public bool MonitorEnabled { get; set; }
    public bool BusinessEnabled { get; set; }
    public bool DomainEnabled { get; set; }
    public bool BannerEnabled { get; set; }
    public decimal Balance { get; set; }

    // Login lock: after FailCount failures the account locks; UnlockMode 1 waits LockHours, 2 unlocks with Pin.
    public bool LoginLockEnabled { get; set; }
    public int LoginLockFailCount { get; set; } = 5;
    public int LoginLockUnlockMode { get; set; } = 1;
    public int LoginLockHours { get; set; } = 1;
    public string LoginLockPin { get; set; } = string.Empty;
    public int FailedLogins { get; set; }
    public DateTime? LockedUntil { get; set; }

    // One-time codes (TOTP, base32 secret).
    public bool OtpEnabled { get; set; }
    public string OtpSecret { get; set; } = string.Empty;
    public DateTime? OtpPendingUntil { get; set; }

    /// <summary>The enterprise (main account) whose data this account works on.</summary>
    public Account Owner => Enterprise ?? this;
}

/// <summary>A cloud machine of an enterprise (or of a basic/flagship account).</summary>
public partial class Machine
{
    public string MachineId { get; set; }
    public string MachineName { get; set; }
    public string MachineIp { get; set; }
    public Account Owner { get; set; }
    public MachineStatus Status { get; set; } = MachineStatus.Running;
    public long ExpireTime { get; set; }
    /// <summary>The staff members (MemberNo) the machine is assigned to.</summary>
    public List<long> EmployeeNos { get; set; } = new();
    public List<long> TagNos { get; set; } = new();
}

/// <summary>A machine tag of an account (TagSrv).</summary>
public class Tag
{
    public long TagNo { get; set; }
    public Account Owner { get; set; }
    public string TagName { get; set; }
    public string Color { get; set; }
}

public class NotificationEntry
{
    public long NotificationNo { get; set; }
    public Account Account { get; set; }
    public NotificationType Type { get; set; }
    public string Title { get; set; }
    public string Content { get; set; }
    public bool IsRead { get; set; }
    public long CreateTime { get; set; }
}

public class ActionLogEntry
{
    public long LogNo { get; set; }
    public Account Account { get; set; }
    public MemberActionType ActionType { get; set; }
    public LogLevel Level { get; set; }
    public string Content { get; set; }
    public long CreateTime { get; set; }
}

/// <summary>
/// The stand-in server's whole state, in memory. Each area adds its own part (partial class) and
/// its seed data (the Seed* partial methods).
/// </summary>
public partial class StubState
{
    private long _nextNo = 1000;
    public List<Account> Accounts { get; } = new();
    public Dictionary<string, Account> Sessions { get; } = new();
    public List<ActionLogEntry> ActionLogs { get; } = new();
    public List<NotificationEntry> Notifications { get; } = new();
    public List<Machine> Machines { get; } = new();
    public List<Tag> Tags { get; } = new();

    public StubState()
    {
        AddAccount("basic", "basic123", 1, (int)UserRole.UserRole_Basic);
        var enterprise = AddAccount("enterprise", "enterprise123", 1, (int)UserRole.UserRole_Operator);
        enterprise.AttendanceEnabled = enterprise.MonitorEnabled = enterprise.BusinessEnabled = enterprise.DomainEnabled = enterprise.BannerEnabled = true;
        AddAccount("flagship", "flagship123", 1, (int)UserRole.UserRole_Flagship);
        var staff = AddAccount("staff", "staff123", 2, (int)UserRole.UserRole_Staff);
        staff.Enterprise = enterprise;
        staff.Name = "员工一";
        staff.AttendanceEnabled = staff.BusinessEnabled = staff.DomainEnabled = true;

        foreach (var account in Accounts)
            Notify(account, NotificationType.System, "欢迎", "欢迎使用云桌面");

        SeedMachines();
        SeedSecurity();
        SeedSettings();
        SeedAttendance();
        SeedBusiness();
        SeedMonitor();
        SeedDomains();
        SeedBanners();
    }

    partial void SeedMachines();
    partial void SeedSecurity();
    partial void SeedSettings();
    partial void SeedAttendance();
    partial void SeedBusiness();
    partial void SeedMonitor();
    partial void SeedDomains();
    partial void SeedBanners();

    public long NextNo() => ++_nextNo;

    public static long Now() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    public Account AddAccount(string username, string password, int accountType, int accountRole)
    {
        var account = new Account
        {
            MemberNo = NextNo(),
            Username = username,
            PasswordMd5 = password.ToMD5(),
            AccountType = accountType,
            AccountRole = accountRole,
        };
        Accounts.Add(account);
        return account;
    }

    public Account FindAccount(string username) =>
        Accounts.FirstOrDefault(a => string.Equals(a.Username, username, StringComparison.OrdinalIgnoreCase));

    /// <summary>The account of a session key; 401 when the key is unknown.</summary>
    public Account Authenticate(string sessionKey)
    {
        if (string.IsNullOrEmpty(sessionKey) || !Sessions.TryGetValue(sessionKey, out var account))
            throw new StubError(401, "登录已失效");
        return account;
    }

    public string OpenSession(Account account)
    {
        var key = Guid.NewGuid().ToString("N");
        Sessions[key] = account;
        return key;
    }

    public void EndSessions(Account account)
    {
        foreach (var key in Sessions.Where(s => s.Value == account).Select(s => s.Key).ToList())
            Sessions.Remove(key);
    }

    /// <summary>Writes the member action log that the logs screen lists.</summary>
    public void Log(Account account, MemberActionType type, string content, LogLevel level = LogLevel.Info)
    {
        ActionLogs.Add(new ActionLogEntry { LogNo = NextNo(), Account = account, ActionType = type, Level = level, Content = content, CreateTime = Now() });
    }

    /// <summary>A notice to one account (a purchase makes an Order notice).</summary>
    public void Notify(Account account, NotificationType type, string title, string content)
    {
        Notifications.Add(new NotificationEntry { NotificationNo = NextNo(), Account = account, Type = type, Title = title, Content = content, CreateTime = Now() });
    }

    /// <summary>Refuses with 403 unless the account is the enterprise's main account (role 2).</summary>
    public static void RequireEnterprise(Account account)
    {
        if (account.AccountRole != (int)UserRole.UserRole_Operator)
            throw new StubError(403, "仅企业帐户可用");
    }
}
