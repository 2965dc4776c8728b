using System;
using System.Windows;

using MahApps.Metro.Controls;

namespace MelleMex
{
    /// <summary>
    /// Shown when the scanned cards' controller addresses clash. The main window stays disabled,
    /// so closing this guide ends the program.
    /// </summary>
    public partial class RAIDDIPSwitchHowToWindow : MetroWindow
    {
        public RAIDDIPSwitchHowToWindow()
        {
            InitializeComponent();

            this.Closed += RAIDDIPSwitchHowToWindow_Closed;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void RAIDDIPSwitchHowToWindow_Closed(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }
    }
}
