/*
 * Tests the notification service: two notices are added straight to Stub.State, then the list is
 * read with and without a type filter, one notice is marked read, and finally all are marked read.
 */
using System.Linq;
using System.Threading.Tasks;
using telvolia.Constants;
using telvolia.Services;
using telvolia.Services.Models;
using Xunit;

namespace telvolia.Tests
{
    public class NotificationTests
    {
        [Fact]
        public async Task ReadOneThenReadAll()
        {
            var account = await Stub.NewAccountAsync();
            // Notices are added to the shared state under its lock.
            lock (Stub.State)
            {
                Stub.State.Notify(account, NotificationType.System, "欢迎", "欢迎使用云桌面");
                Stub.State.Notify(account, NotificationType.Order, "订单", "购买成功");
            }

            var all = await NotificationSrv.GetNotificationListAsync(NotificationType.All, 1, 10);
            // The newest notice comes first, so the later order notice leads.
            Assert.Equal(new[] { "订单", "欢迎" }, all.Datas.Select(n => n.Title));
            var orders = await NotificationSrv.GetNotificationListAsync(NotificationType.Order, 1, 10);
            var order = Assert.Single(orders.Datas);

            await NotificationSrv.NotificatonReadAsync(order.NotificationNo);
            all = await NotificationSrv.GetNotificationListAsync(NotificationType.All, 1, 10);
            // Only the order notice, first in the list, is read; the welcome notice is still
            // unread.
            Assert.Equal(new[] { true, false }, all.Datas.Select(n => n.IsRead));

            await NotificationSrv.NotificationReadAllAsync();
            all = await NotificationSrv.GetNotificationListAsync(NotificationType.All, 1, 10);
            // Read-all marks every notice read, including the one that was still unread.
            Assert.All(all.Datas, n => Assert.True(n.IsRead));
        }
    }
}
