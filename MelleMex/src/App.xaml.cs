using System;
using System.IO;
using System.Windows;

using MahApps.Metro;

namespace MelleMex
{
    /// <summary>
    /// Interaction logic for App.xaml: the program starts with MainWindow, in the orange accent and
    /// the black theme that MainWindow takes as its starting skin, over the stand-in tools.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // The diskpart stand-in is built beside the program (mnv_cli.exe is looked for there
            // already); a setting already made wins.
            Environment.SetEnvironmentVariable("NORRANO_DISKPART", Environment.GetEnvironmentVariable("NORRANO_DISKPART") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "diskpart.exe"));
            ThemeManager.ChangeAppStyle(this, ThemeManager.GetAccent("Orange"), ThemeManager.GetAppTheme("BlackTheme"));

            base.OnStartup(e);
        }
    }
}
