using System.Windows.Controls;

namespace telvolia.Views.Contents
{
    public partial class StaffDeviceView : UserControl
    {
        public StaffDeviceView()
        {
            InitializeComponent();
        }
    }
}
