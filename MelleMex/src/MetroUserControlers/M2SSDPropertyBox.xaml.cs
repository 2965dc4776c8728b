/*
 * Stores a slot number, model text, capacity and an IsPlugIn flag as dependency properties. When
 * IsPlugIn changes, a static callback passes the new value to HandleOnIsPlugInChanged. That method
 * recolors two child elements and passes the flag to the child summary box. The other properties
 * have no callbacks and are only stored.
 */
#region Using Directives

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

#endregion

namespace MelleMex.MetroUserControlers
{
    /// <summary>
    /// Interaction logic for M2SSDPropertyBox.xaml
    /// </summary>
    public partial class M2SSDPropertyBox : UserControl
    {
        #region Dependency property declaration

        /// <summary>
        /// The callback runs only on a real change. An instance that keeps the default false never
        /// runs it, so its children keep the foreground from their markup until the flag has been
        /// true once.
        /// </summary>
        public static readonly DependencyProperty IsPlugInProperty = DependencyProperty.Register("IsPlugIn", typeof(bool), typeof(M2SSDPropertyBox),
            new UIPropertyMetadata(false, new PropertyChangedCallback(OnIsPlugInChanged)));
        /// <summary>
        /// The default slot number starts at 1 and does not depend on any list position.
        /// </summary>
        public static readonly DependencyProperty SlotIndexProperty = DependencyProperty.Register("SlotIndex", typeof(int), typeof(M2SSDPropertyBox),
            new UIPropertyMetadata(1));

        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register("Model", typeof(string), typeof(M2SSDPropertyBox),
            new UIPropertyMetadata("Model"));
        public static readonly DependencyProperty CapacityProperty = DependencyProperty.Register("Capacity", typeof(double), typeof(M2SSDPropertyBox),
            new UIPropertyMetadata(0.00));

        #endregion
        #region Constructors
        public M2SSDPropertyBox()
        {
            this.InitializeComponent();
        }




        #endregion

        #region Properties

        public bool IsPlugIn
        {
            get { return (bool)this.GetValue(IsPlugInProperty); }
            set { this.SetValue(IsPlugInProperty, value); }
        }

        public int SlotIndex
        {
            get { return (int)this.GetValue(SlotIndexProperty); }
            set { this.SetValue(SlotIndexProperty, value); }
        }
        public string Model
        {
            get { return (string)this.GetValue(ModelProperty); }
            set { this.SetValue(ModelProperty, value); }
        }
        public double Capacity
        {
            get { return (double)this.GetValue(CapacityProperty); }
            set { this.SetValue(CapacityProperty, value); }
        }
        #endregion
        #region Event handler

        /// <summary>
        /// When the flag is true, both children take this control's own Foreground. When it is
        /// false, both share one gray brush made from RGB 125, 125, 125.
        /// </summary>
        private void HandleOnIsPlugInChanged(bool bIsPlugIn)
        {
            if (bIsPlugIn)
            {

                // Copies the brush that is current when this runs. This is an assignment, not a
                // binding, so a later change to this control's Foreground is not followed until
                // the flag changes again.
                this.locationTextBlock.Foreground = this.Foreground;
                this.diskM2SSDSummaryBox.Foreground = this.Foreground;
            }
            else
            {
                this.locationTextBlock.Foreground = new SolidColorBrush(Color.FromRgb(125, 125, 125));
                // Reuses the brush just created, so both children share one gray instance.
                this.diskM2SSDSummaryBox.Foreground = this.locationTextBlock.Foreground;

            }

            // Writing only when the value differs means that if the values already match, no local
            // value is set and any binding on the child's IsPlugIn stays in place.
            if (this.diskM2SSDSummaryBox.IsPlugIn != bIsPlugIn)
            {
                this.diskM2SSDSummaryBox.IsPlugIn = bIsPlugIn;
            }
        }

        #endregion


        #region Private methods
        /// <summary>
        /// Static because dependency property callbacks are registered once per type. The instance
        /// comes from obj and the new value from args.NewValue.
        /// </summary>
        private static void OnIsPlugInChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            M2SSDPropertyBox currentBox = obj as M2SSDPropertyBox;
            if (currentBox == null)
            {
                return;
            }
            bool bIsPlugIn = (bool)args.NewValue;
            currentBox.HandleOnIsPlugInChanged(bIsPlugIn);
        }


        #endregion
    }
}
