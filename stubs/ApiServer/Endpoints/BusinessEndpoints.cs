// Stand-in server: customers, their events (export as .xlsx, import) and memos with memo tags.
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using telvolia.Services.Models;

namespace ApiServer;

public static partial class StubServer
{
    static partial void MapBusiness(WebApplication app, StubState state)
    {
        // Customers and their events belong to the enterprise (Owner); a staff member works on his enterprise's.
        app.Post<CustomerListReq>(state, "/api/customer/list", (account, req) =>
        {
            var rows = state.CustomersOf(account).Where(c => Matches(req.Name, c.Name) && Matches(req.Phone, c.Phone))
                .OrderByDescending(c => c.CreateTime).ThenByDescending(c => c.CustomerNo).ToList();
            return new CustomerListResp
            {
                Total = rows.Count,
                Datas = rows.Page(req.PageIndex, req.PageSize).Select(c => new CustomerInfo { CustomerNo = c.CustomerNo, Name = c.Name, Phone = c.Phone, CreateTime = c.CreateTime }).ToList()
            };
        });
        app.Post<CustomerOverviewReq>(state, "/api/customer/overview", (account, req) =>
        {
            var name = req.Name?.Trim() ?? "";
            var phone = req.Phone?.Trim() ?? "";
            if (name.Length == 0 && phone.Length == 0)
                throw new StubError(400, "请输入客户姓名或电话");
            var customer = state.CustomersOf(account).FirstOrDefault(c => (name.Length == 0 || c.Name == name) && (phone.Length == 0 || c.Phone == phone));
            // No such customer: CustomerNo 0 and no events, so the screen clears what it showed.
            if (customer == null)
                return new CustomerOverviewResp();
            return new CustomerOverviewResp
            {
                CustomerNo = customer.CustomerNo,
                Name = customer.Name,
                Phone = customer.Phone,
                Datas = state.CustomerEvents.Where(e => e.Customer == customer).OrderByDescending(e => e.CreateTime).ThenByDescending(e => e.EventNo).Select(ToInfo).ToList()
            };
        });
        app.Post<CustomerEventListReq>(state, "/api/customer/event/list", (account, req) =>
        {
            var rows = state.FilterEvents(account, req.Name, req.Phone, req.Title, req.Status, req.CompleteStartDate, req.CompleteEndDate);
            return new CustomerEventListResp { Total = rows.Count, Datas = rows.Page(req.PageIndex, req.PageSize).Select(ToInfo).ToList() };
        });
        app.Post<CustomerEventExportReq>(state, "/api/customer/event/export", (account, req) =>
            ExportWorkbook(state.FilterEvents(account, req.Name, req.Phone, req.Title, req.Status, req.CompleteStartDate, req.CompleteEndDate)));
        app.Post<CustomerEventAddReq>(state, "/api/customer/event/add", (account, req) =>
        {
            var customer = state.CustomersOf(account).FirstOrDefault(c => c.CustomerNo == req.CustomerNo) ?? throw new StubError(404, "客户不存在");
            if (string.IsNullOrWhiteSpace(req.Title))
                throw new StubError(400, "请输入标题");
            StubState.CheckEventStatus(req.Status);
            state.AddEvent(account, customer, req.Title.Trim(), req.Status, req.Remark?.Trim() ?? "");
            return null;
        });
        app.Put<CustomerEventUpdateReq>(state, "/api/customer/event/update", (account, req) =>
        {
            var customerEvent = state.FindEvent(account, req.EventNo);
            StubState.CheckEventStatus(req.Status);
            state.ChangeEvent(account, customerEvent, req.Status, req.Remark?.Trim() ?? "");
            return null;
        });
        app.Post<CustomerEventLogReq>(state, "/api/customer/event/log", (account, req) =>
        {
            var customerEvent = state.FindEvent(account, req.EventNo);
            return new CustomerEventLogResp { Datas = customerEvent.Logs.ToList() };
        });
        app.Post<CustomerEventImportReq>(state, "/api/customer/event/import", (account, req) =>
        {
            StubState.RequireBusiness(account);
            if (string.IsNullOrWhiteSpace(req.EventTitle))
                throw new StubError(400, "请输入标题");
            string text;
            try
            {
                text = Encoding.UTF8.GetString(Convert.FromBase64String(req.Base64Data ?? ""));
            }
            catch (FormatException)
            {
                throw new StubError(400, "导入内容无效");
            }
            var phones = text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).Distinct().ToList();
            if (phones.Count == 0 || phones.Any(p => !PhonePattern.IsMatch(p)))
                throw new StubError(400, "号码格式错误");
            foreach (var phone in phones)
                state.AddEvent(account, state.CustomerByPhone(account, phone), req.EventTitle.Trim(), 0, "");
            return null;
        });

        // Memos and memo tags belong to the account; list type 1 shows what others of the same enterprise share.
        app.Post<NotepadListReq>(state, "/api/notepad/list", (account, req) =>
        {
            StubState.RequireBusiness(account);
            IEnumerable<Notepad> rows = req.ListType switch
            {
                0 => state.Notepads.Where(n => n.Account == account),
                1 => state.Notepads.Where(n => n.IsShared == 1 && n.Account != account && n.Account.Owner == account.Owner),
                2 => state.Notepads.Where(n => n.Account == account && n.IsShared == 1),
                _ => throw new StubError(400, "列表类型无效")
            };
            rows = req.FilterType switch
            {
                0 => rows,
                1 => rows.Where(n => n.IsPinned == 1),
                2 => rows.Where(n => n.TagNos.Count == 0),
                3 => rows.Where(n => n.TagNos.Contains(req.NotepadTagNo)),
                _ => throw new StubError(400, "筛选类型无效")
            };
            var list = rows.Where(n => Matches(req.Keyword, n.Title, n.ContentText))
                .OrderByDescending(n => n.IsPinned).ThenByDescending(n => n.UpdateTime).ThenByDescending(n => n.NotepadNo).ToList();
            return new NotepadListResp { Total = list.Count, Datas = list.Page(req.PageIndex, req.PageSize).Select(state.ToInfo).ToList() };
        });
        app.Post<NotepadAddReq>(state, "/api/notepad/add", (account, req) =>
        {
            StubState.RequireBusiness(account);
            StubState.CheckNotepadText(req.Title, req.ContentText);
            state.Notepads.Add(new Notepad
            {
                NotepadNo = state.NextNo(),
                Account = account,
                Title = req.Title?.Trim() ?? "",
                ContentText = req.ContentText ?? "",
                IsPinned = req.IsPinned == 1 ? 1 : 0,
                IsShared = req.IsShared == 1 ? 1 : 0,
                IsEdited = req.IsShared == 1 && req.IsEdited == 1 ? 1 : 0,
                TagNos = state.OwnTagNos(account, req.NotepadTagNos),
                UpdateTime = StubState.Now(),
            });
            return null;
        });
        app.Put<NotepadUpdateReq>(state, "/api/notepad/update", (account, req) =>
        {
            var notepad = state.FindNotepad(account, req.NotepadNo);
            StubState.CheckNotepadText(req.Title, req.ContentText);
            if (notepad.Account != account && notepad.IsEdited != 1)
                throw new StubError(403, "该备忘录不允许他人编辑");
            notepad.Title = req.Title?.Trim() ?? "";
            notepad.ContentText = req.ContentText ?? "";
            notepad.UpdateTime = StubState.Now();
            // Someone the memo is shared with edits only its text; the star, sharing and tags stay the author's.
            if (notepad.Account != account)
                return null;
            notepad.IsPinned = req.IsPinned == 1 ? 1 : 0;
            if (req.IsShared.HasValue)
                notepad.IsShared = req.IsShared == 1 ? 1 : 0;
            if (req.IsEdited.HasValue)
                notepad.IsEdited = req.IsEdited == 1 ? 1 : 0;
            if (notepad.IsShared == 0)
                notepad.IsEdited = 0;
            notepad.TagNos = state.OwnTagNos(account, req.NotepadTagNos);
            return null;
        });
        app.Delete<NotepadDeleteReq>(state, "/api/notepad/delete", (account, req) =>
        {
            var notepad = state.FindNotepad(account, req.NotepadNo);
            if (notepad.Account != account)
                throw new StubError(403, "只能删除自己的备忘录");
            state.Notepads.Remove(notepad);
            return null;
        });
        app.Post<BaseReq>(state, "/api/notepad/tag/list", (account, _) =>
        {
            StubState.RequireBusiness(account);
            var tags = state.NotepadTags.Where(t => t.Account == account).OrderBy(t => t.NotepadTagNo).ToList();
            return new NotepadTagListResp { Total = tags.Count, Datas = tags.Select(t => new NotepadTagInfo { NotepadTagNo = t.NotepadTagNo, TagName = t.TagName }).ToList() };
        });
        app.Post<NotepadTagAddReq>(state, "/api/notepad/tag/add", (account, req) =>
        {
            StubState.RequireBusiness(account);
            var name = req.TagName?.Trim() ?? "";
            if (name.Length == 0 || name.Length > 50)
                throw new StubError(400, "标签名称无效");
            if (state.NotepadTags.Any(t => t.Account == account && string.Equals(t.TagName, name, StringComparison.OrdinalIgnoreCase)))
                throw new StubError(409, "标签名称已存在");
            state.NotepadTags.Add(new NotepadTag { NotepadTagNo = state.NextNo(), Account = account, TagName = name });
            return null;
        });
        app.Delete<NotepadTagDeleteReq>(state, "/api/notepad/tag/delete", (account, req) =>
        {
            StubState.RequireBusiness(account);
            var tag = state.NotepadTags.FirstOrDefault(t => t.Account == account && t.NotepadTagNo == req.NotepadTagNo) ?? throw new StubError(404, "标签不存在");
            state.NotepadTags.Remove(tag);
            foreach (var notepad in state.Notepads.Where(n => n.Account == account))
                notepad.TagNos.Remove(tag.NotepadTagNo);
            return null;
        });
    }

    private static readonly Regex PhonePattern = new(@"^\+?\d{6,15}$");

    private static readonly string[] EventStatusTexts = { "待处理", "处理中", "已完成", "已拒绝" };

    private static CustomerEventInfo ToInfo(CustomerEvent e) => new()
    {
        EventNo = e.EventNo,
        CustomerNo = e.Customer.CustomerNo,
        Name = e.Customer.Name,
        Phone = e.Customer.Phone,
        Title = e.Title,
        Status = e.Status,
        Remark = e.Remark,
        Operator = e.Operator,
        CreateTime = e.CreateTime,
        CompleteTime = e.CompleteTime,
    };

    private static string FormatTime(long? time) =>
        time.HasValue ? DateTimeOffset.FromUnixTimeMilliseconds(time.Value).LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss") : "";

    /// <summary>The filtered events as an .xlsx, with the columns the enterprise screen shows.</summary>
    private static byte[] ExportWorkbook(List<CustomerEvent> rows)
    {
        using var workbook = new XLWorkbook();
        var sheet = workbook.Worksheets.Add("事件记录");
        string[] headers = { "名称", "手机号", "标题", "状态", "备注", "建立时间", "完成时间", "操作人员" };
        for (var i = 0; i < headers.Length; i++)
            sheet.Cell(1, i + 1).Value = headers[i];
        for (var r = 0; r < rows.Count; r++)
        {
            var e = rows[r];
            string[] values = { e.Customer.Name, e.Customer.Phone, e.Title, EventStatusTexts[e.Status], e.Remark, FormatTime(e.CreateTime), FormatTime(e.CompleteTime), e.Operator };
            for (var i = 0; i < values.Length; i++)
                sheet.Cell(r + 2, i + 1).Value = values[i];
        }
        using var stream = new MemoryStream();
        workbook.SaveAs(stream);
        return stream.ToArray();
    }
}

public class Customer
{
    public long CustomerNo { get; set; }
    public Account Owner { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Phone { get; set; } = string.Empty;
    public long CreateTime { get; set; }
}

public class CustomerEvent
{
    public long EventNo { get; set; }
    public Customer Customer { get; set; }
    public string Title { get; set; }
    public int Status { get; set; }
    public string Remark { get; set; }
    /// <summary>The user name of whoever changed the event last.</summary>
    public string Operator { get; set; }
    public long CreateTime { get; set; }
    /// <summary>Set when the event becomes 已完成 (2), cleared when it leaves it.</summary>
    public long? CompleteTime { get; set; }
    public List<CustomerEventLogInfo> Logs { get; } = new();
}

public class Notepad
{
    public long NotepadNo { get; set; }
    public Account Account { get; set; }
    public string Title { get; set; }
    public string ContentText { get; set; }
    public int IsPinned { get; set; }
    public int IsShared { get; set; }
    public int IsEdited { get; set; }
    public List<long> TagNos { get; set; } = new();
    public long UpdateTime { get; set; }
}

public class NotepadTag
{
    public long NotepadTagNo { get; set; }
    public Account Account { get; set; }
    public string TagName { get; set; }
}

public partial class StubState
{
    public List<Customer> Customers { get; } = new();
    public List<CustomerEvent> CustomerEvents { get; } = new();
    public List<Notepad> Notepads { get; } = new();
    public List<NotepadTag> NotepadTags { get; } = new();

    /// <summary>Refuses with 403 an account whose business feature is off.</summary>
    public static void RequireBusiness(Account account)
    {
        if (!account.BusinessEnabled)
            throw new StubError(403, "未开通业务功能");
    }

    public IEnumerable<Customer> CustomersOf(Account account)
    {
        RequireBusiness(account);
        return Customers.Where(c => c.Owner == account.Owner);
    }

    /// <summary>The enterprise's customer with this phone, added (without a name) when there is none.</summary>
    public Customer CustomerByPhone(Account account, string phone)
    {
        var customer = CustomersOf(account).FirstOrDefault(c => c.Phone == phone);
        if (customer == null)
        {
            customer = new Customer { CustomerNo = NextNo(), Owner = account.Owner, Phone = phone, CreateTime = Now() };
            Customers.Add(customer);
        }
        return customer;
    }

    public CustomerEvent FindEvent(Account account, long eventNo)
    {
        RequireBusiness(account);
        return CustomerEvents.FirstOrDefault(e => e.EventNo == eventNo && e.Customer.Owner == account.Owner) ?? throw new StubError(404, "事件不存在");
    }

    public static void CheckEventStatus(int status)
    {
        if (status < 0 || status > 3)
            throw new StubError(400, "状态无效");
    }

    public CustomerEvent AddEvent(Account account, Customer customer, string title, int status, string remark)
    {
        var customerEvent = new CustomerEvent { EventNo = NextNo(), Customer = customer, Title = title, CreateTime = Now() };
        CustomerEvents.Add(customerEvent);
        ChangeEvent(account, customerEvent, status, remark);
        return customerEvent;
    }

    /// <summary>Sets status and remark, and appends the change to the event's log with its operator and time.</summary>
    public void ChangeEvent(Account account, CustomerEvent customerEvent, int status, string remark)
    {
        var now = Now();
        if (status != 2)
            customerEvent.CompleteTime = null;
        else if (customerEvent.CompleteTime == null)
            customerEvent.CompleteTime = now;
        customerEvent.Status = status;
        customerEvent.Remark = remark;
        customerEvent.Operator = account.Username;
        customerEvent.Logs.Add(new CustomerEventLogInfo { EventNo = customerEvent.EventNo, Status = status, Remark = remark, Operator = account.Username, CreateTime = now });
    }

    /// <summary>
    /// The enterprise's events matching the filters, newest first: name, phone and title by
    /// keyword, status -1 for all, completion dates (yyyy-MM-dd, local days, both ends included).
    /// </summary>
    public List<CustomerEvent> FilterEvents(Account account, string name, string phone, string title, int status, string completeStart, string completeEnd)
    {
        RequireBusiness(account);
        var start = ParseDate(completeStart);
        var end = ParseDate(completeEnd);
        return CustomerEvents.Where(e => e.Customer.Owner == account.Owner
                && StubServer.Matches(name, e.Customer.Name) && StubServer.Matches(phone, e.Customer.Phone) && StubServer.Matches(title, e.Title)
                && (status == -1 || e.Status == status)
                && (start == null && end == null || e.CompleteTime != null && InDays(e.CompleteTime.Value, start, end)))
            .OrderByDescending(e => e.CreateTime).ThenByDescending(e => e.EventNo).ToList();
    }

    private static DateTime? ParseDate(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return null;
        if (!DateTime.TryParseExact(text.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            throw new StubError(400, "日期格式错误");
        return date;
    }

    private static bool InDays(long time, DateTime? start, DateTime? end)
    {
        var day = DateTimeOffset.FromUnixTimeMilliseconds(time).LocalDateTime.Date;
        return (start == null || day >= start) && (end == null || day <= end);
    }

    /// <summary>A memo the account may see: his own, or one shared within his enterprise; 404 otherwise.</summary>
    public Notepad FindNotepad(Account account, long notepadNo)
    {
        RequireBusiness(account);
        return Notepads.FirstOrDefault(n => n.NotepadNo == notepadNo && (n.Account == account || n.IsShared == 1 && n.Account.Owner == account.Owner))
            ?? throw new StubError(404, "备忘录不存在");
    }

    public static void CheckNotepadText(string title, string contentText)
    {
        if (string.IsNullOrWhiteSpace(title) && string.IsNullOrWhiteSpace(contentText))
            throw new StubError(400, "标题和内容不能都为空");
        if (title != null && title.Trim().Length > 200)
            throw new StubError(400, "标题最多200个字");
    }

    /// <summary>
    /// The account's own tags among the numbers; others are left off (a copy of a memo shared
    /// with him carries its author's tag numbers).
    /// </summary>
    public List<long> OwnTagNos(Account account, List<long> tagNos) =>
        (tagNos ?? new List<long>()).Distinct().Where(no => NotepadTags.Any(t => t.Account == account && t.NotepadTagNo == no)).ToList();

    public NotepadInfo ToInfo(Notepad n) => new()
    {
        NotepadNo = n.NotepadNo,
        Title = n.Title,
        ContentText = n.ContentText,
        IsPinned = n.IsPinned,
        IsShared = n.IsShared,
        IsEdited = n.IsEdited,
        Tags = n.TagNos.Select(no => NotepadTags.First(t => t.NotepadTagNo == no)).Select(t => new NotepadTagInfo { NotepadTagNo = t.NotepadTagNo, TagName = t.TagName }).ToList(),
    };

    partial void SeedBusiness()
    {
        var enterprise = FindAccount("enterprise");
        var staff = FindAccount("staff");
        var zhang = new Customer { CustomerNo = NextNo(), Owner = enterprise, Name = "张三", Phone = "13800000001", CreateTime = Now() };
        var li = new Customer { CustomerNo = NextNo(), Owner = enterprise, Name = "李四", Phone = "13800000002", CreateTime = Now() };
        Customers.AddRange(new[] { zhang, li });
        AddEvent(enterprise, zhang, "开通咨询", 0, "客户询问开通流程");
        var renewal = AddEvent(staff, li, "续费提醒", 1, "已电话联系");
        ChangeEvent(enterprise, renewal, 2, "客户已续费");

        var work = new NotepadTag { NotepadTagNo = NextNo(), Account = enterprise, TagName = "工作" };
        NotepadTags.AddRange(new[] { work, new NotepadTag { NotepadTagNo = NextNo(), Account = staff, TagName = "待办" } });
        Notepads.Add(new Notepad { NotepadNo = NextNo(), Account = enterprise, Title = "客服话术", ContentText = "先问候，再确认客户需求。", IsShared = 1, TagNos = new List<long> { work.NotepadTagNo }, UpdateTime = Now() });
        Notepads.Add(new Notepad { NotepadNo = NextNo(), Account = enterprise, Title = "月底对账", ContentText = "核对本月充值与消费。", IsPinned = 1, UpdateTime = Now() });
        Notepads.Add(new Notepad { NotepadNo = NextNo(), Account = staff, Title = "回访名单", ContentText = "张三、李四", UpdateTime = Now() });
    }
}
