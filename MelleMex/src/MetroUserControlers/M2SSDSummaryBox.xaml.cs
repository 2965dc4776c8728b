/*
 * Holds the plug-in state, model text and capacity of one M.2 drive as WPF dependency properties,
 * so they can be bound or styled and changes raise property notifications; the class does no work
 * beyond wrapping GetValue and SetValue.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace MelleMex.MetroUserControlers
{
    /// <summary>
    /// M2SSDSummaryBox.xaml 的互動邏輯
    /// </summary>
    public partial class M2SSDSummaryBox : UserControl
    {
        #region Dependency Properties
        public static readonly DependencyProperty IsPlugInProperty
            = DependencyProperty.Register("IsPlugIn",
                                          typeof(bool),
                                          typeof(M2SSDSummaryBox),
                                          new UIPropertyMetadata(false));

        /// <summary>
        /// Until a model is assigned, this reads back as the literal text "Model" rather than an
        /// empty string.
        /// </summary>
        public static readonly DependencyProperty ModelProperty
            = DependencyProperty.Register("Model",
                                          typeof(string),
                                          typeof(M2SSDSummaryBox),
                                          new UIPropertyMetadata("Model"));

        /// <summary>
        /// The CLR wrapper below takes Double, so integer sizes convert implicitly there, but
        /// SetValue(CapacityProperty, ...) with a boxed integer fails WPF's type check.
        /// </summary>
        public static readonly DependencyProperty CapacityProperty
            = DependencyProperty.Register("Capacity",
                                          typeof(double),
                                          typeof(M2SSDSummaryBox),
                                          new UIPropertyMetadata(0.00d));
        #endregion

        #region Initialization
        public M2SSDSummaryBox()
        {
            this.InitializeComponent();
        }
        #endregion

        #region Properties
        /// <summary>
        /// These wrappers only call GetValue and SetValue. WPF bindings and styles set the
        /// dependency property directly and skip the accessors, so logic added here would not run
        /// for them.
        /// </summary>
        public Boolean IsPlugIn
        {
            get { return (bool)GetValue(IsPlugInProperty); }
            set { SetValue(IsPlugInProperty, value); }
        }

        public String Model
        {
            get { return (string)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public Double Capacity
        {
            get { return (double)GetValue(CapacityProperty); }
            set { SetValue(CapacityProperty, value); }
        }
        #endregion
    }
}
