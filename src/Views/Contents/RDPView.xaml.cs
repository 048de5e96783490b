using telvolia.Constants;
using System;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace telvolia.Views.Contents
{
    public partial class RDPView : UserControl, IMenuChangeSource
    {
        public event Action<MenuType> MenuChanged;

        public event Action<RDPView, bool> FullscreenChanged;

        public string MachineId { get; }

        public bool IsFullscreen { get; private set; }

        public RDPView(string machineId)
        {
            InitializeComponent();
            MachineId = machineId;
        }

        public Task ConnectSelectedAsync() => Task.CompletedTask;

        public void DisconnectSilently() { }

        public void ToggleFullscreenFromHost() { }

        public void ExitFullscreenIfNeeded() { }

        public void ExitFullscreenFromHost() { }
    }
}
