// Stand-in for MahApps.Metro, which is not to be had here: the window, dialog and theme members
// that the program calls, in plain WPF.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MahApps.Metro
{
    /// <summary>
    /// An accent colour: its resources are AccentColor and AccentColorBrush.
    /// </summary>
    public class Accent
    {
        public Accent(string name, Color color)
        {
            Name = name;
            Resources = new ResourceDictionary();
            Resources["AccentColor"] = color;
            Resources["AccentColorBrush"] = new SolidColorBrush(color);
        }

        public string Name { get; }

        public ResourceDictionary Resources { get; }
    }

    /// <summary>
    /// A base theme: its resources are WhiteBrush (background) and BlackBrush (text).
    /// </summary>
    public class AppTheme
    {
        public AppTheme(string name, Color background, Color text)
        {
            Name = name;
            Resources = new ResourceDictionary();
            Resources["WhiteBrush"] = new SolidColorBrush(background);
            Resources["BlackBrush"] = new SolidColorBrush(text);
        }

        public string Name { get; }

        public ResourceDictionary Resources { get; }
    }

    public static class ThemeManager
    {
        private static readonly List<AppTheme> s_appThemes = new List<AppTheme>()
        {
            new AppTheme("WhiteTheme", Colors.White, Colors.Black),
            new AppTheme("BlackTheme", Color.FromRgb(0x25, 0x25, 0x25), Colors.White),
        };

        public static IEnumerable<Accent> Accents { get; } = new List<Accent>()
        {
            new Accent("Blue", Color.FromRgb(0x11, 0x9E, 0xDA)),
            new Accent("Green", Color.FromRgb(0x60, 0xA9, 0x17)),
            new Accent("Orange", Color.FromRgb(0xFA, 0x68, 0x00)),
            new Accent("Red", Color.FromRgb(0xE5, 0x14, 0x00)),
        };

        public static Accent GetAccent(string name)
        {
            return Accents.FirstOrDefault(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public static AppTheme GetAppTheme(string name)
        {
            return s_appThemes.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The theme and accent merged into the application's resources; the first of each when
        /// none is.
        /// </summary>
        public static Tuple<AppTheme, Accent> DetectAppStyle(Application application)
        {
            IList<ResourceDictionary> merged = application.Resources.MergedDictionaries;

            return Tuple.Create(
                s_appThemes.FirstOrDefault(t => merged.Contains(t.Resources)) ?? s_appThemes[0],
                Accents.FirstOrDefault(a => merged.Contains(a.Resources)) ?? Accents.First());
        }

        public static void ChangeAppStyle(Application application, Accent newAccent, AppTheme newTheme)
        {
            IList<ResourceDictionary> merged = application.Resources.MergedDictionaries;

            foreach (ResourceDictionary old in Accents.Select(a => a.Resources).Concat(s_appThemes.Select(t => t.Resources)).ToList())
            {
                merged.Remove(old);
            }

            merged.Add(newTheme.Resources);
            merged.Add(newAccent.Resources);
        }
    }
}

namespace MahApps.Metro.Controls
{
    using MahApps.Metro.Controls.Dialogs;

    /// <summary>
    /// A window in the theme's WhiteBrush (background) and BlackBrush (text), whose border glows in
    /// GlowBrush while active and in NonActiveGlowBrush otherwise.
    /// </summary>
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty GlowBrushProperty =
            DependencyProperty.Register("GlowBrush", typeof(Brush), typeof(MetroWindow), new PropertyMetadata(null, OnGlowChanged));

        public static readonly DependencyProperty NonActiveGlowBrushProperty =
            DependencyProperty.Register("NonActiveGlowBrush", typeof(Brush), typeof(MetroWindow), new PropertyMetadata(null, OnGlowChanged));

        public MetroWindow()
        {
            MetroDialogOptions = new MetroDialogSettings();
            SetResourceReference(BackgroundProperty, "WhiteBrush");
            SetResourceReference(ForegroundProperty, "BlackBrush");
            Activated += (sender, e) => ShowGlow();
            Deactivated += (sender, e) => ShowGlow();
        }

        public MetroDialogSettings MetroDialogOptions { get; set; }

        public Brush GlowBrush
        {
            get { return (Brush)GetValue(GlowBrushProperty); }
            set { SetValue(GlowBrushProperty, value); }
        }

        public Brush NonActiveGlowBrush
        {
            get { return (Brush)GetValue(NonActiveGlowBrushProperty); }
            set { SetValue(NonActiveGlowBrushProperty, value); }
        }

        private static void OnGlowChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((MetroWindow)obj).ShowGlow();
        }

        private void ShowGlow()
        {
            BorderBrush = IsActive ? GlowBrush : NonActiveGlowBrush;
            BorderThickness = new Thickness(BorderBrush == null ? 0 : 1);
        }
    }
}

namespace MahApps.Metro.Controls.Dialogs
{
    public enum MetroDialogColorScheme
    {
        Theme = 0,
        Accented,
    }

    public enum MessageDialogStyle
    {
        Affirmative = 0,
        AffirmativeAndNegative,
    }

    public enum MessageDialogResult
    {
        Canceled = -1,
        Negative = 0,
        Affirmative = 1,
    }

    public class MetroDialogSettings
    {
        public MetroDialogSettings()
        {
            AffirmativeButtonText = "OK";
            NegativeButtonText = "Cancel";
            OwnerCanCloseWithDialog = false;
        }

        public string AffirmativeButtonText { get; set; }

        public string NegativeButtonText { get; set; }

        public MetroDialogColorScheme ColorScheme { get; set; }

        /// <summary>
        /// Whether the owner window may be closed while the dialog is open.
        /// </summary>
        public bool OwnerCanCloseWithDialog { get; set; }
    }

    public class BaseMetroDialog : ContentControl
    {
        public BaseMetroDialog(MetroWindow owningWindow, MetroDialogSettings settings)
        {
            DialogSettings = settings ?? owningWindow?.MetroDialogOptions ?? new MetroDialogSettings();
        }

        public MetroDialogSettings DialogSettings { get; }
    }

    /// <summary>
    /// Shows a dialog in a borderless window over its owner, coloured by the settings' scheme.
    /// </summary>
    public static class DialogManager
    {
        public static Task ShowMetroDialogAsync(MetroWindow window, BaseMetroDialog dialog)
        {
            Host(window, dialog, dialog.DialogSettings).Show();
            return Task.FromResult(true);
        }

        public static Task HideMetroDialogAsync(MetroWindow window, BaseMetroDialog dialog)
        {
            Window host = Window.GetWindow(dialog);
            if (host != null && host != window)
            {
                host.Close();
                host.Content = null;
            }

            return Task.FromResult(true);
        }

        public static Task<MessageDialogResult> ShowMessageAsync(MetroWindow window, string title, string message,
            MessageDialogStyle style = MessageDialogStyle.Affirmative, MetroDialogSettings settings = null)
        {
            MessageDialogResult result = MessageDialogResult.Canceled;
            StackPanel buttons = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            StackPanel content = new StackPanel() { Margin = new Thickness(20) };
            Window host;

            settings = settings ?? window.MetroDialogOptions;
            content.Children.Add(new TextBlock() { Text = title, FontSize = 20 });
            content.Children.Add(new TextBlock() { Text = message, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 10, 0, 10) });
            content.Children.Add(buttons);
            host = Host(window, content, settings);

            buttons.Children.Add(Button(settings.AffirmativeButtonText, () => { result = MessageDialogResult.Affirmative; host.Close(); }));
            if (style == MessageDialogStyle.AffirmativeAndNegative)
            {
                buttons.Children.Add(Button(settings.NegativeButtonText, () => { result = MessageDialogResult.Negative; host.Close(); }));
            }

            // Blocks until a button closes the window and returns a finished task, unlike MahApps,
            // whose task completes later, when the user answers.
            host.ShowDialog();
            return Task.FromResult(result);
        }

        private static Button Button(string text, Action click)
        {
            Button button = new Button() { Content = text, MinWidth = 80, Margin = new Thickness(5, 0, 0, 0) };
            button.Click += (sender, e) => click();
            return button;
        }

        private static Window Host(MetroWindow owner, object content, MetroDialogSettings settings)
        {
            Window host = new Window()
            {
                Owner = owner,
                Content = content,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                SizeToContent = SizeToContent.Height,
                Width = (owner != null) ? owner.ActualWidth : 480,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                FlowDirection = (content as FrameworkElement)?.FlowDirection ?? FlowDirection.LeftToRight
            };

            if (settings.ColorScheme == MetroDialogColorScheme.Accented)
            {
                host.SetResourceReference(Control.BackgroundProperty, "AccentColorBrush");
            }

            if (!settings.OwnerCanCloseWithDialog && owner != null)
            {
                System.ComponentModel.CancelEventHandler keepOpen = (sender, e) => e.Cancel = true;
                owner.Closing += keepOpen;
                host.Closed += (sender, e) => owner.Closing -= keepOpen;
            }

            return host;
        }
    }
}
