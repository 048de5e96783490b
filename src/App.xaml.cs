using System.Windows;

namespace telvolia
{
    public partial class App : Application
    {
    }
}
