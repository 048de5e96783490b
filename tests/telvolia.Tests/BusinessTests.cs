/*
 * Tests the customer-event and notepad features of an enterprise that has the business feature
 * turned on. The helpers create the enterprise and a staff member and seed events straight into
 * Stub.State under its lock. The tests then call CustomerSrv and NotepadSrv while switching the
 * signed-in account with Stub.LoginAsync. They check what each role can see and change, how event
 * statuses and their log move, the export and import formats, and how tags and sharing behave.
 */
using ApiServer;
using ClosedXML.Excel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using telvolia.Constants;
using telvolia.Services;
using telvolia.Services.Models;
using Xunit;

namespace telvolia.Tests
{
    public class BusinessTests
    {
        /// <summary>A new enterprise with the business feature on, and one staff member of it; the enterprise is signed in.</summary>
        private static async Task<(Account Enterprise, Account Staff)> NewEnterpriseAsync()
        {
            var enterprise = await Stub.NewAccountAsync((int)UserRole.UserRole_Operator);
            var staff = Stub.NewStaff(enterprise);
            // The flags live on shared Stub.State objects, so they are set under the state lock.
            lock (Stub.State)
                enterprise.BusinessEnabled = staff.BusinessEnabled = true;
            return (enterprise, staff);
        }

        /// <summary>
        /// Seeds an event without going through CustomerSrv, attaching it to the customer that
        /// CustomerByPhone returns for the phone, with an empty remark.
        /// </summary>
        private static void AddEvent(Account account, string phone, string title, int status)
        {
            lock (Stub.State)
                Stub.State.AddEvent(account, Stub.State.CustomerByPhone(account, phone), title, status, "");
        }

        [Fact]
        public async Task EventOnCustomerFoundByPhoneIsListedUpdatedAndLogged()
        {
            var (enterprise, staff) = await NewEnterpriseAsync();
            AddEvent(enterprise, "13911112222", "首次联系", 0);
            // An unknown phone yields CustomerNo 0 rather than an exception.
            Assert.Equal(0, (await CustomerSrv.CustomerOverviewAsync("", "13900000000")).CustomerNo);

            // The staff member works on his enterprise's customer.
            await Stub.LoginAsync(staff.Username, "pass123");
            // The staff member finds, by phone, the customer the enterprise seeded, with its one
            // seeded event.
            var overview = await CustomerSrv.CustomerOverviewAsync("", "13911112222");
            Assert.Single(overview.Datas);
            await CustomerSrv.CustomerEventAddAsync(new CustomerEventAddReq { CustomerNo = overview.CustomerNo, Title = "回访", Remark = "约下周", Status = 1 });

            // Filtering by both phone and title matches only the new event and not the seeded one.
            var listed = await CustomerSrv.CustomerEventListAsync(new CustomerEventListReq { Phone = "13911112222", Title = "回访", PageIndex = 1, PageSize = 10 });
            var row = Assert.Single(listed.Datas);
            // At status 1 the event has no completion time yet.
            Assert.Null(row.CompleteTime);
            await CustomerSrv.CustomerEventUpdateAsync(new CustomerEventUpdateReq { EventNo = row.EventNo, Remark = "已完成回访", Status = 2 });

            await Stub.LoginAsync(enterprise.Username, "pass123");
            var today = DateTime.Today.ToString("yyyy-MM-dd");
            // Both bounds are today's date in yyyy-MM-dd form, so the range covers just today and
            // must include the completion set by the update above.
            var done = await CustomerSrv.CustomerEventListAsync(new CustomerEventListReq { Status = 2, CompleteStartDate = today, CompleteEndDate = today, PageIndex = 1, PageSize = 10 });
            var updated = Assert.Single(done.Datas);
            // The operator is the staff member who made the update, even though the enterprise is
            // the one listing it.
            Assert.Equal(("已完成回访", staff.Username), (updated.Remark, updated.Operator));
            Assert.NotNull(updated.CompleteTime);

            var log = await CustomerSrv.CustomerEventLogAsync(row.EventNo);
            // The log holds one entry per change made through the service, in order: the add at
            // status 1, then the update to status 2.
            Assert.Equal(new[] { 1, 2 }, log.Datas.Select(l => l.Status));
            Assert.All(log.Datas, l => Assert.Equal(staff.Username, l.Operator));
        }

        [Fact]
        public async Task ExportAnswersAWorkbookOfTheFilteredRows()
        {
            var (enterprise, _) = await NewEnterpriseAsync();
            // Two events are seeded so that the title filter in the export has one row to keep and
            // one to drop.
            AddEvent(enterprise, "13922220001", "续费", 3);
            AddEvent(enterprise, "13922220002", "咨询", 0);

            var bytes = await CustomerSrv.CustomerEventExportAsync(new CustomerEventExportReq { Title = "续费" });

            using var workbook = new XLWorkbook(new MemoryStream(bytes));
            var sheet = workbook.Worksheets.First();
            // Row 1 is the header, so last row 2 means exactly one data row passed the filter.
            Assert.Equal(2, sheet.LastRowUsed().RowNumber());
            Assert.Equal("手机号", sheet.Cell(1, 2).GetString());
            Assert.Equal("13922220001", sheet.Cell(2, 2).GetString());
            // The numeric status 3 is exported as text in column 4, not as the number.
            Assert.Equal("已拒绝", sheet.Cell(2, 4).GetString());
        }

        [Fact]
        public async Task ImportOfThreeNumbersAddsThreeEvents()
        {
            await NewEnterpriseAsync();
            // The import takes UTF-8 text with one phone per CRLF-separated line, sent as base64.
            string Encode(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

            // One bad line refuses the whole import with 400; the later total of 3 events shows
            // the valid number on the first line was not kept either.
            var bad = await Assert.ThrowsAsync<ApiException>(() => CustomerSrv.CustomerEventImportAsync(new CustomerEventImportReq { EventTitle = "活动通知", Base64Data = Encode("13933330001\r\nabc") }));
            Assert.Equal(400, bad.StatusCode);
            await CustomerSrv.CustomerEventImportAsync(new CustomerEventImportReq { EventTitle = "活动通知", Base64Data = Encode("13933330001\r\n13933330002\r\n13933330003") });

            var listed = await CustomerSrv.CustomerEventListAsync(new CustomerEventListReq { Title = "活动通知", PageIndex = 1, PageSize = 10 });
            Assert.Equal(3, listed.Total);
            Assert.All(listed.Datas, e => Assert.Equal(0, e.Status));
            // Filtering on the shared leading digits finds the three customers that the import
            // created for the new numbers.
            var customers = await CustomerSrv.CustomerListAsync(new CustomerListReq { Phone = "1393333", PageIndex = 1, PageSize = 10 });
            Assert.Equal(3, customers.Total);
        }

        [Fact]
        public async Task MemoWithATagIsFoundByItAndLosesItWhenTheTagIsDeleted()
        {
            await NewEnterpriseAsync();
            await NotepadSrv.NotepadTagAdd("客户");
            // The name is trimmed before the duplicate check, so " 客户 " collides with "客户" and is
            // refused with 409.
            Assert.Equal(409, (await Assert.ThrowsAsync<ApiException>(() => NotepadSrv.NotepadTagAdd(" 客户 "))).StatusCode);
            var tag = Assert.Single((await NotepadSrv.GetNotepadTagListAsync()).Datas);
            await NotepadSrv.NotepadAdd("报价", "下周发报价", 0, 0, 0, new List<long> { tag.NotepadTagNo });
            await NotepadSrv.NotepadAdd("杂项", "无标签", 0, 0, 0, new List<long>());

            // Listing with mode 3 and the tag number returns only the memo that carries the tag,
            // with the tag name attached.
            var byTag = await NotepadSrv.GetNotepadListAsync("", 3, tag.NotepadTagNo, 0, 1, 100);
            Assert.Equal("客户", Assert.Single(Assert.Single(byTag.Datas).Tags).TagName);

            // Deleting a tag takes it off memos but keeps the memos, as the lists below show.
            await NotepadSrv.NotepadTagDelete(tag.NotepadTagNo);
            Assert.Empty((await NotepadSrv.GetNotepadListAsync("", 3, tag.NotepadTagNo, 0, 1, 100)).Datas);
            var untagged = await NotepadSrv.GetNotepadListAsync("", 2, 0, 0, 1, 100);
            // Ordered by title so the assertion does not depend on the order the list returns.
            Assert.Equal(new[] { "报价", "杂项" }, untagged.Datas.Select(n => n.Title).OrderBy(t => t));
        }

        [Fact]
        public async Task MemoTheEnterpriseSharesIsListedForItsStaff()
        {
            var (enterprise, staff) = await NewEnterpriseAsync();
            // The fourth integer argument is 1 here, and the memo later reads back with IsShared
            // 1.
            await NotepadSrv.NotepadAdd("共享话术", "内容", 0, 1, 0, new List<long>());
            await NotepadSrv.NotepadAdd("私人", "内容", 0, 0, 0, new List<long>());
            // Filter value 2 returns one of the two memos, the one the staff member later sees as
            // shared.
            var mine = Assert.Single((await NotepadSrv.GetNotepadListAsync("", 0, 0, 2, 1, 100)).Datas);

            await Stub.LoginAsync(staff.Username, "pass123");
            var shared = Assert.Single((await NotepadSrv.GetNotepadListAsync("", 0, 0, 1, 1, 100)).Datas);
            Assert.Equal(mine.NotepadNo, shared.NotepadNo);
            // Filter value 0 is empty for the staff member, who has no memos of their own.
            Assert.Empty((await NotepadSrv.GetNotepadListAsync("", 0, 0, 0, 1, 100)).Datas);
            // Shared without leave to edit: the staff member may neither edit nor delete it.
            Assert.Equal(403, (await Assert.ThrowsAsync<ApiException>(() => NotepadSrv.NotepadUpdate(shared.NotepadNo, "改", "改", 0, null, null, new List<long>()))).StatusCode);
            Assert.Equal(403, (await Assert.ThrowsAsync<ApiException>(() => NotepadSrv.NotepadDelete(shared.NotepadNo))).StatusCode);

            await Stub.LoginAsync(enterprise.Username, "pass123");
            // The enterprise saves the memo again with 1 for both nullable arguments, after which
            // the staff member's edit succeeds.
            await NotepadSrv.NotepadUpdate(mine.NotepadNo, mine.Title, mine.ContentText, 0, 1, 1, new List<long>());
            await Stub.LoginAsync(staff.Username, "pass123");
            // The staff member passes null for the two nullable arguments and 1 for the pin value.
            await NotepadSrv.NotepadUpdate(shared.NotepadNo, "共享话术", "员工补充", 1, null, null, new List<long>());
            var edited = Assert.Single((await NotepadSrv.GetNotepadListAsync("", 0, 0, 1, 1, 100)).Datas);
            // The content change takes effect, IsShared stays 1, and IsPinned still reads 0
            // despite the 1 the staff member passed.
            Assert.Equal(("员工补充", 0, 1), (edited.ContentText, edited.IsPinned, edited.IsShared));
        }
    }
}
