using System.Windows.Controls;

namespace telvolia.Views.Contents
{
    public partial class BasicDeviceView : UserControl
    {
        public BasicDeviceView()
        {
            InitializeComponent();
        }
    }
}
