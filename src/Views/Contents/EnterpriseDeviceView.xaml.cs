using System.Windows.Controls;

namespace telvolia.Views.Contents
{
    public partial class EnterpriseDeviceView : UserControl
    {
        public EnterpriseDeviceView()
        {
            InitializeComponent();
        }
    }
}
