using System.Windows.Controls;

namespace telvolia.Views.Contents
{
    public partial class MonitorView : UserControl
    {
        public MonitorView()
        {
            InitializeComponent();
        }
    }
}
