/*
 * Declares a single boolean dependency property, IsPlugIn, which defaults to false. The class
 * registers no change callback, so nothing in its code reacts when the flag changes.
 */
#region Using Directives

using System.Windows;
using System.Windows.Controls;

#endregion

namespace MelleMex.MetroUserControlers
{
    /// <summary>
    /// Interaction logic for M2SSDBox.xaml
    /// </summary>
    public partial class M2SSDBox : UserControl
    {
        #region Dependency property declaration

        /// <summary>
        /// No PropertyChangedCallback is given, so changing the flag runs no code in this class.
        /// </summary>
        public static readonly DependencyProperty IsPlugInProperty = DependencyProperty.Register("IsPlugIn", typeof(bool), typeof(M2SSDBox),
            new UIPropertyMetadata(false));

        #endregion
        #region Constructors
        public M2SSDBox()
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
        #endregion
    }
}
