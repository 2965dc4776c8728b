/*
 * Runs the main window of a WPF and MahApps.Metro tool for RAID storage cards. The constructor
 * reads preferences from asmconfig.xml, hooks window and system events, and applies skin and
 * language resources. On the first Loaded it queues a scan dialog. When the scan worker finishes,
 * the cards it found replace m_raidCards, their environment-controller addresses are checked for a
 * conflict, and a one-shot timer fills the device menu bar. Picking a device sets the offered
 * features and reselects one, and a feature click loads the configuration or health panel, each
 * built once and reused, into MainContentPanelGrid. Skin, theme and language changes arrive
 * through manager events whose handlers post the work to the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using Norrano;
using Norrano.App;
using Norrano.Diagnostics;
using Norrano.Globalization;
using Norrano.Hardware;
using Norrano.Hardware.Storage;
using Norrano.Hardware.Storage.Controller.RAID;
using Norrano.Hardware.Storage.Controller.RAID.EnvironmentController;
using Norrano.Hardware.Storage.Controller.RAID.Metadata.WinApp;
using Norrano.MultiLanguage;
using Norrano.SkinColor;
using Norrano.Xml;

using MelleMex.Features;
using MelleMex.MetroDialog;
using MelleMex.MetroUserControlers;
using MelleMex.Themes;

using MahApps.Metro;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;

namespace MelleMex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Passed to RetrieveAppVersion as the name looked up through AppCenterRegistry to find the
        /// installed version.
        /// </summary>
        private const string REG_PROJECT_NAME = "SELTEVIAStorageManager";

        private const string STR_MESSAGEBOX_TITLE = "SELTEVIA Storage Manager";
        private const string STR_MESSAGEBOX_TITLE2 = "SELTEVIA Storage Manager";
        private const int VAL_POWER_RESUME_WAIT_TIME = 5000;
        /// <summary>
        /// Delay in milliseconds of the one-shot timer that refreshes the device menu bar after a
        /// scan; 1000 ms is one second.
        /// </summary>
        private const int VAL_CHANGE_SCENE_WAIT_TIME = 1000;
        private const int VAL_QUICKLY_CHANGE_SCENE_WAIT_TIME = 500;
        /// <summary>
        /// Language XML file that each MultiLanguageResource built in this window reads from.
        /// </summary>
        private const string STR_LANGUAGE_FILE_NAME = "MelleMex.xml";

        /// <summary>
        /// Stays null until InitLanguageResource creates it; RetrieveFlowDirection and
        /// RetrieveTwoLetterISOLanguageName check for null and fall back when it is missing.
        /// </summary>
        private MultiLanguagePath m_cultureManager;     // multi language
        /// <summary>
        /// Created once by InitAccentColorChangedEventHandler; its AccentColorChanged and
        /// AppThemeChanged events drive HandleAccentColorChanged and HandleGuiAppThemeChanged.
        /// </summary>
        private GuiSkinInfo m_themeManager;             // skin color

        /// <summary>
        /// Cards from the last successful scan, in the same order as the device menu bar, so a menu
        /// SelectedIndex indexes this list directly. Each scan clears and refills this one list
        /// instead of replacing it.
        /// </summary>
        private List<RAIDCardBase> m_raidCards;
        /// <summary>
        /// Loaded once in the constructor. In design mode the constructor returns before creating
        /// it, so it stays null, which ReadConfigPreferences and ReadScanInterval allow for.
        /// </summary>
        private APPMainPreferences m_appPreferences;

        /// <summary>
        /// Built on the first configuration load and kept; later loads only reinitialize it with
        /// the selected card.
        /// </summary>
        private RAIDConfigurationPanel m_raidConfigurationPanel;
        /// <summary>
        /// Built on the first health load and kept. The scan interval is applied only when it is
        /// built, so a changed preference reaches it only on a new window.
        /// </summary>
        private RAIDHealthPanel m_raidHealthPanel;

        #region ProductType Property

        /// <summary>
        /// Gets or sets ProductType
        /// </summary>
        public RAIDProductTypes ProductType
        {
            get
            {
                // Read through the dependency property system; the registered default is
                // Undefined.
                return (RAIDProductTypes)GetValue(ProductTypeProperty);
            }
            set
            {
                SetValue(ProductTypeProperty, value);
            }
        }

        // Using a DependencyProperty as the backing store for ProductType.    This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ProductTypeProperty = DependencyProperty.Register
        (
            "ProductType",
            typeof(RAIDProductTypes),
            typeof(MainWindow),
            new UIPropertyMetadata(RAIDProductTypes.Undefined)
        );

        #endregion

        #region AccentColor Property

        /// <summary>
        /// The accent this window last applied. ChangeSkin compares against it to skip redundant
        /// work and updates it only after MahApps accepts the new accent.
        /// </summary>
        public GuiAccentColors AccentColor
        {
            get { return (GuiAccentColors)GetValue(AccentColorProperty); }
            set { SetValue(AccentColorProperty, value); }
        }

        /// <summary>
        /// Registered with Orange as its default, the same value the constructor sets and
        /// InitAccentColorChangedEventHandler returns.
        /// </summary>
        public static readonly DependencyProperty AccentColorProperty = DependencyProperty.Register
        (
            "AccentColor",
            typeof(GuiAccentColors),
            typeof(MainWindow),
            new UIPropertyMetadata(GuiAccentColors.Orange)
        );

        #endregion
        
        #region AppTheme Property

        /// <summary>
        /// Plain property, not a dependency property. ChangeAppTheme compares against it and sets
        /// it after a successful theme change.
        /// </summary>
        public AppThemeTypes AppTheme { get; set; }

        #endregion

        #region HasLoaded Property

        /// <summary>
        /// Lets MainWindow_Loaded run the scan only once, even though WPF can raise Loaded again
        /// when the window re-enters the visual tree.
        /// </summary>
        public bool HasLoaded { get; protected set; }

        #endregion
        
        #region Constructor(s)

        public MainWindow()
        {
            // Must come first so that named elements such as MainContentPanelGrid exist before
            // anything below touches them.
            InitializeComponent();

            #region member variable

            m_cultureManager = null;
            m_themeManager = null;

            // Created before the design-mode check, so the list is never null, even in the
            // designer.
            m_raidCards = new List<RAIDCardBase>();

            HasLoaded = false;

            // Same value as the registered default, so a first ChangeSkin with Orange returns at
            // its equality check.
            AccentColor = GuiAccentColors.Orange;
            AppTheme = AppThemeTypes.BlackTheme;

            ProductType = RAIDProductTypes.Undefined;

            #endregion

            // check whether design mode
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                // In the designer, stop here so no preference file is read, no system event is
                // hooked and no theme or language resource is changed.
                return;
            }
            
            #region member variable

            m_appPreferences = new APPMainPreferences();
            // The preference object is filled in place: from the file when it exists, otherwise
            // with default values.
            ReadAppPreferences(ref m_appPreferences);

            #endregion

            // Handlers are attached before resources are applied, so the Loaded event that follows
            // construction is already hooked.
            InitEventHandlers();

            // Applies the accent, theme, glow and language before the window is shown.
            InitGuiResource();
        }

        #endregion

        #region Function(s)

        #region GUI resource related function(s)

        /// <summary>
        /// Window, dispatcher and system-wide subscriptions. The two SystemEvents subscriptions are
        /// static and are removed again in MainWindow_Closed.
        /// </summary>
        private void InitEventHandlers()
        {
            // Main Window
            this.Loaded += MainWindow_Loaded;
            // Closed is where the static system event handlers are detached.
            this.Closed += MainWindow_Closed;

            // Application
            Dispatcher.ShutdownStarted += Dispatcher_ShutdownStarted;

            // Windows Event
            Microsoft.Win32.SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
            // This handler is left empty; the subscription is kept paired with the one removed in
            // MainWindow_Closed.
            Microsoft.Win32.SystemEvents.UserPreferenceChanged += SystemEvents_UserPreferenceChanged;
        }

        /// <summary>
        /// Applies skin settings, then the language resource, inside one try block. An exception
        /// from any skin step is written to the console and also skips InitLanguageResource.
        /// </summary>
        private void InitGuiResource()
        {
            // Placeholders only; the out parameters of InitAccentColorChangedEventHandler
            // overwrite all three.
            GuiAccentColors newAccentColor = GuiAccentColors.Blue;
            AppThemeTypes newAppTheme = AppThemeTypes.BlackTheme;
            MotherboardProductTypes newMotherboardProductType = MotherboardProductTypes.Others;

            try
            {
                #region Skin color

                // Creates the skin manager and returns Orange, BlackTheme and Others as the
                // starting values.
                InitAccentColorChangedEventHandler(out newAccentColor, out newAppTheme, out newMotherboardProductType);

                ChangeWindowIcon(newAccentColor);
                // With Orange, the value AccentColor already holds, ChangeSkin returns at its
                // first check and MahApps keeps its current accent.
                ChangeSkin(newAccentColor);
                if (newAccentColor == GuiAccentColors.Orange)
                {
                    ChangeImageResource(newAccentColor);
                }

                // BlackTheme equals the AppTheme set in the constructor, so ChangeAppTheme returns
                // at once here.
                ChangeAppTheme(newAppTheme);

                // Only the Gaming product type changes the glow brush; the Others type passed here
                // leaves the window's default glow.
                ChangeAppGlowBrush(newMotherboardProductType);

                #endregion

                #region Multiple language

                // Done last, so language loading sees the skin already in place.
                InitLanguageResource();

                #endregion
            }
            catch (Exception ex)
            {
                #region trace log

                // Failures are only written to the console; the window still opens with whatever
                // resources were applied before the exception.
                Console.WriteLine(ex);

                #endregion
            }
        }

        #region load user control function(s)

        /// <summary>
        /// Shows the panel for a single feature value. A combined value such as Configuration |
        /// Health matches neither case, so nothing is loaded and the current panel stays.
        /// </summary>
        private void LoadUserControl(RAIDCardFeatureTypes newAppFeature)
        {
            #region member vairable(s)

            FlowDirection userInterfaceFlowDirection = FlowDirection.LeftToRight;

            #endregion

            #region Retrieve flow direction

            // Computed before the switch so the panel is given the direction of the current
            // language before it is added to the grid.
            RetrieveFlowDirection(out userInterfaceFlowDirection);

            #endregion

            switch (newAppFeature)
            {
                case RAIDCardFeatureTypes.Configuration:
                    #region Configuration

                    // Creates or reuses the configuration panel and puts it into the content grid.
                    LoadConfigurationUserControl(userInterfaceFlowDirection);

                    #endregion
                    break;
                case RAIDCardFeatureTypes.Health:
                    #region Health

                    // Creates or reuses the health panel and puts it into the content grid.
                    LoadHealthUserControl(userInterfaceFlowDirection);

                    #endregion
                    break;
                default:
                    #region None

                    // no userControlClass matching newAppFeature

                    #endregion
                    break;
            }
        }

        /// <summary>
        /// Returns when no device is selected. Otherwise it builds the panel once, wires its busy
        /// events and copies the PCIe summary preference, then initializes it for the selected
        /// card. A list with no card for the selected index gives the parameterless
        /// InitializeDevice, so a panel is still shown. The grid is then emptied and given the
        /// panel.
        /// </summary>
        private void LoadConfigurationUserControl(FlowDirection userInterfaceFlowDirection)
        {
            #region Retrieve selected RAID device

            // A negative index means nothing is selected, so the current content is left alone.
            if (ucNavigationDiskDriveMenuBar.SelectedIndex < 0) { return; }

            #endregion

            try
            {
                #region RAIDConfigurationPanel

                // create user control
                if (m_raidConfigurationPanel == null)
                {
                    m_raidConfigurationPanel = new RAIDConfigurationPanel();
                    // While the panel works, the whole window is disabled so no other navigation
                    // can run at the same time.
                    m_raidConfigurationPanel.DoWorkBegining += RAIDConfigurationPanel_DoWorkBegining;
                    // Re-enables the window when the panel reports its work has finished.
                    m_raidConfigurationPanel.DoWorkCompleted += RAIDConfigurationPanel_DoWorkCompleted;

                    #region Configuration tab control

                    UCConfigPreferences currentConfigPreferences;

                    // Preferences are copied into the panel only when it is built, not on later
                    // loads.
                    ReadConfigPreferences(out currentConfigPreferences);
                    m_raidConfigurationPanel.UserControlPreferences.PCIeSummaryFlag = currentConfigPreferences.PCIeSummaryFlag;

                    #endregion
                }

                // initialize RAID card
                if (m_raidCards != null)
                {
                    // With two cards, index 1 initializes the panel with the second card; index 2
                    // is past the end and falls to the parameterless InitializeDevice.
                    if (m_raidCards.Count > 0 && ucNavigationDiskDriveMenuBar.SelectedIndex < m_raidCards.Count)
                    {
                        m_raidConfigurationPanel.InitializeDevice(m_raidCards[ucNavigationDiskDriveMenuBar.SelectedIndex]);
                    }
                    else
                    {
                        // No card matches the selection, so the panel starts without a device.
                        m_raidConfigurationPanel.InitializeDevice();
                    }
                }
                else
                {
                    // Same fallback as the branch above, for a missing card list.
                    m_raidConfigurationPanel.InitializeDevice();
                }

                // set flow direction
                if (m_raidConfigurationPanel.FlowDirection != userInterfaceFlowDirection)
                {
                    // Assigned only when it differs, so an unchanged panel is not laid out again.
                    m_raidConfigurationPanel.FlowDirection = userInterfaceFlowDirection;
                }
                
                // add to main window
                if (MainContentPanelGrid.Children.Count > 0)
                {
                    // The grid shows one panel at a time; the panel shown before is removed first.
                    MainContentPanelGrid.Children.Clear();
                }

                // Leaves a 2-pixel gap under the panel.
                MainContentPanelGrid.Margin = new Thickness(0, 0, 0, 2);
                // The panel is reused across loads, so it must be removed from the grid, as done
                // above, before it is added again.
                MainContentPanelGrid.Children.Add(m_raidConfigurationPanel);

                #endregion
            }
            catch (Exception ex)
            {
                #region trace log

                // The exception is only logged; the grid is then emptied so a half-set-up panel is
                // not left visible.
                Console.WriteLine(ex);

                #endregion

                #region Layout

                // hide native component
                MainContentPanelGrid.Children.Clear();

                #endregion
            }
        }

        private void RAIDConfigurationPanel_DoWorkBegining(object sender, RoutedEventArgs e)
        {
            // IsEnabled is inherited, so every control in the window is disabled until
            // DoWorkCompleted is raised.
            IsEnabled = false;
        }

        private void RAIDConfigurationPanel_DoWorkCompleted(object sender, RoutedEventArgs e)
        {
            // Restores input to the window after the panel's work ends.
            IsEnabled = true;
        }

        /// <summary>
        /// Stricter than the configuration path: it returns when there are no cards or the
        /// selection is past the end, so a health panel is only shown for a real card. The scan
        /// interval comes from preferences and is set only when the panel is first built.
        /// </summary>
        private void LoadHealthUserControl(FlowDirection userInterfaceFlowDirection)
        {
            #region member variable

            // Overwritten from preferences when the panel is created and left at zero otherwise.
            TimeSpan healthScanInterval = TimeSpan.Zero;
            double millisecondsFromAppPreferences = 0.0d;

            #endregion

            #region Retrieve selected RAID device

            // Nothing selected, so the current content is kept.
            if (this.ucNavigationDiskDriveMenuBar.SelectedIndex < 0) { return; }

            #endregion

            // The health view needs a device, so it is not shown before a scan has found cards.
            if (this.m_raidCards == null || this.m_raidCards.Count == 0) { return; }
            // Guards against a menu index from an older, longer list of cards.
            if (this.ucNavigationDiskDriveMenuBar.SelectedIndex >= this.m_raidCards.Count) { return; }

            try
            {
                if (this.m_raidHealthPanel == null)
                {
                    this.m_raidHealthPanel = new RAIDHealthPanel();

                    // Yields 3000 ms unless the preferences hold an interval of at least 1000 ms.
                    this.ReadScanInterval(out millisecondsFromAppPreferences);

                    // For example, a preference of 5000 gives a TimeSpan of 5 seconds; the default
                    // of 3000 gives 3 seconds.
                    healthScanInterval = TimeSpan.FromMilliseconds(millisecondsFromAppPreferences);
                    if (this.m_raidHealthPanel.ScanTimeInterval != healthScanInterval)
                    {
                        // Assigned only when different, so an unchanged interval is not set again.
                        this.m_raidHealthPanel.ScanTimeInterval = healthScanInterval;
                    }
                }

                // initialize RAID card
                if (this.m_raidCards != null)
                {
                    if (this.m_raidCards.Count > 0 && this.ucNavigationDiskDriveMenuBar.SelectedIndex < this.m_raidCards.Count)
                    {
                        // The guards above ensure this index is in range, so the selected card is
                        // passed in.
                        this.m_raidHealthPanel.InitializeDevice(this.m_raidCards[this.ucNavigationDiskDriveMenuBar.SelectedIndex]);
                        
                    }
                    else
                    {
                        this.m_raidHealthPanel.InitializeDevice();
                    }
                }

                // set flow direction
                if (this.m_raidHealthPanel.FlowDirection != userInterfaceFlowDirection)
                {
                    // Keeps the panel's reading direction in step with the current language.
                    this.m_raidHealthPanel.FlowDirection = userInterfaceFlowDirection;
                }

                // add to main window
                if (this.MainContentPanelGrid.Children.Count > 0)
                {
                    // One panel at a time: whatever was shown before is removed.
                    this.MainContentPanelGrid.Children.Clear();
                }

                // Same 2-pixel bottom gap as the configuration panel.
                this.MainContentPanelGrid.Margin = new Thickness(0, 0, 0, 2);
                // The reused panel was removed above before being added again.
                this.MainContentPanelGrid.Children.Add(this.m_raidHealthPanel);
            }
            catch (Exception ex)
            {
                #region trace log

                // Logged only; the grid is then emptied so no partly set-up panel remains.
                Console.WriteLine(ex);

                #endregion

                #region Layout

                // hide native component
                MainContentPanelGrid.Children.Clear();

                #endregion
            }
        }

        #endregion

        private void Dispatcher_ShutdownStarted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Closes the window when the system suspends, and ignores resume and status changes.
        /// </summary>
        private void SystemEvents_PowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                case Microsoft.Win32.PowerModes.Resume:
                case Microsoft.Win32.PowerModes.StatusChange:
                    break;
                case Microsoft.Win32.PowerModes.Suspend:
                    // Closing raises Closed, which also detaches the static system event handlers.
                    this.Close();
                    break;
            }
        }

        private void SystemEvents_UserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
        {
        }

        /// <summary>
        /// The static system events would otherwise keep the closed window alive and notified.
        /// </summary>
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            Microsoft.Win32.SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
            Microsoft.Win32.SystemEvents.UserPreferenceChanged -= SystemEvents_UserPreferenceChanged;
        }

        /// <summary>
        /// Starts the first device scan after the window has loaded. HasLoaded is set before the
        /// work is queued, so a later Loaded cannot queue a second scan.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (!this.HasLoaded)
            {
                this.HasLoaded = true;

                // Posting to the dispatcher lets the load pass finish before the scan dialog opens
                // over the window.
                Application.Current.Dispatcher.BeginInvoke
                (
                    DispatcherPriority.Normal,
                    new Action
                    (
                        delegate
                        {
                            // scan device
                            ShowScanStorageDialog();
                            // show version number
                            ShowAppVersion();
                        }
                    )
                );
            }
        }

        /// <summary>
        /// Handles a device pick in the disk drive menu bar: it sets which features are offered,
        /// shows the card's firmware version, and reselects a feature so its panel is loaded for
        /// the new card. Events from other senders or with other argument types are ignored.
        /// </summary>
        private void RAIDCardDeviceMenuBar_SelectionChanged(object sender, RoutedEventArgs e)
        {
            #region member variable(s)

            // Set by the cast below; null stops the handler.
            RAIDCardSelectionChangedRoutedEventArgs raidCardSelectionChangedRoutedEventArgs = null;
            // Starts as Configuration and is recomputed below from the card list.
            RAIDCardFeatureTypes newAppFeatureFlags = RAIDCardFeatureTypes.Configuration;
            // Holds the feature to show again after the device changes.
            RAIDCardFeatureTypes restoreFeatureSelection = RAIDCardFeatureTypes.None;

            #endregion

            #region Handled from sender

            // Only events raised by the device menu bar are handled here.
            if (!(sender is RAIDCardDeviceMenuBar)) { return; }

            #endregion

            #region Cast to RAIDCardSelectionChangedRoutedEventArgs

            raidCardSelectionChangedRoutedEventArgs = e as RAIDCardSelectionChangedRoutedEventArgs;
            // The event must carry the new selection index; other argument types end the handler.
            if (raidCardSelectionChangedRoutedEventArgs == null) { return; }

            #endregion

            // reset handled
            e.Handled = true;

            // check selection index
            if (raidCardSelectionChangedRoutedEventArgs.NewSelection < 0) { return; }

            #region RAIDCardFeatureType

            // Health is only offered once a scan has found cards. For example, zero cards leave
            // only Configuration, and three cards offer both.
            if (m_raidCards != null && m_raidCards.Count > 0)
            {
                newAppFeatureFlags = (RAIDCardFeatureTypes.Configuration | RAIDCardFeatureTypes.Health);
            }
            else
            {
                newAppFeatureFlags = RAIDCardFeatureTypes.Configuration;
            }

            #endregion

            #region firmware version

            // Shows the version for the new index, or hides the text block when there is none.
            ShowFirmwareVersion(raidCardSelectionChangedRoutedEventArgs.NewSelection);
            
            #endregion

            #region feature type

            // Changing the offered features may affect the current selection, so the selection is
            // read only after this assignment.
            ucNavigationFeatureMenuBar.FeatureFlag = newAppFeatureFlags;

            if (ucNavigationFeatureMenuBar.FeatureFlag != RAIDCardFeatureTypes.None)
            {
                // The feature the user was already on is kept. For example, if Health was showing,
                // Health is reselected for the new card.
                if (ucNavigationFeatureMenuBar.FeatureSelection != RAIDCardFeatureTypes.None)
                {
                    restoreFeatureSelection = ucNavigationFeatureMenuBar.FeatureSelection;
                }
                else
                {
                    // With no earlier selection, the first device pick opens Configuration.
                    restoreFeatureSelection = RAIDCardFeatureTypes.Configuration;
                }

                if (ucNavigationFeatureMenuBar.FeatureSelection != RAIDCardFeatureTypes.None)
                {
                    // Clearing first makes the next assignment a change from None, even when the
                    // same feature is selected again for a different card.
                    ucNavigationFeatureMenuBar.FeatureSelection = RAIDCardFeatureTypes.None;
                }

                // Reselects the kept feature after the clear above.
                ucNavigationFeatureMenuBar.FeatureSelection = restoreFeatureSelection;
            }
            else
            {
                // Nothing can be offered, so the selection is cleared.
                ucNavigationFeatureMenuBar.FeatureSelection = RAIDCardFeatureTypes.None;
            }

            #endregion
        }
        
        /// <summary>
        /// Opens the scan dialog over this window and returns. The scan result does not come back
        /// through this await but through the dialog's OperationCompleted event. The dialog takes
        /// the accent color scheme and the flow direction of the panel now shown, or of the current
        /// language when none is shown.
        /// </summary>
        private async void ShowScanStorageDialog()
        {
            #region member variable(s)

            ScanRAIDCardDialog scanRAIDCardDialog = null;
            FlowDirection userInterfaceFlowDirection = FlowDirection.LeftToRight;
            // Dialogs need a MetroWindow host; when the host is not one, no scan is started.
            MetroWindow parentWindow = Window.GetWindow(this) as MetroWindow;

            #endregion
            
            if (parentWindow == null) { return; }

            #region Scan raid card

            // Set before the dialog is built so it is drawn with the accent colors.
            parentWindow.MetroDialogOptions.ColorScheme = MetroDialogColorScheme.Accented;
            scanRAIDCardDialog = new ScanRAIDCardDialog(parentWindow);

            #region Event handler

            // Attach to Unloaded event, to remove the event handler
            scanRAIDCardDialog.Unloaded += ScanStorageDialog_Unloaded;
            // The scan result is handled in ScanStorageDialog_OperationCompleted.
            scanRAIDCardDialog.OperationCompleted += ScanStorageDialog_OperationCompleted;

            #endregion

            #region Retrieve flow direction from main content panel if existing

            if (MainContentPanelGrid.Children.Count > 0)
            {
                // A shown panel already has the right direction, so the dialog copies it.
                userInterfaceFlowDirection = (MainContentPanelGrid.Children[0] as UserControl).FlowDirection;
            }
            else
            {
                // With an empty grid, the direction is worked out from the current language.
                RetrieveFlowDirection(out userInterfaceFlowDirection);
            }

            #endregion

            #region Set flow direction

            if (scanRAIDCardDialog.FlowDirection != userInterfaceFlowDirection)
            {
                // Assigned only when it differs, as for the panels.
                scanRAIDCardDialog.FlowDirection = userInterfaceFlowDirection;
            }

            #endregion

            // This call returns once the dialog is shown; the scan itself continues and ends with
            // OperationCompleted.
            await DialogManager.ShowMetroDialogAsync(parentWindow, scanRAIDCardDialog);
            
            #endregion
        }

        private void ScanStorageDialog_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Closes the scan dialog and reads the worker result from OriginalSource. An error shows a
        /// message box and a cancelled scan does nothing. A successful scan replaces m_raidCards
        /// and either refreshes the device menu bar or, when environment-controller addresses
        /// conflict, disables this window and opens the DIP switch help window.
        /// </summary>
        private void ScanStorageDialog_OperationCompleted(object sender, RoutedEventArgs e)
        {
            #region member variable(s)

            ScanRAIDCardDialog scanRAIDCardDialog = null;

            MetroWindow parentWindow = null;

            RunWorkerCompletedEventArgs scanStorageRunWorkerCompletedEventArgs = null;
            List<RAIDCardBase> raidCards;

            List<uint> environmentControllerAddresses = null;

            #endregion

            #region Cast to ScanRAIDCardDialog

            scanRAIDCardDialog = sender as ScanRAIDCardDialog;
            // Only the scan dialog can report a scan result.
            if (scanRAIDCardDialog == null) { return; }

            #endregion

            #region Cast to parent window

            parentWindow = Window.GetWindow(this) as MetroWindow;
            // Without a MetroWindow host, the dialog cannot be hidden, so the result is dropped.
            if (parentWindow == null) { return; }

            #endregion

            // Hide dialog
            DialogManager.HideMetroDialogAsync(parentWindow, scanRAIDCardDialog);

            #region Cast to ScanRAIDCardRunWorkerCompletedEventArgs from OriginalSource

            // The worker's completion arguments travel in OriginalSource; without them there is
            // nothing to process.
            scanStorageRunWorkerCompletedEventArgs = e.OriginalSource as RunWorkerCompletedEventArgs;
            if (scanStorageRunWorkerCompletedEventArgs == null) { return; }

            #endregion
            
            #region Run Worker Completed event

            // An error takes priority, so no card from a failed scan is stored.
            if (scanStorageRunWorkerCompletedEventArgs.Error != null)
            {
                #region Error Handle

                int flagValue = 0;
                // The worker reports unsupported products by putting a numeric flag value in the
                // exception message; a non-numeric message is shown as it is.
                if (int.TryParse(scanStorageRunWorkerCompletedEventArgs.Error.Message, out flagValue))
                {
                    // For example, an exception message holding an integer is cast to the
                    // support-flag enum and shown as that enum's text.
                    RAIDProductSupportFlags raidProductSupportFlags = (RAIDProductSupportFlags)flagValue;
                    MessageBox.Show(string.Format("{0}", raidProductSupportFlags));
                }
                else
                {
                    // Non-numeric messages are shown as they are.
                    MessageBox.Show(scanStorageRunWorkerCompletedEventArgs.Error.Message);
                }

                #endregion
            }
            else if (!scanStorageRunWorkerCompletedEventArgs.Cancelled)
            {
                #region return raid cards

                // A fresh list each time, so addresses from an earlier scan are never checked
                // again.
                environmentControllerAddresses = new List<uint>();

                // If Result is not a card list, m_raidCards keeps its old cards and the conflict
                // check gets an empty list.
                raidCards = scanStorageRunWorkerCompletedEventArgs.Result as List<RAIDCardBase>;
                if (raidCards != null)
                {
                    // The old cards are dropped only after a new card list has arrived.
                    if (m_raidCards.Count > 0) { m_raidCards.Clear(); }

                    for (int index = 0; index < raidCards.Count; index++)
                    {
                        // Only cards with an environment controller take part in the address
                        // check; cards whose vendor is None have no address to collide.
                        if (raidCards[index].EnvironmentControllerInfo.Vendor != EnvironmentControllerVendors.None)
                        {
                            // For example, two cards with controllers at the same slave address
                            // make the check below report a conflict.
                            environmentControllerAddresses.Add(raidCards[index].EnvironmentControllerInfo.SlaveAddress);
                        }

                        // Every card is stored, with or without a controller, so the list keeps
                        // the scan's order for the menu index.
                        m_raidCards.Add(raidCards[index]);
                    }
                }

                // Refreshes the device list only when each controller address is distinct.
                if (!RAIDCardAnalysis.IsEnvironmentControllerAddressConflict(environmentControllerAddresses))
                {
                    #region Refresh UI

                    // The menu bar is filled after the timer delay, not at once.
                    StartRefreshRAIDCardDeviceMenuBarDispatcherTimer();

                    #endregion
                }
                else
                {
                    // The window stays disabled here; nothing in this handler turns it back on.
                    this.IsEnabled = false;
                    RAIDDIPSwitchHowToWindow raidDipswitchHowToWindow = new RAIDDIPSwitchHowToWindow();
                    // Opened without an owner or modal wait, so this handler returns right away.
                    raidDipswitchHowToWindow.Show();
                }

                #endregion
            }

            #endregion
        }

        /// <summary>
        /// Loads the panel for the feature button the user clicked in the feature menu bar; events
        /// from other senders or with other argument types are ignored.
        /// </summary>
        private void NavigationFeatureMenuBar_FeatureButtonClick(object sender, RoutedEventArgs e)
        {
            #region member variable(s)

            RAIDCardFeatureButtonClickRoutedEventArgs raidCardFeatureButtonClickRoutedEventArgs = null;

            #endregion

            #region Handled from sender

            // Only clicks from the feature menu bar are handled.
            if (!(sender is RAIDCardFeatureMenuBar)) { return; }

            #endregion

            #region Cast to RAIDCardFeatureButtonClickRoutedEventArgs

            raidCardFeatureButtonClickRoutedEventArgs = e as RAIDCardFeatureButtonClickRoutedEventArgs;
            // The feature value comes from the derived argument type; any other type ends the
            // handler.
            if (raidCardFeatureButtonClickRoutedEventArgs == null) { return; }

            #endregion

            // Uses the clicked feature and the current device selection.
            LoadUserControl(raidCardFeatureButtonClickRoutedEventArgs.NewFeatureFlag);
        }

        #region dispatcher timer function(s)

        /// <summary>
        /// Each call creates its own timer. It fires once after VAL_CHANGE_SCENE_WAIT_TIME, because
        /// the Tick handler stops it, and then fills the device menu bar.
        /// </summary>
        private void StartRefreshRAIDCardDeviceMenuBarDispatcherTimer()
        {
            System.Windows.Threading.DispatcherTimer dispatcherTimer = new System.Windows.Threading.DispatcherTimer();

            #region event handler

            // Attach to Tick event
            dispatcherTimer.Tick += RefreshRAIDCardDeviceMenuBarDispatcherTimer_Tick;

            #endregion

            // 1000 ms = 1 second
            dispatcherTimer.Interval = TimeSpan.FromMilliseconds(VAL_CHANGE_SCENE_WAIT_TIME);

            // A DispatcherTimer ticks on the UI thread, so the Tick handler may touch controls
            // directly.
            dispatcherTimer.Start();
        }

        /// <summary>
        /// Stops the timer that fired, so each timer ticks once, then gives the device menu bar the
        /// card count at that moment.
        /// </summary>
        private void RefreshRAIDCardDeviceMenuBarDispatcherTimer_Tick(object sender, EventArgs e)
        {
            #region member variable(s)

            System.Windows.Threading.DispatcherTimer dispatcherTimer = null;

            #endregion

            #region Cast to DispatcherTimer

            dispatcherTimer = sender as System.Windows.Threading.DispatcherTimer;
            // Only the timer itself is expected as the sender.
            if (dispatcherTimer == null) { return; }

            #endregion

            #region Stop timer

            // Stopped before refreshing, so the menu bar is not initialized again on later ticks.
            dispatcherTimer.Stop();

            #endregion

            // Only the count is passed; the menu index later maps back into m_raidCards by
            // position.
            ucNavigationDiskDriveMenuBar.InitializeDeviceInfo(m_raidCards.Count);
        }

        #endregion

        #region version number function(s)

        /// <summary>
        /// Shows the installed version, or the built-in fallback, and makes the version text
        /// visible.
        /// </summary>
        private void ShowAppVersion()
        {
            #region member variable(s)

            string applicationVersion = string.Empty;

            #endregion

            // Always produces a string, because RetrieveAppVersion presets a fallback.
            RetrieveAppVersion(REG_PROJECT_NAME, out applicationVersion);
            ucAPPVersionTextBlock.VersionText = applicationVersion;
            if (ucAPPVersionTextBlock.Visibility != Visibility.Visible)
            {
                ucAPPVersionTextBlock.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Presets a fixed fallback version string and replaces it only when the registry has an
        /// entry for the name with a non-blank Version.
        /// </summary>
        private void RetrieveAppVersion(string applicationName, out string pApplicationVersion)
        {
            #region member variable(s)

            AppCenterSubprogram appCenterSubprogram = null;

            #endregion

            // The fallback is kept for a blank name, a missing registry entry, or a blank stored
            // version.
            pApplicationVersion = "B19.0822.1";

            // IsNullOrWhiteSpace already covers null and empty, so a blank name keeps the
            // fallback.
            if (string.IsNullOrEmpty(applicationName) || string.IsNullOrWhiteSpace(applicationName)) { return; }

            #region from AppCenterSubprogram

            // The out value is null when no entry is found, which keeps the fallback.
            new AppCenterRegistry().ReadInfo(applicationName, out appCenterSubprogram);
            if (appCenterSubprogram == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(appCenterSubprogram.Version) || string.IsNullOrWhiteSpace(appCenterSubprogram.Version)) { return; }

            // Reached only with a non-blank version from the registry.
            pApplicationVersion = appCenterSubprogram.Version;
            #endregion
        }

        /// <summary>
        /// Shows the selected card's controller firmware version. When it is blank, the text
        /// becomes a dash and the block is hidden; Hidden keeps its layout space, so the bar does
        /// not shift.
        /// </summary>
        private void ShowFirmwareVersion(int raidCardIndex)
        {
            #region member variable(s)

            string firmwareVersion = string.Empty;

            #endregion

            // Yields an empty string when there is no such card or the card has no environment
            // controller.
            RetrieveFirmwareVersion(raidCardIndex, out firmwareVersion);

            // IsNullOrWhiteSpace already covers the empty case; both checks together mean
            // non-blank.
            if (!string.IsNullOrEmpty(firmwareVersion) && !string.IsNullOrWhiteSpace(firmwareVersion))
            {
                ucFirmwareVersionTextBlock.VersionText = firmwareVersion;
                if (ucFirmwareVersionTextBlock.Visibility != Visibility.Visible)
                {
                    ucFirmwareVersionTextBlock.Visibility = Visibility.Visible;
                }
            }
            else
            {
                // The dash is set even though the block is hidden.
                ucFirmwareVersionTextBlock.VersionText = "-";
                if (ucFirmwareVersionTextBlock.Visibility != Visibility.Hidden)
                {
                    ucFirmwareVersionTextBlock.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Returns an empty string unless the indexed card has an environment controller. Before
        /// reading, it enables that card's I2C switch by its PCIe title. The caller has already
        /// rejected negative indices, so only the upper bound is checked here.
        /// </summary>
        private void RetrieveFirmwareVersion(int raidCardIndex, out string pFirmwareVersion)
        {
            pFirmwareVersion = string.Empty;

            if (m_raidCards == null) { return; }
            if (m_raidCards.Count == 0) { return; }

            // An index from an older, longer menu list falls out here with an empty version.
            if (raidCardIndex >= m_raidCards.Count) { return; }

            if (m_raidCards[raidCardIndex].EnvironmentControllerInfo.Vendor != EnvironmentControllerVendors.None)
            {
                // Enabled for this card's slot before its firmware version is read.
                EnableI2cSwitchBySlot(this.m_raidCards[raidCardIndex].PCIeInfo.Title);

                pFirmwareVersion = this.m_raidCards[raidCardIndex].EnvironmentControllerInfo.FirmwareVersion;
            }
        }

        private void EnableI2cSwitchBySlot(String sPCIeInfoTitle)
        {
            // A new management object is made for each call.
            new RAIDCardManagement().EnableI2cSwitchBySlotEx(sPCIeInfoTitle);
        }

        #endregion

        #region App preferences

        /// <summary>
        /// Gives a fresh preference object, copying the PCIe summary flag from the app preferences
        /// or using Never when those are missing.
        /// </summary>
        private void ReadConfigPreferences(out UCConfigPreferences pCurrentConfigPreferences)
        {
            pCurrentConfigPreferences = new UCConfigPreferences();

            if (this.m_appPreferences != null)
            {
                pCurrentConfigPreferences.PCIeSummaryFlag = this.m_appPreferences.Config.PCIeSummaryFlag;
            }
            else
            {
                // Without loaded preferences, as in design mode, the PCIe summary stays hidden.
                pCurrentConfigPreferences.PCIeSummaryFlag = APPBrowsableStates.Never;
            }
        }

        /// <summary>
        /// Gives 3000 ms unless the preferences hold 1000 ms or more. For example, 500 gives 3000
        /// and 8000 stays 8000. The upper limit of 10000 is set in ReadAppPreferences.
        /// </summary>
        private void ReadScanInterval(out double pIntervalFromPreferences)
        {
            pIntervalFromPreferences = 3000.0d;

            if (this.m_appPreferences == null) { return; }

            if (this.m_appPreferences.Status.Interval >= 1000.0d)
            {
                pIntervalFromPreferences = this.m_appPreferences.Status.Interval;
            }
        }
        
        /// <summary>
        /// Reads asmconfig.xml into the given object when the file exists and clamps the status
        /// interval into 1000–10000 ms. For example, 500 becomes 3000, 15000 becomes 10000 and 4000
        /// is kept. Without the file, the summary flag is Never and the interval 3000 ms.
        /// </summary>
        private void ReadAppPreferences(ref APPMainPreferences pCurrentAPPMainPreferences)
        {
            #region member variable(s)

            GenericConfigurationFile<APPMainPreferences> genericConfigurationFile = null;

            #endregion

            // The relative name is resolved by GenericConfigurationFile; the shown code passes no
            // folder.
            genericConfigurationFile = new GenericConfigurationFile<APPMainPreferences>("asmconfig.xml");
            if (genericConfigurationFile.Exists)
            {
                // The object is filled in place, so the defaults from its constructor remain for
                // anything the file does not set.
                genericConfigurationFile.Read(ref pCurrentAPPMainPreferences);

                #region validate interval

                if (pCurrentAPPMainPreferences.Status.Interval == 0.0d
                   || pCurrentAPPMainPreferences.Status.Interval < 1000.0d)
                {
                    // Values under one second, zero included, go back to the 3-second default, not
                    // up to the minimum.
                    pCurrentAPPMainPreferences.Status.Interval = 3000.0d;
                }
                else if (pCurrentAPPMainPreferences.Status.Interval > 10000.0d)
                {
                    // Longer intervals are capped at 10 seconds.
                    pCurrentAPPMainPreferences.Status.Interval = 10000.0d;
                }

                #endregion
            }
            else
            {
                // Defaults used when no configuration file exists.
                pCurrentAPPMainPreferences.Config.PCIeSummaryFlag = APPBrowsableStates.Never;
                pCurrentAPPMainPreferences.Status.Interval = 3000.0d;
            }
        }

        private void WriteTestAppPreferences()
        {
            #region member variable(s)

            APPMainPreferences appMainPreferencesToWrite = null;

            #endregion

            #region validate preferences

            appMainPreferencesToWrite = new APPMainPreferences();
            appMainPreferencesToWrite.Config.PCIeSummaryFlag = APPBrowsableStates.Always;
            appMainPreferencesToWrite.Status.Interval = TimeSpan.FromSeconds(3.0d).TotalMilliseconds;

            #endregion

            #region construct configuration file, if not existing, create it

            var appConfiguration = new GenericConfigurationFile<APPMainPreferences>("asmconfig.xml");

            #region write app preferences

            appConfiguration.Write(appMainPreferencesToWrite);

            #endregion

            #endregion
        }

        #endregion

        #region GUI skins function(s)

        /// <summary>
        /// Defaults to Orange, black theme and the Others product type, and returns them unchanged;
        /// the skin manager is created here, and its changes reach the window through the two
        /// handlers.
        /// </summary>
        private void InitAccentColorChangedEventHandler(out GuiAccentColors pAccentColor, out AppThemeTypes pAppTheme, out MotherboardProductTypes pMotherboardProductType)
        {
            pAccentColor = GuiAccentColors.Orange;
            pAppTheme = AppThemeTypes.BlackTheme;
            pMotherboardProductType = MotherboardProductTypes.Others;

            try
            {
                #region Skin

                if (m_themeManager == null)
                {
                    m_themeManager = new GuiSkinInfo();
                    // Attached only once, guarded by the null check, so repeated calls never
                    // subscribe twice.
                    m_themeManager.AccentColorChanged += HandleAccentColorChanged;
                    m_themeManager.AppThemeChanged += HandleGuiAppThemeChanged;
                }

                #endregion
            }
            catch (Exception ex)
            {
                // On failure the same defaults are returned, so InitGuiResource carries on with
                // Orange, BlackTheme and Others.
                DebugConsole.WriteLine(ex, EventLogEntryType.Error);
                pAccentColor = GuiAccentColors.Orange;
                pAppTheme = AppThemeTypes.BlackTheme;
                pMotherboardProductType = MotherboardProductTypes.Others;
            }
        }

        private void ChangeImageResource(GuiAccentColors newAccentColor)
        {
        }

        private void ChangeSkin()
        {
            // initialize skin dynamic variable(s)
            ChangeSkin(GuiAccentColors.Blue);
            ChangeWindowIcon(GuiAccentColors.Blue);
        }

        /// <summary>
        /// Switches the MahApps accent for the whole application. It returns when the color is
        /// already applied, maps the enum to an accent name with Blue as the fallback, finds that
        /// accent by case-insensitive name, and keeps the current app theme. AccentColor is updated
        /// last, and exceptions are only logged.
        /// </summary>
        private void ChangeSkin(GuiAccentColors newAccentColor)
        {
            #region member variable(s)

            string newSkinColorName = string.Empty;
            GuiAccentColors newGuiAccentColor = GuiAccentColors.Blue;

            #endregion
            
            #region Accent Color

            // check whether current accent color equals new accent color
            if (AccentColor == newAccentColor) { return; }

            // Kept apart from newAccentColor so that an unknown value can be stored as Blue.
            newGuiAccentColor = newAccentColor;

            // For example, Green maps to "Green"; any value not listed maps to "Blue" and is
            // stored as Blue.
            switch (newAccentColor)
            {
                case GuiAccentColors.Green:
                    newSkinColorName = "Green";
                    break;
                case GuiAccentColors.Orange:
                    newSkinColorName = "Orange";
                    break;
                case GuiAccentColors.Red:
                    newSkinColorName = "Red";
                    break;
                case GuiAccentColors.Blue:
                default:
                    newSkinColorName = "Blue";
                    newGuiAccentColor = GuiAccentColors.Blue;
                    break;
            }

            #region Use MahApps.Metro ThemeManager for color

            try
            {
                #region member variable(s)

                Accent retrieveAccent = null;

                #endregion

                #region Find retrieveTheme by system color

                // Looks for the accent name among those the ThemeManager knows, ignoring case.
                foreach (Accent accent in ThemeManager.Accents)
                {
                    if (string.Compare(accent.Name, newSkinColorName, true, CultureInfo.InvariantCulture) == 0)
                    {
                        retrieveAccent = accent;
                        break;
                    }
                }

                #endregion

                // A second check by name, so the style is not changed when the found accent
                // already matches AccentColor.
                string currentSkinColorName = this.AccentColor.ToString();
                string retrieveSkinColorName = retrieveAccent.Name;
                if (string.Compare(currentSkinColorName, retrieveSkinColorName, true, CultureInfo.InvariantCulture) == 0)
                {
                    return;
                }

                #region Change app style

                // Item1 is the current app theme, kept so that only the accent changes.
                Tuple<AppTheme, Accent> currentAppStyle = ThemeManager.DetectAppStyle(Application.Current);

                Accent newAccent = ThemeManager.GetAccent(newSkinColorName);
                // Changes the style for the whole application, not only this window.
                ThemeManager.ChangeAppStyle(Application.Current, newAccent, currentAppStyle.Item1);

                #endregion

                // Recorded after ChangeAppStyle, so a failed change leaves AccentColor as it was.
                this.AccentColor = newGuiAccentColor;
            }
            catch (Exception ex)
            {
                #region Trace log

                Console.WriteLine(ex);

                #endregion
            }

            #endregion

            #endregion
        }

        private void ChangeWindowIcon(GuiAccentColors newAccentColor)
        {
        }
        
        private void ChangeUserControl(GuiAccentColors newAccentColor)
        {
        }

        private void ChangeUserControl(AppThemeTypes newAppThemeType)
        {
        }

        private void ChangeUserControl(string newLanguageCode)
        {
        }

        /// <summary>
        /// Switches the MahApps app theme for the whole application and keeps the current accent.
        /// The enum value's name is used as the theme name given to ThemeManager.
        /// </summary>
        private void ChangeAppTheme(AppThemeTypes newAppTheme)
        {
            // Nothing to do when the theme is already applied.
            if (this.AppTheme == newAppTheme) { return; }
            try
            {
                #region member variable(s)

                // The enum name must match a theme name that ThemeManager knows.
                string retrieveAppThemeName = newAppTheme.ToString();

                #endregion

                if (string.IsNullOrEmpty(retrieveAppThemeName) || string.IsNullOrWhiteSpace(retrieveAppThemeName)) { return; }

                #region change app style

                Tuple<AppTheme, Accent> currentAppStyle = ThemeManager.DetectAppStyle(Application.Current);

                AppTheme newAppThemeObject = ThemeManager.GetAppTheme(retrieveAppThemeName);
                // Item2 is the current accent, so only the theme changes.
                ThemeManager.ChangeAppStyle(Application.Current, currentAppStyle.Item2, newAppThemeObject);

                #endregion

                // Recorded only after the style change succeeds, so a failure lets a later call retry.
                this.AppTheme = newAppTheme;
            }
            catch (Exception ex)
            {
                #region trace log

                // On failure AppTheme is left unchanged, so the same theme can be applied again
                // later.
                Console.WriteLine(ex);

                #endregion
            }
        }

        /// <summary>
        /// Takes the new color from the skin manager and posts the work to the UI dispatcher. There
        /// it skips a color already applied, then changes the skin, the window icon and the user
        /// controls in that order, logging any exception.
        /// </summary>
        private void HandleAccentColorChanged(object sender, GuiAccentColorChangedEventArgs e)
        {
            #region member variable(s)

            GuiAccentColors newAccentColor = GuiAccentColors.Blue;

            #endregion

            // Copied before posting, so the queued work uses this event's value.
            newAccentColor = e.AccentColor;

            Application.Current.Dispatcher.BeginInvoke
            (
                DispatcherPriority.Normal,
                new Action
                (
                    delegate
                    {
                        // The color is compared again when the work runs, since another change may
                        // have been applied in the meantime.
                        try
                        {
                            // check whether skin accent color matches
                            if (this.AccentColor == newAccentColor) { return; }
                            // handle accent color changed
                            base.Dispatcher.Invoke(new AppAccentColorChangedEventHandler(ChangeSkin), new object[] { newAccentColor });
                            // handle accent color changed
                            base.Dispatcher.Invoke(new AppAccentColorChangedEventHandler(ChangeWindowIcon), new object[] { newAccentColor });
                            // handle accent color changed
                            base.Dispatcher.Invoke(new AppAccentColorChangedEventHandler(ChangeUserControl), new object[] { newAccentColor });
                        }
                        catch (Exception ex)
                        {
                            #region trace log

                            DebugConsole.WriteLine(ex, EventLogEntryType.Error);

                            #endregion
                        }
                    }
                )
            );
        }

        /// <summary>
        /// Same pattern as HandleAccentColorChanged, for the app theme: it posts the work, skips a
        /// theme already applied, then changes the theme and the user controls in order.
        /// </summary>
        private void HandleGuiAppThemeChanged(object sender, GuiAppThemeChangedEventArgs e)
        {
            #region member variable(s)

            // Overwritten at once by the event's value.
            AppThemeTypes newAppTheme = AppThemeTypes.WhiteTheme;

            #endregion

            // Copied before posting, so the queued work uses this event's value.
            newAppTheme = e.AppTheme;

            Application.Current.Dispatcher.BeginInvoke
            (
                DispatcherPriority.Normal,
                new Action
                (
                    delegate
                    {
                        // The theme is compared again when the work runs, since another change may
                        // have been applied in the meantime.
                        try
                        {
                            // check whether app theme matches
                            if (this.AppTheme == newAppTheme) { return; }
                            // handle app theme changed
                            base.Dispatcher.Invoke(new AppThemeChangedEventHandler(ChangeAppTheme), new object[] { newAppTheme });
                            // handle app theme changed
                            base.Dispatcher.Invoke(new AppThemeChangedEventHandler(ChangeUserControl), new object[] { newAppTheme });
                        }
                        catch (Exception ex)
                        {
                            #region trace log

                            // Failures are logged, and the theme stays as it was.
                            DebugConsole.WriteLine(ex, EventLogEntryType.Error);

                            #endregion
                        }
                    }
                )
            );
        }

        /// <summary>
        /// Sets the window glow brush only for the Gaming product type; any other type leaves the
        /// current glow.
        /// </summary>
        private void ChangeAppGlowBrush(MotherboardProductTypes newMotherboardProductType)
        {
            #region member variable(s)

            Brush retrieveWindowGlowBrush = null;

            #endregion

            if (newMotherboardProductType == MotherboardProductTypes.Gaming)
            {
                // The brush is looked up for this window and the Gaming type.
                retrieveWindowGlowBrush = AppColorThemeFinder.FindWindowGlowBrush(this, newMotherboardProductType, true);

                this.GlowBrush = retrieveWindowGlowBrush;
                // Active and inactive glow use the same brush, so the glow does not change when
                // the window loses focus.
                this.NonActiveGlowBrush = retrieveWindowGlowBrush;
            }
        }

        #endregion

        #region Multiple language function(s)

        /// <summary>
        /// Runs only while the language manager is null. It creates the manager, subscribes to its
        /// change event, and loads translated resources unless the stored language is "eng". An
        /// exception after creation leaves the manager set, so a later call does not try again.
        /// </summary>
        private void InitLanguageResource()
        {
            #region member variable(s)

            string retrieveCultureName = string.Empty;

            #endregion

            if (m_cultureManager == null)
            {
                try
                {
                    #region multi-language

                    #region create manager and init language combo box

                    m_cultureManager = new MultiLanguagePath();
                    // Subscribed before reading the language, so a later change in the manager
                    // reaches this window.
                    m_cultureManager.MultiLanguageChanged += HandleMultiLanguageChanged;

                    #endregion

                    #region Retrieve language setting from MulltiLanguagePath

                    m_cultureManager.GetLanguage(out retrieveCultureName);

                    // For "eng", the XAML's own text stays and no language file is loaded.
                    if (string.Compare(retrieveCultureName, "eng", true, CultureInfo.InvariantCulture) == 0)
                    {
                        Console.WriteLine("Language is English.");
                        return;
                    }

                    #endregion

                    #region load multiple langauge resource

                    // The load result is not checked here; a failure is written to the console
                    // inside LoadLanguageResource.
                    LoadLanguageResource();

                    #endregion

                    #endregion
                }
                catch (Exception ex)
                {
                    #region trace log

                    Console.WriteLine(ex);

                    #endregion
                }
            }
        }

        /// <summary>
        /// Loads the language file for the current two-letter language into the window's
        /// "languageXmlDataProvider" resource and returns whether that worked.
        /// </summary>
        private bool LoadLanguageResource()
        {
            #region member variable(s)

            string languageAbbreviation = string.Empty;

            #endregion

            #region Get two letter ISO language name

            // The manager's stored language is preferred, and the system culture is used
            // otherwise.
            RetrieveTwoLetterISOLanguageName(out languageAbbreviation);

            #endregion

            #region multiple language object

            bool isLoadSucceeded = false;

            // The resource is tied to this window and the named data provider, so the bound text
            // updates in place.
            MultiLanguageResource multiLanguageResource = new MultiLanguageResource(this, "languageXmlDataProvider", STR_LANGUAGE_FILE_NAME);
            isLoadSucceeded = multiLanguageResource.LoadResource(languageAbbreviation, true);
            if (!isLoadSucceeded)
            {
                // A failed load leaves the text that was shown before.
                Console.WriteLine("MultiLanguageResource.LoadResource is failed.");
                return isLoadSucceeded;
            }

            #endregion

            return isLoadSucceeded;
        }

        /// <summary>
        /// Gives the language stored by the manager when the manager exists and IsExist reports
        /// true, otherwise the system culture's two-letter name.
        /// </summary>
        private void RetrieveTwoLetterISOLanguageName(out string pTwoLetterLanguageName)
        {
            #region member variable(s)

            string retrieveCultureName = string.Empty;

            #endregion

            pTwoLetterLanguageName = "eng";

            if (m_cultureManager != null && m_cultureManager.IsExist())
            {
                // The manager's setting takes priority over the system culture.
                m_cultureManager.GetLanguage(out retrieveCultureName);
            }
            else
            {
                #region Use culture info

                // Used before the language manager is created or when it reports no stored
                // setting.
                retrieveCultureName = CultureInfoLanguage.GetTwoLetterISOLanguageName();

                #endregion
            }

            pTwoLetterLanguageName = retrieveCultureName;
        }

        /// <summary>
        /// Reacts to a language change from the manager. It queues a reload of the language file
        /// and a flow-direction update for the shown panel, then calls ChangeUserControl with the
        /// new code straight away. Dispatcher.Invoke defaults to Send priority, above Normal, so
        /// that call runs before the queued reload.
        /// </summary>
        private void HandleMultiLanguageChanged(object sender, MultiLanguageChangedEventArgs e)
        {
            try
            {
                Application.Current.Dispatcher.BeginInvoke
                    (
                        DispatcherPriority.Normal,
                        new Action
                        (
                            delegate
                            {
                                #region multiple language panel & dialog

                                // Reloads the language file for the language now stored.
                                LoadLanguageResource();

                                // Flips the shown panel's reading direction when the new language
                                // needs it.
                                HandleLanguageChanged4DisplayFeatureFrame();

                                #endregion
                            }
                        )
                    );

                // Runs at Send priority, so it completes before the reload queued above.
                base.Dispatcher.Invoke(new AppLanguageChangedEventHandler(ChangeUserControl), new object[] { e.LanguageCode });
            }
            catch (Exception ex)
            {
                #region trace log

                DebugConsole.WriteLine(ex, EventLogEntryType.Error);

                #endregion
            }
        }

        private void RetrieveText4MultiLanguage(MessageType messageType, string textNodeName, out string pDisplayText)
        {
            if (string.IsNullOrEmpty(textNodeName) || string.IsNullOrWhiteSpace(textNodeName))
            {
                pDisplayText = string.Empty;
                return;
            }

            #region Language translate

            pDisplayText = string.Empty;

            try
            {
                MultiLanguageResource multiLanguageResource = new MultiLanguageResource(this, "languageXmlDataProvider", STR_LANGUAGE_FILE_NAME);
                multiLanguageResource.GetString(messageType, textNodeName, out pDisplayText);
            }
            catch
            {
                // no-opt, reason: value already initialized as Empty
                pDisplayText = string.Empty;
            }
            #endregion
        }

        /// <summary>
        /// Defaults to left-to-right and switches to right-to-left only when the language manager
        /// exists, supports the current language and marks it as right-to-left. For example, a
        /// language the manager does not support stays left-to-right.
        /// </summary>
        private void RetrieveFlowDirection(out FlowDirection pCurrentFlowDirection)
        {
            #region member variable(s)

            string currentCultureName = string.Empty;

            #endregion

            pCurrentFlowDirection = FlowDirection.LeftToRight;

            #region Get two letter ISO language name

            RetrieveTwoLetterISOLanguageName(out currentCultureName);

            #endregion

            // Unsupported languages or a missing manager keep the left-to-right default.
            if (m_cultureManager != null && m_cultureManager.IsSupport(currentCultureName))
            {
                if (m_cultureManager.IsFlowDirectionRightToLeft(currentCultureName))
                {
                    #region Language direction is from right to left

                    pCurrentFlowDirection = FlowDirection.RightToLeft;

                    #endregion
                }
                else
                {
                    #region Language direction is from left to right

                    pCurrentFlowDirection = FlowDirection.LeftToRight;

                    #endregion
                }
            }
        }

        /// <summary>
        /// Reads the current language and passes it on unless it is blank.
        /// </summary>
        private void HandleLanguageChanged4DisplayFeatureFrame()
        {
            #region member variable(s)

            string retrieveTwoLetterISOLanguageName = string.Empty;

            #endregion

            // get two letter language name
            RetrieveTwoLetterISOLanguageName(out retrieveTwoLetterISOLanguageName);

            // A blank language name leaves the shown panel as it is.
            if (string.IsNullOrEmpty(retrieveTwoLetterISOLanguageName) || string.IsNullOrWhiteSpace(retrieveTwoLetterISOLanguageName)) { return; }

            // handle user control from changed language
            HandleLanguageChanged4DisplayFeatureFrame(retrieveTwoLetterISOLanguageName);
        }

        /// <summary>
        /// Sets the reading direction of the panel now shown to match the given language. Only the
        /// grid's first child is changed, and only when the manager supports that language. The
        /// manager is non-null here because this path starts from its own MultiLanguageChanged
        /// event.
        /// </summary>
        private void HandleLanguageChanged4DisplayFeatureFrame(string languageAbbreviation)
        {
            #region member variable(s)

            UserControl displayedUserControl = null;
            FlowDirection userInterfaceFlowDirection = FlowDirection.LeftToRight;
            
            #endregion

            // With an empty grid there is no panel to update.
            if (MainContentPanelGrid.Children.Count == 0) { return; }
            if (string.IsNullOrEmpty(languageAbbreviation) || string.IsNullOrWhiteSpace(languageAbbreviation)) { return; }
            // Unsupported languages leave the panel's current direction.
            if (!m_cultureManager.IsSupport(languageAbbreviation)) { return; }

            #region Retrieve window

            // Only a UserControl child is updated; any other element type ends the method.
            displayedUserControl = MainContentPanelGrid.Children[0] as UserControl;
            if (displayedUserControl == null) { return; }

            #endregion
            
            // For example, a language the manager marks right-to-left gives RightToLeft, and any
            // other gives LeftToRight.
            userInterfaceFlowDirection = m_cultureManager.IsFlowDirectionRightToLeft(languageAbbreviation) ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
            if (displayedUserControl.FlowDirection != userInterfaceFlowDirection)
            {
                // Assigned only when it differs, so an unchanged panel is not laid out again.
                displayedUserControl.FlowDirection = userInterfaceFlowDirection;
            }
        }

        #endregion

        #endregion

        #endregion
    }
}
