using System.Windows.Controls;

namespace telvolia.Views.Contents
{
    public partial class EnterpriseDomainView : UserControl
    {
        public EnterpriseDomainView()
        {
            InitializeComponent();
        }
    }
}
