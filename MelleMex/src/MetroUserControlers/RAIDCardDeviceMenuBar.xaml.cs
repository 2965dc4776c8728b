using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MelleMex.MetroUserControlers
{
    /// <summary>
    /// Carries the index of the chosen card with SelectionChanged.
    /// </summary>
    public class RAIDCardSelectionChangedRoutedEventArgs : RoutedEventArgs
    {
        public int NewSelection { get; private set; }

        public RAIDCardSelectionChangedRoutedEventArgs(RoutedEvent routedEvent, int newSelection)
            : base(routedEvent)
        {
            NewSelection = newSelection;
        }
    }

    /// <summary>
    /// One button a scanned card; exactly one is checked once there are cards.
    /// </summary>
    public partial class RAIDCardDeviceMenuBar : UserControl
    {
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RAIDCardDeviceMenuBar));

        public RAIDCardDeviceMenuBar()
        {
            this.InitializeComponent();

            // Stays -1 until InitializeDeviceInfo chooses a card.
            this.SelectedIndex = -1;
        }

        public event RoutedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        /// <summary>
        /// -1 while no card is chosen.
        /// </summary>
        public int SelectedIndex { get; private set; }

        /// <summary>
        /// Rebuilds the buttons for this many cards and chooses the first.
        /// </summary>
        public void InitializeDeviceInfo(int deviceCount)
        {
            this.deviceStackPanel.Children.Clear();
            // Reset before rebuilding so that Select(0) always raises SelectionChanged, even when
            // card 0 was already the choice before the rebuild.
            this.SelectedIndex = -1;

            // A count of 0 or less leaves no buttons, SelectedIndex at -1 and no event.
            for (int index = 0; index < deviceCount; index++)
            {
                // Tag holds the boxed index that the click handler reads back.
                ToggleButton deviceToggleButton = new ToggleButton() { Content = string.Format("RAID {0}", index + 1), Tag = index };
                deviceToggleButton.Click += DeviceToggleButton_Click;
                this.deviceStackPanel.Children.Add(deviceToggleButton);
            }

            if (deviceCount > 0)
            {
                Select(0);
            }
        }

        private void DeviceToggleButton_Click(object sender, RoutedEventArgs e)
        {
            Select((int)((ToggleButton)sender).Tag);
        }

        private void Select(int newSelection)
        {
            // The check marks are set before the test below, because clicking the chosen button
            // unchecks it and it has to be checked again even when the choice stays the same.
            for (int index = 0; index < this.deviceStackPanel.Children.Count; index++)
            {
                ((ToggleButton)this.deviceStackPanel.Children[index]).IsChecked = (index == newSelection);
            }

            // Choosing the card that is already chosen raises no event.
            if (this.SelectedIndex == newSelection)
            {
                return;
            }

            this.SelectedIndex = newSelection;
            RaiseEvent(new RAIDCardSelectionChangedRoutedEventArgs(SelectionChangedEvent, newSelection));
        }
    }
}
