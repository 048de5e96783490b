using System.Windows.Controls;

namespace telvolia.Views.Contents
{
    public partial class EnterpriseSettingView : UserControl
    {
        public EnterpriseSettingView()
        {
            InitializeComponent();
        }
    }
}
