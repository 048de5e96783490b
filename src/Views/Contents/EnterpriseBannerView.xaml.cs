using System.Windows.Controls;

namespace telvolia.Views.Contents
{
    public partial class EnterpriseBannerView : UserControl
    {
        public EnterpriseBannerView()
        {
            InitializeComponent();
        }
    }
}
