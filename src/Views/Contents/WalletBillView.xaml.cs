using System.Windows.Controls;

namespace telvolia.Views.Contents
{
    public partial class WalletBillView : UserControl
    {
        public WalletBillView()
        {
            InitializeComponent();
        }
    }
}
