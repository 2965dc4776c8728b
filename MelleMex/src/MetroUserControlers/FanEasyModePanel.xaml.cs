/*
 * Presents a fan profile choice as a group of toggle buttons that act like radio buttons with no
 * way to deselect. A Checked button's Tag is converted to a fan profile and stored in Mode, the
 * other toggle buttons are unchecked, and a bubbling SelectionChanged event carries the new
 * profile upward. Setting Mode from outside runs OnModeChanged, which sets the three named buttons
 * to match. An Unchecked handler re-checks a button if no button would remain checked. The
 * SkipIsCheckedEvent flag keeps that re-check from being reported as a new selection.
 */
#region Using Directives

using Norrano.Hardware.Storage.Controller.RAID;
using EnvironmentController = Norrano.Hardware.Storage.Controller.RAID.EnvironmentController;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


#endregion

namespace MelleMex.MetroUserControlers
{
    /// <summary>
    /// Event data for SelectionChanged. Listeners receive it as RoutedEventArgs and must cast it to
    /// read NewSelection.
    /// </summary>
    public class RAIDCardFanProfileButtonClickRoutedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Set only in the constructor; the private setter keeps it fixed once the event is raised.
        /// </summary>
        public EnvironmentController.RAIDFanProfileTypes NewSelection
        {
            get;
            private set;
        }

        public RAIDCardFanProfileButtonClickRoutedEventArgs(RoutedEvent routedEvent, EnvironmentController.RAIDFanProfileTypes newSelection)
            : base(routedEvent)
        {
            NewSelection = newSelection;
        }
    }

    /// <summary>
    /// Interaction logic for FanEasyModePanel.xaml
    /// </summary>
    public partial class FanEasyModePanel : UserControl
    {
        /// <summary>
        /// Raised by the Unchecked handler just before it re-checks a button, and cleared by the
        /// next Checked event, which the re-check raises at once.
        /// </summary>
        private bool m_bSkipIsCheckedEvent = false;
        public bool SkipIsCheckedEvent
        {
            get
            {
                return m_bSkipIsCheckedEvent;
            }
            private set
            {
                m_bSkipIsCheckedEvent = value;
            }
        }
        public FanEasyModePanel()
        {
            this.InitializeComponent();
        }


        #region Dependency property declaration

        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged",
            RoutingStrategy.Bubble,
            typeof(System.Windows.RoutedEventHandler),
            typeof(FanEasyModePanel));
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(FanEasyModePanel),
            new UIPropertyMetadata("Fan Mode"));
        /// <summary>
        /// The callback runs only when the effective value actually changes, so setting Mode to its
        /// current value leaves the buttons untouched.
        /// </summary>
        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register("Mode", typeof(EnvironmentController.RAIDFanProfileTypes), typeof(FanEasyModePanel),
            new UIPropertyMetadata(EnvironmentController.RAIDFanProfileTypes.None, new PropertyChangedCallback(OnModeChanged)));

        public static readonly DependencyProperty SilentTextProperty = DependencyProperty.Register("SilentText", typeof(string), typeof(FanEasyModePanel),
            new UIPropertyMetadata("Silent"));
        public static readonly DependencyProperty BalanceTextProperty = DependencyProperty.Register("BalanceText", typeof(string), typeof(FanEasyModePanel),
            new UIPropertyMetadata("Balanced"));
        public static readonly DependencyProperty PerformanceTextProperty = DependencyProperty.Register("PerformanceText", typeof(string), typeof(FanEasyModePanel),
            new UIPropertyMetadata("Performance"));
        #endregion
        #region Properties
        #endregion

        #region Events
        /// <summary>
        /// Adds and removes handlers through the routed event system rather than a delegate field,
        /// so handlers attached on ancestors also see the bubbled event.
        /// </summary>
        public event RoutedEventHandler SelectionChanged
        {
            add { this.AddHandler(SelectionChangedEvent, value); }
            remove { this.RemoveHandler(SelectionChangedEvent, value); }
        }
        #endregion
        #region Public methods

        public string Title
        {
            get { return (string)this.GetValue(TitleProperty); }
            set { this.SetValue(TitleProperty, value); }
        }

        public EnvironmentController.RAIDFanProfileTypes Mode
        {
            get { return (EnvironmentController.RAIDFanProfileTypes)this.GetValue(ModeProperty); }
            set { this.SetValue(ModeProperty, value); }
        }

        public string SilentText
        {
            get { return (string)this.GetValue(SilentTextProperty); }
            set { this.SetValue(SilentTextProperty, value); }
        }
        public string BalanceText
        {
            get { return (string)this.GetValue(BalanceTextProperty); }
            set { this.SetValue(BalanceTextProperty, value); }
        }
        public string PerformanceText
        {
            get { return (string)this.GetValue(PerformanceTextProperty); }
            set { this.SetValue(PerformanceTextProperty, value); }
        }
        #endregion
        #region Private methods
        /// <summary>
        /// Raises a SelectionChanged event so that the consumer
        /// of this control can handle the new fan profile selection.
        /// </summary>
        /// <param name="newSelection">The newly selected fan profile.</param>
        protected void RaiseSelectionChangedEvent(EnvironmentController.RAIDFanProfileTypes newSelection)
        {
            RAIDCardFanProfileButtonClickRoutedEventArgs eventData;
            // Raised on this control, so with the Bubble strategy any ancestor that handles
            // SelectionChanged receives it after handlers on the control itself.
            eventData = new RAIDCardFanProfileButtonClickRoutedEventArgs(SelectionChangedEvent, newSelection);

            //// Bubble up the events.
            this.RaiseEvent(eventData);
        }

        /// <summary>
        /// Returns true only if the grid has at least one child and no ToggleButton child has
        /// IsChecked other than false. A null (indeterminate) state counts as checked. Children
        /// that are not toggle buttons are ignored. An empty grid returns false.
        /// </summary>
        private bool CheckAllUnchecked()
        {
            bool result =false;
            if (this.LayoutRootGrid.Children.Count == 0)
            {
                return result;
            }
            result = true;
            for (int index = 0; index < this.LayoutRootGrid.Children.Count; index++)
            {
                ToggleButton currentToggleButton = this.LayoutRootGrid.Children[index] as ToggleButton;
                if (currentToggleButton != null)
                {
                    if (currentToggleButton.IsChecked == false)
                        continue;
                    result = false;
                    break;

                }

            }


            return result;
        }
        /// <summary>
        /// Works from the three named buttons, not from their Tags, so each button's Tag must hold
        /// the value of the profile it is compared with here. A profile matching none of them, such
        /// as None, sets all three to false.
        /// </summary>
        private void HandleOnModeChanged(EnvironmentController.RAIDFanProfileTypes newFanProfile)
        {
            this.silentModeToggleButton.IsChecked = newFanProfile == EnvironmentController.RAIDFanProfileTypes.Silent;
            this.balanceModeToggleButton.IsChecked = newFanProfile == EnvironmentController.RAIDFanProfileTypes.Balanced;
            this.performanceModeToggleButton.IsChecked = newFanProfile == EnvironmentController.RAIDFanProfileTypes.Performance;

        }
        #endregion
        #region Event Handler
        private void FanModeToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("ProductButton_Checked is enter.");
            ToggleButton senderButton = sender as ToggleButton;
            if (senderButton == null)
            {
                e.Handled = false;
                return;
            }
            // Consumes the flag set by the Unchecked handler. Mode stays as it is and no
            // SelectionChanged is raised for the button that was only being restored.
            if (SkipIsCheckedEvent)
            {
                SkipIsCheckedEvent = false;
                e.Handled = true;
                return;
            }
            // Convert.ToInt32 accepts a numeric string or number. For example, a Tag of "2" gives
            // 2, which is cast to whichever profile has that value. A null Tag gives 0, and
            // non-numeric text throws FormatException.
            EnvironmentController.RAIDFanProfileTypes newMode = (EnvironmentController.RAIDFanProfileTypes)Convert.ToInt32(senderButton.Tag);            
            // Runs OnModeChanged when the value differs. That sets the named buttons to match and
            // may raise Unchecked on the others before the loop below runs.
            this.Mode = newMode;

            // Each button unchecked here raises Unchecked. CheckAllUnchecked then finds the sender
            // still checked, so that handler does not restore anything.
            for (int index = 0; index < this.LayoutRootGrid.Children.Count; index++)
            {
                ToggleButton currentToggleButton = this.LayoutRootGrid.Children[index] as ToggleButton;
                if (currentToggleButton != null)
                {
                    EnvironmentController.RAIDFanProfileTypes currentProduct = (EnvironmentController.RAIDFanProfileTypes)Convert.ToInt32(currentToggleButton.Tag);

                    if (newMode != currentProduct)
                    {

                        currentToggleButton.IsChecked = false;

                    }

                }
            }
            // Stops the Checked event from bubbling further. Consumers see the choice only through
            // SelectionChanged, raised after the buttons are consistent.
            e.Handled = true;
            RaiseSelectionChangedEvent(newMode);
        }
        /// <summary>
        /// Keeps one button checked. Clicking the already checked button unchecks it, finds nothing
        /// else checked, and checks it again.
        /// </summary>
        private void FanModeToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            ToggleButton senderButton = sender as ToggleButton;
            if (senderButton == null)
            {
                e.Handled = false;
                return;
            }
            e.Handled = true;
            if (!CheckAllUnchecked())
            {
                return;
            }
            // The flag must be set before IsChecked, because assigning true raises Checked at once
            // and that handler reads the flag.
            SkipIsCheckedEvent = true;
            senderButton.IsChecked = true;

        }
        #endregion

        /// <summary>
        /// Registered as the Mode callback. The cast guards against any other owner type.
        /// </summary>
        private static void OnModeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            FanEasyModePanel currentFanModePanel = obj as FanEasyModePanel;
            if (currentFanModePanel == null)
            {
                return;
            }
            EnvironmentController.RAIDFanProfileTypes newFanProfile = (EnvironmentController.RAIDFanProfileTypes)args.NewValue;

            currentFanModePanel.HandleOnModeChanged(newFanProfile);
        }

    }
}
