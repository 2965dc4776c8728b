using System.Windows;
using System.Windows.Media;
using Norrano;

namespace MelleMex.Themes
{
    internal static class AppColorThemeFinder
    {
        /// <summary>
        /// Gaming boards glow red, other boards in the window's accent colour; an inactive window
        /// glows grey.
        /// </summary>
        public static Brush FindWindowGlowBrush(Window window, MotherboardProductTypes productType, bool isActive)
        {
            if (!isActive)
            {
                return Brushes.Gray;
            }

            if (productType == MotherboardProductTypes.Gaming)
            {
                return Brushes.Red;
            }

            return (window.TryFindResource("AccentColorBrush") as Brush) ?? Brushes.Gray;
        }
    }
}
