/*
 * Lets the user turn the drives of a bound RAID card into a striped array. InitializeDevice(card)
 * stores the card in m_raidCardManager and sets the create button from the drive count and the
 * card's Configuration feature. The click handler and the worker starter read that field and
 * return early while it is null. A click checks the drives for the operating system disk, then
 * shows either a refusal dialog or a confirmation dialog. Only an affirmative answer shows the
 * progress bar, raises DoWorkBegining and runs CreateArrayBackgroundWorker, whose completion
 * raises DoWorkCompleted, hides the bar and reports any error in a dialog.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

using Norrano.Hardware.Storage.Controller.RAID;
using Norrano.Hardware.Storage.Controller.RAID.Workers;
using Norrano.Hardware.Storage.Controller.RAID.Metadata.WinApp;
using Norrano.Hardware.Storage.Controller.RAID.EnvironmentController;
using Norrano.Hardware.Storage.Controller;

using MahApps.Metro.Controls.Dialogs;
using MelleMex.Utilities;
using MahApps.Metro.Controls;

namespace MelleMex.Features
{
    /// <summary>
    /// RAIDConfigurationPanel.xaml 的互動邏輯
    /// </summary>
    public partial class RAIDConfigurationPanel : UserControl
    {
        /// <summary>
        /// Guards the swap of the bound card inside InitializeDevice; it is created once in the
        /// constructor and never replaced, so every call locks the same object.
        /// </summary>
        private object m_raidCardObjectLocker;

        /// <summary>
        /// Null until InitializeDevice(card) succeeds; the no-argument InitializeDevice does not
        /// clear it.
        /// </summary>
        private RAIDCardBase m_raidCardManager;

        #region Constructor
        public RAIDConfigurationPanel()
        {
            InitializeComponent();

            // The Loaded handler reads this flag so that it applies the preferences only on the
            // first load, even if the panel is removed and added to the tree again.
            this.HasLoaded = false;
            
            this.UserControlPreferences = new UCConfigPreferences();
            // The PCIe line defaults to hidden; a caller can change PCIeSummaryFlag after
            // construction, and the change counts as long as it is made before the first Loaded
            // event, which is where the flag is read.
            this.UserControlPreferences.PCIeSummaryFlag = APPBrowsableStates.Never;

            this.m_raidCardObjectLocker = new object();
            this.m_raidCardManager = null;
                      
            // Loaded is hooked here rather than acted on in the constructor because the
            // preferences may still change between construction and load.
            this.Loaded += new RoutedEventHandler(RAIDConfigurationPanel_Loaded);
            return;
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Bubbles up the element tree so that a parent can react, for example by blocking other
        /// work while an array is being created.
        /// </summary>
        public static readonly RoutedEvent DoWorkBeginingEvent = EventManager.RegisterRoutedEvent(
            "DoWorkBegining", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RAIDConfigurationPanel));

        public event RoutedEventHandler DoWorkBegining
        {
            add
            {
                AddHandler(RAIDConfigurationPanel.DoWorkBeginingEvent, value);
            }
            remove
            {
                RemoveHandler(RAIDConfigurationPanel.DoWorkBeginingEvent, value);
            }
        }

        /// <summary>
        /// Raised once for each worker run when it ends, whether it failed, was cancelled or
        /// finished normally, so a parent that counted DoWorkBegining can balance it here.
        /// </summary>
        public static readonly RoutedEvent DoWorkCompletedEvent = EventManager.RegisterRoutedEvent(
           "DoWorkCompleted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RAIDConfigurationPanel));

        public event RoutedEventHandler DoWorkCompleted
        {
            add
            {
                AddHandler(RAIDConfigurationPanel.DoWorkCompletedEvent, value);
            }
            remove
            {
                RemoveHandler(RAIDConfigurationPanel.DoWorkCompletedEvent, value);
            }
        }
        #endregion

        #region Properties
        public bool HasLoaded { get; set; }
        public UCConfigPreferences UserControlPreferences { get; set; }
        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Returns false only for a null card, leaving the panel unchanged; otherwise it returns
        /// true. Rebinding the same card (by Equals) returns true before the lock, so the child
        /// group box, the button state and the PCIe text are not set up again.
        /// </summary>
        public bool InitializeDevice(RAIDCardBase targetRAIDCard)
        {
            bool bSuccess = false;
            string strPCIeInfoText = string.Empty;

            if (null == targetRAIDCard)
            {
                return bSuccess;
            }

            // A card is bound, so the layout that the no-card overload disabled is enabled again.
            this.layoutRootGrid.IsEnabled = true;

            // The layout is enabled again before this check, so even a rebind of the same card
            // undoes an earlier no-card call.
            if (null != this.m_raidCardManager)
            {
                if (true == this.m_raidCardManager.Equals(targetRAIDCard))
                {
                    bSuccess = true;
                    return bSuccess;
                }
            }

            // Binding the field, setting up the child group box, the button and the PCIe text
            // happen together under the lock, so another caller holding the same lock sees them
            // change as one step.
            lock (this.m_raidCardObjectLocker)
            {
                bSuccess = true;

                ///////////////////////////////////////////////////////////////////////
                // Device Initial：
                ///////////////////////////////////////////////////////////////////////

                this.m_raidCardManager = targetRAIDCard;
                // The M.2 property group box is bound to the same card, so both show one device.
                this.ucM2SSDPropertyGroupBox.InitializeDevice(targetRAIDCard);

                // Button rule, traced: one existing drive gives a disabled button whatever the
                // features; two drives with the Configuration flag enable it; two drives without
                // the flag disable it.
                if (RAIDCardBase.ToDiskDriveExistCount(targetRAIDCard.PhysicalDriveNumbers) < 2)
                {
                    // 至少需兩碟
                    this.createRAID0Button.IsEnabled = false;
                }
                else if (true == targetRAIDCard.Features.HasFlag(RAIDCardFeatureTypes.Configuration))
                {
                    this.createRAID0Button.IsEnabled = true;
                }
                else
                {
                    this.createRAID0Button.IsEnabled = false;
                }

                // PCIeInfo.Value.Device & SlaveAddress
                strPCIeInfoText = string.Format("{0}#{1:X2}",
                            targetRAIDCard.PCIeInfo.Title,
                            targetRAIDCard.EnvironmentControllerInfo.SlaveAddress);

                // Shows the PCIe title, a '#', then the slave address as two upper-case hex
                // digits; an address of 10 appears as "Title#0A".
                this.pcieInfoTextBlock.Text = strPCIeInfoText;
            }

            return bSuccess;
        }

        /// <summary>
        /// Used when no card is available: it greys out the whole layout and always returns true.
        /// The bound card stays in m_raidCardManager.
        /// </summary>
        public bool InitializeDevice()
        {
            bool bSuccess = true;

            if (true == this.layoutRootGrid.IsEnabled)
            {
                this.layoutRootGrid.IsEnabled = false;
            }

            return bSuccess;
        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Call After DoWork has started.
        /// </summary>
        protected void RaiseDoWorkBeginingEvent()
        {
            // RaiseEvent starts the bubble at this control, so handlers on the panel itself run
            // before those on its ancestors.
            RoutedEventArgs e = new RoutedEventArgs(RAIDConfigurationPanel.DoWorkBeginingEvent);
            this.RaiseEvent(e);
        }

        /// <summary>
        /// Call After DoWork has completed.
        /// </summary>
        protected void RaiseDoWorkCompletedEvent()
        {
            RoutedEventArgs e = new RoutedEventArgs(RAIDConfigurationPanel.DoWorkCompletedEvent);
            this.RaiseEvent(e);
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps the bar's layout space, so the panel does not jump
        /// when it appears. The button is set to the opposite of the busy flag, which overrides the
        /// state InitializeDevice chose.
        /// </summary>
        private void ShowContinuousProgressBar(bool bShowBusyIndicator)
        {
            // -----------------------------------------------------
            // 設定不必用到的控制項目，勿顯示....
            // -----------------------------------------------------
            this.IndicatorProgressBar.Visibility = (true == bShowBusyIndicator ? Visibility.Visible : Visibility.Hidden);
            this.createRAID0Button.IsEnabled = !bShowBusyIndicator;
        }

        /// <summary>
        /// True only for Visible; Hidden and Collapsed both give false.
        /// </summary>
        private bool CheckContinuousProgressBarVisible()
        {
            bool bTrue = false;

            if (Visibility.Visible == this.IndicatorProgressBar.Visibility)
            {
                bTrue = true;
            }

            return bTrue;
        }
        #endregion Private Methods

        #region Control Event Handlers

        /// <summary>
        /// Applies PCIeSummaryFlag once; later Loaded events leave the text block as it is.
        /// </summary>
        private void RAIDConfigurationPanel_Loaded(object sender, RoutedEventArgs e)
        {
            if (false == this.HasLoaded)
            {
                this.HasLoaded = true;

                // Always and Advanced show the line; Never, and any value outside the enum,
                // collapse it.
                switch (this.UserControlPreferences.PCIeSummaryFlag)
                {
                    case APPBrowsableStates.Always:
                    // The PCIe line is visible in both browsable states. Never, and any unknown
                    // value, collapse it so that it takes no space.
                    case APPBrowsableStates.Advanced:
                        {
                            this.pcieInfoTextBlock.Visibility = Visibility.Visible;
                        }
                        break;
                    case APPBrowsableStates.Never:
                    default:
                        {
                            this.pcieInfoTextBlock.Visibility = Visibility.Collapsed;
                        }
                        break;
                }                               
            }                    

            return;
        }

        #region RAID Configuration
        /// <summary>
        /// Reacts only when the sender is a Button, because that button is the one it disables when
        /// no card is bound.
        /// </summary>
        private void CreateRAID0Button_Click(object sender, RoutedEventArgs e)
        {
            Button objControl = null;
            bool  bHasOperatingSystemDisk = false;

            objControl = (sender as Button);
            if (null == objControl)
            {
                return;
            }

            // With no card bound there is nothing to configure, so the clicked button is turned
            // off and no dialog appears.
            if (null == this.m_raidCardManager)
            {
                objControl.IsEnabled = false;
                return;
            }

            // The loop stops at the first drive that holds the operating system. If the card has
            // no drives, bHasOperatingSystemDisk stays false and the confirmation dialog is shown.
            for (int index = 0; index < this.m_raidCardManager.PhysicalDriveNumbers.Count; index++)
            {
                // Each entry in PhysicalDriveNumbers is checked in order. With drives 1, 2 and 3,
                // where 2 holds the system, the check stops at 2 and drive 3 is not examined.
                bHasOperatingSystemDisk = DiskDriveInfo.IsOperatingSystemDisk(this.m_raidCardManager.PhysicalDriveNumbers[index]);
                if (true == bHasOperatingSystemDisk)
                {
                    break;
                }
            }

            // Creating the array would destroy the running system, so the user only gets an
            // explanation and nothing starts.
            if (true == bHasOperatingSystemDisk)
            {
                this.ShowNotAllowMessageDialog();
                return;
            }

            // The dialog method is async void, so this handler returns at once and the worker
            // starts later, after the user answers.
            this.ShowAndStartCreateArrayBackgroundWorkerMessageDialog();
            return;
        }

        /// <summary>
        /// Returns without raising any event when no card is bound, so DoWorkBegining and
        /// DoWorkCompleted are only raised as a pair.
        /// </summary>
        private void StartCreateArrayBackgroundWorker(RAIDLevels newRAIDLevel)
        {
            CreateArrayBackgroundWorker raidCreaterWorker = null;

            ///////////////////////////////////////////////////////////////////////
            // Check....
            ///////////////////////////////////////////////////////////////////////
            if (null == this.m_raidCardManager)
            {
                return;
            }

            // Start create
            RaiseDoWorkBeginingEvent();

            // DoWorkBegining is raised just above, before the worker exists, so parents can react
            // before any drive is touched.
            raidCreaterWorker = new CreateArrayBackgroundWorker();
            raidCreaterWorker.Level = newRAIDLevel;

            for (int index = 0; index < this.m_raidCardManager.PhysicalDriveNumbers.Count; index++)
            {
                // Adds each of the card's drive numbers to the worker's own list, in order, so
                // every drive becomes an array member.
                raidCreaterWorker.PhysicalDriveNumbers.Add(this.m_raidCardManager.PhysicalDriveNumbers[index]);
            }

            // Subscribing before RunWorkerAsync ensures the completion cannot be missed.
            // BackgroundWorker raises RunWorkerCompleted through the synchronization context it
            // started on, so on the UI thread the handler may update controls.
            raidCreaterWorker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            raidCreaterWorker.RunWorkerAsync(this.m_raidCardManager);

            return;
        }

        /// <summary>
        /// The completed event and the progress-bar reset come first, so a failed run still leaves
        /// the button usable and parents notified before any error dialog.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            RaiseDoWorkCompletedEvent();
            this.ShowContinuousProgressBar(false);

            // An error skips the cancelled and normal branches; its message goes to the debug
            // output and to an error dialog.
            if (null != e.Error)
            {
                /////////////////////////////////////////////////////////////////////
                System.Diagnostics.Debug.WriteLine("[RAIDConfigurationPanel.WorkerHandler()]");
                System.Diagnostics.Debug.WriteLine(e.Error.Message);
                /////////////////////////////////////////////////////////////////////

                ShowMessageDialog(true, e.Error.Message);
                return;
            }

            // A cancelled run needs no steps beyond the event and progress-bar reset done above.
            if (e.Cancelled)
            {
                // Cancel....
            }
            else
            {
                // Normal....
                /////////////////////////////////////////////////////////////////////
                System.Diagnostics.Debug.WriteLine("[RAIDConfigurationPanel.WorkerHandler()]");
                System.Diagnostics.Debug.WriteLine("Normal.");
                /////////////////////////////////////////////////////////////////////
            }
        }
        #endregion

        #region Metro Flyout Dialog
        /// <summary>
        /// Async dialogs using await
        /// </summary>
        private async void ShowAndStartCreateArrayBackgroundWorkerMessageDialog()
        {
            string strHeader = string.Empty;
            string strDescription = string.Empty;
            string strDescription2 = string.Empty;
            string strRun = string.Empty;
            string strCancel = string.Empty;
            string strCombineDescription = string.Empty;

            // Metro dialogs need a MetroWindow host; in any other window the method returns
            // silently and no array is created.
            MetroWindow currentWindow = (Window.GetWindow(this) as MetroWindow);
            if (null == currentWindow)
            {
                return;
            }

            ConfigurationTextFinder.ReadWarningText(this, out strHeader,
                out strDescription, out strDescription2, out strRun, out strCancel);

            MetroDialogSettings dialogSettings = new MetroDialogSettings()
            {
                AffirmativeButtonText = strRun,
                NegativeButtonText = strCancel,
                ColorScheme = MetroDialogColorScheme.Accented
            };
            // {1} appears twice, so the two descriptions are separated by a blank line: "Data will
            // be lost." and "Continue?" become the first text, two newlines, then the second.
            strCombineDescription = string.Format("{0}{1}{1}{2}", strDescription, Environment.NewLine, strDescription2);

            MessageDialogResult result = await DialogManager.ShowMessageAsync(
                currentWindow,
                strHeader,
                strCombineDescription,
                MessageDialogStyle.AffirmativeAndNegative, dialogSettings);

            // Only the affirmative answer starts work. Any other result hides the bar, which also
            // enables the create button again.
            if (MessageDialogResult.Affirmative == result)
            {
                this.ShowContinuousProgressBar(true);

                // The button creates a RAID 0 array, which this call requests as
                // RAIDLevels.Stripe.
                this.StartCreateArrayBackgroundWorker(RAIDLevels.Stripe);
            }
            else
            {
                this.ShowContinuousProgressBar(false);
            }
        }

        /// <summary>
        /// Shown instead of the confirmation when a drive holds the operating system; it has a
        /// single button and starts nothing.
        /// </summary>
        private async void ShowNotAllowMessageDialog()
        {
            string strHeader = string.Empty;
            string strDescription = string.Empty;
            string strOk = string.Empty;

            // As above, a window that is not a MetroWindow means the message is silently dropped.
            MetroWindow currentWindow = (Window.GetWindow(this) as MetroWindow);
            if (null == currentWindow)
            {
                return;
            }

            ConfigurationTextFinder.ReadOSDiskWarningText(this, out strHeader, out strDescription, out strOk);

            MetroDialogSettings dialogSettings = new MetroDialogSettings()
            {
                AffirmativeButtonText = strOk,
                ColorScheme = MetroDialogColorScheme.Accented
            };
            
            // The dialog only tells the user why creation was refused.
            await DialogManager.ShowMessageAsync(
                currentWindow,
                strHeader,
                strDescription,
                MessageDialogStyle.Affirmative, dialogSettings);
        }

        /// <summary>
        /// Async dialogs using await
        /// </summary>
        private async void ShowMessageDialog(bool bError, string errorMessage)
        {
            // bError only chooses the header text; the body is the message itself.
            string strHeader;
            string strDescription = string.Empty;

            // IsNullOrWhiteSpace already covers null and empty, so a message such as "   " also
            // shows no dialog.
            if ((true == string.IsNullOrEmpty(errorMessage)) ||
                (true == string.IsNullOrWhiteSpace(errorMessage)))
            {
                return;
            }

            MetroWindow currentWindow = (Window.GetWindow(this) as MetroWindow);
            if (null == currentWindow)
            {
                return;
            }

            // OwnerCanCloseWithDialog lets the window close while this dialog is open.
            MetroDialogSettings dialogSettings = new MetroDialogSettings()
            {
                OwnerCanCloseWithDialog = true,
                ColorScheme = MetroDialogColorScheme.Accented
            };

            if (true == bError)
            {
                strHeader = "RAID Configuration Error";
            }
            else
            {
                strHeader = "RAID Configuration Information";
            }

            // Format with a single "{0}" yields the message unchanged.
            strDescription = string.Format("{0}", errorMessage);

            await DialogManager.ShowMessageAsync(
                currentWindow,
                strHeader,
                strDescription,
                MessageDialogStyle.Affirmative, dialogSettings);
        }
        #endregion
        #endregion
    }
}
