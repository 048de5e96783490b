/*
 * Lists the machines a staff member can open and the recently connected ones, and hands a chosen
 * machine to the RDP page. LoadAsync fetches both lists on first load and again on each search. A
 * connect request switches the menu only when BasicDeviceView.PrepareRdp accepts the machine.
 */
using telvolia.Constants;
using telvolia.Helper;
using telvolia.Services;
using telvolia.Services.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace telvolia.Views.Contents
{
    /// <summary>
    /// 员工的设备：分配给自己的机器、搜索、最近连接和连接
    /// </summary>
    public partial class StaffDeviceView : UserControl, IMenuChangeSource
    {
        public event Action<MenuType> MenuChanged;

        public StaffDeviceView()
        {
            InitializeComponent();
            Loaded += StaffDeviceView_Loaded;
        }

        private async void StaffDeviceView_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= StaffDeviceView_Loaded;
            await LoadAsync();
        }

        private async Task LoadAsync()
        {
            // Only the first page of at most 100 machines is requested, filtered by the trimmed
            // search text; an empty box sends an empty filter.
            try
            {
                // The server answers a staff member only the machines assigned to him.
                var resp = await MachineSrv.GetMyMachinesAsync(new MachineListReq
                {
                    SearchText = (TxtSearch.Text ?? "").Trim(),
                    PageIndex = 1,
                    PageSize = 100,
                });
                MachineGrid.ItemsSource = resp?.Datas ?? new List<MachineInfo>();

                // The recent list is fetched after the main one, so if the first call throws, it
                // is left as it was.
                var recent = await MachineSrv.MachineRecentAsync();
                RecentList.ItemsSource = recent?.Datas ?? new List<MachineInfo>();
            }
            catch (ApiException ex)
            {
                DialogHelper.Warning(ErrorHandling.ApiMessage(ex.StatusCode));
            }
            catch
            {
                DialogHelper.Error("系统异常");
            }
        }

        private async void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            await LoadAsync();
        }

        private async void TxtSearch_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter starts a search; every other key goes through to the text box untouched.
            if (e.Key != Key.Return) return;
            await LoadAsync();
        }

        private void Connect(MachineInfo machine)
        {
            // The menu switches to the RDP page only when PrepareRdp returns true.
            if (BasicDeviceView.PrepareRdp(machine))
                MenuChanged?.Invoke(MenuType.RDP);
        }

        private void BtnConnect_Click(object sender, RoutedEventArgs e)
        {
            if (MachineGrid.SelectedItem is MachineInfo machine)
                Connect(machine);
            else
                DialogHelper.Warning("请先选择机器");
        }

        private void BtnConnectRecent_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is MachineInfo machine)
                Connect(machine);
        }
    }
}
