using System.ComponentModel;
using System.Windows;

using Norrano.Hardware.Storage.Controller.RAID.Workers;

using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

namespace MelleMex.MetroDialog
{
    /// <summary>
    /// Scans the RAID cards while it is shown, then raises OperationCompleted with the worker's
    /// RunWorkerCompletedEventArgs as OriginalSource.
    /// </summary>
    public partial class ScanRAIDCardDialog : BaseMetroDialog
    {
        public static readonly RoutedEvent OperationCompletedEvent = EventManager.RegisterRoutedEvent(
            "OperationCompleted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ScanRAIDCardDialog));

        public ScanRAIDCardDialog(MetroWindow parentWindow)
            : base(parentWindow, null)
        {
            InitializeComponent();

            this.Loaded += ScanRAIDCardDialog_Loaded;
        }

        public event RoutedEventHandler OperationCompleted
        {
            add { AddHandler(OperationCompletedEvent, value); }
            remove { RemoveHandler(OperationCompletedEvent, value); }
        }

        private void ScanRAIDCardDialog_Loaded(object sender, RoutedEventArgs e)
        {
            ScanRAIDCardBackgroundWorker scanWorker = new ScanRAIDCardBackgroundWorker();

            // Loaded can fire again when the dialog is added to the tree again, so the handler
            // removes itself to keep it to one scan a dialog.
            this.Loaded -= ScanRAIDCardDialog_Loaded;
            scanWorker.RunWorkerCompleted += ScanWorker_RunWorkerCompleted;
            scanWorker.RunWorkerAsync();
        }

        private void ScanWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // BackgroundWorker raises RunWorkerCompleted on the thread that called RunWorkerAsync,
            // here the UI thread from Loaded, so RaiseEvent runs on the dialog's own thread;
            // listeners read Result or Error from the args it carries.
            RaiseEvent(new RoutedEventArgs(OperationCompletedEvent, e));
        }
    }
}
