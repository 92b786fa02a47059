using System.Windows;

namespace Tes {
    /// <summary>
    /// Starts the program; StartupUri in App.xaml opens MainWindow.
    /// </summary>
    public partial class App : Application {
    }
}
