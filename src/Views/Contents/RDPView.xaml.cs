using telvolia.Constants;
using telvolia.Helper;
using telvolia.Properties;
using telvolia.Services;
using telvolia.Services.Models;
using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace telvolia.Views.Contents
{
    /// <summary>
    /// One remote desktop session: hosts the Remote Desktop client control for one machine.
    /// MainView keeps one per machine and moves it between its tabs and detached windows, so
    /// there is deliberately no Unloaded handler: leaving a parent must not end the session.
    /// </summary>
    public partial class RDPView : UserControl, IMenuChangeSource
    {
        public event Action<MenuType> MenuChanged;

        public event Action<RDPView, bool> FullscreenChanged;

        public string MachineId { get; }

        public bool IsFullscreen { get; private set; }

        /// <summary>
        /// Set while the access data is fetched, so a tab switch during the call starts no second
        /// connection.
        /// </summary>
        private bool _connecting;

        public RDPView(string machineId)
        {
            InitializeComponent();
            MachineId = machineId;
            Client.Connected += (_, _) => RdpConnState.MarkConnected(MachineId);
            Client.Disconnected += Client_Disconnected;
        }

        /// <summary>
        /// MainView calls this on every tab switch and awaits it without a try, so it does nothing
        /// when connected and shows any failure itself, then goes back to the device list.
        /// </summary>
        public async Task ConnectSelectedAsync()
        {
            if (Client.IsConnected || _connecting)
                return;
            _connecting = true;
            try
            {
                // MachineAccessAsync reads the machine id from the settings.
                Settings.Default.RDPMachineId = MachineId;
                var access = await MachineSrv.MachineAccessAsync();
                Client.Server = access.MachineIp;
                Client.Port = access.MachinePort;
                Client.UserName = access.MachineUsername;
                Client.Password = access.MachinePassword;
                Client.Connect();
            }
            catch (ApiException ex)
            {
                DialogHelper.Warning(ErrorHandling.ApiMessage(ex.StatusCode));
                MenuChanged?.Invoke(MenuType.MyDevices);
            }
            catch
            {
                DialogHelper.Error("系统异常");
                MenuChanged?.Invoke(MenuType.MyDevices);
            }
            finally
            {
                _connecting = false;
            }
        }

        public void DisconnectSilently()
        {
            Client.Disconnect();
        }

        private void Client_Disconnected(object sender, EventArgs e)
        {
            RdpConnState.MarkDisconnected(MachineId);
            // The client leaves fullscreen with the session.
            SetFullscreen(false);
        }

        /// <summary>
        /// Sets the client's fullscreen state and tells MainView on every change. Fullscreen needs
        /// a session.
        /// </summary>
        private void SetFullscreen(bool fullscreen)
        {
            if (fullscreen && !Client.IsConnected)
                return;
            Client.IsFullscreen = fullscreen;
            if (IsFullscreen == fullscreen)
                return;
            IsFullscreen = fullscreen;
            FullscreenChanged?.Invoke(this, fullscreen);
        }

        public void ToggleFullscreenFromHost() => SetFullscreen(!IsFullscreen);

        public void ExitFullscreenIfNeeded()
        {
            if (IsFullscreen)
                SetFullscreen(false);
        }

        public void ExitFullscreenFromHost() => SetFullscreen(false);
    }
}
