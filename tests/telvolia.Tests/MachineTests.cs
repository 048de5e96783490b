/*
 * Tests the machine service: searching and paging the list, and shutdown, reboot and terminate
 * commands on single machines and batches. It also covers buying and renewing against the account
 * balance, assigning a machine to staff, and remote access to the machine stored in
 * Settings.Default.RDPMachineId. Machines are created through Stub.AddMachine and read back
 * through GetMyMachinesAsync as the signed-in account. Each refusal is checked by its HTTP status
 * code: 402, 403, 404 or 409.
 */
using ApiServer;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using telvolia.Constants;
using telvolia.Properties;
using telvolia.Services;
using telvolia.Services.Models;
using Xunit;

namespace telvolia.Tests
{
    public class MachineTests
    {
        /// <summary>
        /// Reads a machine's status from the signed-in account's list; Single throws if that
        /// account cannot see the machine.
        /// </summary>
        private static async Task<int> StatusOf(Machine machine) =>
            (await MachineSrv.GetMyMachinesAsync()).Datas.Single(m => m.MachineId == machine.MachineId).Status;

        [Fact]
        public async Task ListSearchesAndPages()
        {
            var account = await Stub.NewAccountAsync();
            for (var i = 1; i <= 3; i++)
                Stub.AddMachine(account, "办公机-" + i, 10);
            Stub.AddMachine(account, "测试机", 10);

            // Three machine names match the search, so with two per page the second page holds
            // just the third.
            var page = await MachineSrv.GetMyMachinesAsync(new MachineListReq { SearchText = "办公", PageIndex = 2, PageSize = 2 });
            Assert.Equal(3, page.Total);
            Assert.StartsWith("办公机-", page.Datas.Single().MachineName);
        }

        [Fact]
        public async Task CommandsMoveTheStatusAndABatchRunsOnAllOrNone()
        {
            var account = await Stub.NewAccountAsync((int)UserRole.UserRole_Operator);
            var first = Stub.AddMachine(account, "一号", 10);
            var second = Stub.AddMachine(account, "二号", 10);

            await MachineSrv.MachineShutdownAsync(first.MachineId);
            Assert.Equal((int)MachineStatus.Closed, await StatusOf(first));

            // The closed machine refuses a second shutdown, so the batch leaves the other one running.
            var ex = await Assert.ThrowsAsync<ApiException>(() => MachineSrv.MachineShutdownBatchAsync(new List<string> { second.MachineId, first.MachineId }));
            // The batch is refused as a whole with 409, and the running machine is left as it was.
            Assert.Equal(409, ex.StatusCode);
            Assert.Equal((int)MachineStatus.Running, await StatusOf(second));

            // Terminate accepts both the closed and the running machine.
            await MachineSrv.MachineTerminateBatchAsync(new List<string> { first.MachineId, second.MachineId });
            Assert.Equal((int)MachineStatus.Terminated, await StatusOf(first));
            Assert.Equal((int)MachineStatus.Terminated, await StatusOf(second));
            // A terminated machine cannot be rebooted: 409, where an expired machine gets 403
            // below.
            ex = await Assert.ThrowsAsync<ApiException>(() => MachineSrv.MachineRebootAsync(first.MachineId));
            Assert.Equal(409, ex.StatusCode);
        }

        [Fact]
        public async Task BuyingNeedsTheBalanceAndShowsInTheConsumeLog()
        {
            await Stub.NewAccountAsync();
            var option = (await MachineSrv.MachinePveMenuAsync()).Datas[0];
            // Quarter payment charges three monthly prices, as the balance and consume log show
            // below.
            var req = new MachineBuyReq { PveNo = option.PveNo, PaymentType = (int)PaymentType.Quarter };

            var ex = await Assert.ThrowsAsync<ApiException>(() => MachineSrv.MachineBuyAsync(req));
            // At zero balance the purchase is refused with 402 and no machine is created.
            Assert.Equal(402, ex.StatusCode);
            Assert.Equal(0, (await MachineSrv.GetMyMachinesAsync()).Total);

            await Stub.PayAsync(500);
            await MachineSrv.MachineBuyAsync(req);
            // Worked: starting from 500, the balance drops by three times the monthly price of the
            // chosen option.
            Assert.Equal(500 - 3 * option.MonthPrice, Settings.Default.Balance);
            // A newly bought machine starts in the Configuring state.
            Assert.Equal((int)MachineStatus.Configuring, (await MachineSrv.GetMyMachinesAsync()).Datas.Single().Status);
            var consume = await LogSrv.GetConsumeLogAsync("", 1, 10);
            Assert.Equal((int)TradeType.BuyMachine, consume.Datas.Single().TradeType);
            Assert.Equal(3 * option.MonthPrice, consume.Datas.Single().Amount);
        }

        [Fact]
        public async Task AnExpiredMachineIsRefusedUntilRenewed()
        {
            var account = await Stub.NewAccountAsync();
            var machine = Stub.AddMachine(account, "过期机", -1);
            Assert.Equal((int)MachineStatus.Expired, await StatusOf(machine));

            var ex = await Assert.ThrowsAsync<ApiException>(() => MachineSrv.MachineRebootAsync(machine.MachineId));
            // An expired machine refuses commands with 403.
            Assert.Equal(403, ex.StatusCode);
            ex = await Assert.ThrowsAsync<ApiException>(() => MachineSrv.MachineRenewalAsync(machine.MachineId));
            // Renewal needs balance, so at zero it is refused with 402.
            Assert.Equal(402, ex.StatusCode);

            await Stub.PayAsync(100);
            await MachineSrv.MachineRenewalAsync(machine.MachineId);
            // After a paid renewal the expired machine reads Running again and accepts a reboot.
            Assert.Equal((int)MachineStatus.Running, await StatusOf(machine));
            await MachineSrv.MachineRebootAsync(machine.MachineId);
            Assert.Equal((int)MachineStatus.Rebooting, await StatusOf(machine));
        }

        [Fact]
        public async Task AnAssignedMachineAppearsInTheStaffList()
        {
            var enterprise = await Stub.NewAccountAsync((int)UserRole.UserRole_Operator);
            var staff = Stub.NewStaff(enterprise);
            var machine = Stub.AddMachine(enterprise, "客服机", 10);
            // A second, unassigned machine checks that the staff member sees only the one assigned
            // to them.
            Stub.AddMachine(enterprise, "财务机", 10);

            var choices = await MachineSrv.MachineEmployeeAsync(machine.MachineId);
            // The staff member is the enterprise's only one, so they are the single choice
            // offered.
            Assert.Equal(staff.MemberNo, choices.Datas.Single().MemberNo);
            await MachineSrv.MachineEmployeeAssignToAsync(machine.MachineId, new List<long> { staff.MemberNo });
            Assert.Equal(staff.MemberNo, (await MachineSrv.MachineEmployeeAllocatedAsync(machine.MachineId)).Datas.Single().MemberNo);

            await Stub.LoginAsync(staff.Username, "pass123");
            Assert.Equal(machine.MachineId, (await MachineSrv.GetMyMachinesAsync()).Datas.Single().MachineId);
            // An assigned staff member can see the machine but is refused the shutdown with 403.
            var ex = await Assert.ThrowsAsync<ApiException>(() => MachineSrv.MachineShutdownAsync(machine.MachineId));
            Assert.Equal(403, ex.StatusCode);
        }

        [Fact]
        public async Task AccessAnswersThePlainPasswordOfTheStoredMachineAndRefusesOthers()
        {
            var account = await Stub.NewAccountAsync();
            var machine = Stub.AddMachine(account, "远程机", 10);
            var expired = Stub.AddMachine(account, "过期机", -1);
            // The password is set through the service, and access below must return it as plain
            // text.
            await MachineSrv.MachinePasswordAsync(machine.MachineId, "Remote#2026");

            // MachineAccessAsync takes no argument; it reads the target machine from this setting.
            Settings.Default.RDPMachineId = machine.MachineId;
            var access = await MachineSrv.MachineAccessAsync();
            Assert.Equal("Remote#2026", access.MachinePassword);
            Assert.Equal(machine.MachineIp, access.MachineIp);
            // A successful access puts the machine in the recent list.
            Assert.Equal(machine.MachineId, (await MachineSrv.MachineRecentAsync()).Datas.Single().MachineId);

            Settings.Default.RDPMachineId = expired.MachineId;
            var ex = await Assert.ThrowsAsync<ApiException>(() => MachineSrv.MachineAccessAsync());
            Assert.Equal(403, ex.StatusCode);
            // A machine owned by the account named "basic" belongs to someone else, so access is
            // refused with 404 rather than 403.
            Settings.Default.RDPMachineId = Stub.State.Machines.First(m => m.Owner.Username == "basic").MachineId;
            ex = await Assert.ThrowsAsync<ApiException>(() => MachineSrv.MachineAccessAsync());
            Assert.Equal(404, ex.StatusCode);
        }
    }
}
