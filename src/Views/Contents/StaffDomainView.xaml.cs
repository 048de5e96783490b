using System.Windows.Controls;

namespace telvolia.Views.Contents
{
    public partial class StaffDomainView : UserControl
    {
        public StaffDomainView()
        {
            InitializeComponent();
        }
    }
}
