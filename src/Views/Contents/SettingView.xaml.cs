using System.Windows.Controls;

namespace telvolia.Views.Contents
{
    public partial class SettingView : UserControl
    {
        public SettingView()
        {
            InitializeComponent();
        }
    }
}
