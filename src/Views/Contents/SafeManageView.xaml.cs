using System.Windows.Controls;

namespace telvolia.Views.Contents
{
    public partial class SafeManageView : UserControl
    {
        public SafeManageView()
        {
            InitializeComponent();
        }
    }
}
