/*
 * Holds two string dependency properties, a title and a version text, in the WPF property system,
 * so they can be set from markup, styles or bindings. The CLR properties only wrap GetValue and
 * SetValue, and each default shown here applies until some source supplies a value.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Controls;

#endregion

namespace MelleMex.MetroUserControlers
{
    /// <summary>
    /// Interaction logic for APPVersionTextBlock.xaml
    /// </summary>
    public partial class APPVersionTextBlock : UserControl
    {
        /// <summary>
        /// The registered names must match the CLR wrapper names for markup to resolve them. The
        /// defaults are shared by every instance that has no value of its own.
        /// </summary>
        public static readonly DependencyProperty TitleTextProperty = DependencyProperty.Register("TitleText", typeof(string), typeof(APPVersionTextBlock), new UIPropertyMetadata("APP Version"));
        public static readonly DependencyProperty VersionTextProperty = DependencyProperty.Register("VersionText", typeof(string), typeof(APPVersionTextBlock), new UIPropertyMetadata("B18.1205.1"));

        public APPVersionTextBlock()
        {
            this.InitializeComponent();
        }

        public string TitleText
        {
            get
            {
                return (string)GetValue(TitleTextProperty);
            }
            set
            {
                this.SetValue(TitleTextProperty, value);
            }
        }
        public string VersionText
        {
            get
            {
                return (string)GetValue(VersionTextProperty);
            }
            set
            {
                this.SetValue(VersionTextProperty, value);
            }
        }
    }
}
