using System.Windows;

using MahApps.Metro;

namespace MelleMex
{
    /// <summary>
    /// Interaction logic for App.xaml: the program starts with MainWindow, in the orange accent and
    /// the black theme that MainWindow takes as its starting skin.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            ThemeManager.ChangeAppStyle(this, ThemeManager.GetAccent("Orange"), ThemeManager.GetAppTheme("BlackTheme"));

            base.OnStartup(e);
        }
    }
}
