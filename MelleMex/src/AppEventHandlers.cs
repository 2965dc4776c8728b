using Norrano.SkinColor;

namespace MelleMex
{
    /// <summary>
    /// Handlers that MainWindow invokes on its dispatcher when the skin or the language changes.
    /// </summary>
    public delegate void AppAccentColorChangedEventHandler(GuiAccentColors newAccentColor);

    public delegate void AppThemeChangedEventHandler(AppThemeTypes newAppTheme);

    public delegate void AppLanguageChangedEventHandler(string newLanguageCode);
}
