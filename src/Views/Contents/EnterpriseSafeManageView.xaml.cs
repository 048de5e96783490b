using System.Windows.Controls;

namespace telvolia.Views.Contents
{
    public partial class EnterpriseSafeManageView : UserControl
    {
        public EnterpriseSafeManageView()
        {
            InitializeComponent();
        }
    }
}
