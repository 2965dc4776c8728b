// Stand-in for the maker's desktop libraries, which are not to be had here: the language and skin
// settings (kept in the registry under HKEY_CURRENT_USER\Software\Norrano and watched for change),
// the language file reader, the app-centre registry entry, XML settings files and small helpers,
// with only the members that the program calls.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace Norrano
{
    public enum MotherboardProductTypes
    {
        Others = 0,
        Gaming,
    }

    /// <summary>
    /// Polls one value of HKEY_CURRENT_USER\Software\Norrano\{key} and calls back when it changes.
    /// </summary>
    internal class RegistrySetting
    {
        private readonly string m_keyName;
        private readonly string m_valueName;
        private readonly Timer m_timer;
        private string m_lastValue;

        public RegistrySetting(string keyName, string valueName, Action<string> changed)
        {
            m_keyName = @"Software\Norrano\" + keyName;
            m_valueName = valueName;
            m_lastValue = Value;
            m_timer = new Timer(state =>
            {
                string value = Value;
                if (value != m_lastValue)
                {
                    m_lastValue = value;
                    changed(value);
                }
            }, null, 2000, 2000);
        }

        public string Value
        {
            get
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(m_keyName))
                {
                    return key?.GetValue(m_valueName) as string;
                }
            }
        }
    }
}

namespace Norrano.Diagnostics
{
    public static class DebugConsole
    {
        public static void WriteLine(Exception ex, EventLogEntryType entryType)
        {
            Trace.WriteLine(string.Format("[{0}] {1}", entryType, ex));
        }
    }
}

namespace Norrano.Globalization
{
    public static class CultureInfoLanguage
    {
        public static string GetTwoLetterISOLanguageName()
        {
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }
    }
}

namespace Norrano.Globalization.Temperature
{
    public static class TemperatureUnitConverter
    {
        public static double CelsiusToFahrenheit(double celsius)
        {
            return celsius * 9.0d / 5.0d + 32.0d;
        }
    }
}

namespace Norrano.App
{
    public class AppCenterSubprogram
    {
        public string Version { get; set; }
    }

    /// <summary>
    /// The programs that the app centre installed, under HKEY_LOCAL_MACHINE\SOFTWARE\Norrano\AppCenter.
    /// </summary>
    public class AppCenterRegistry
    {
        public void ReadInfo(string applicationName, out AppCenterSubprogram subprogram)
        {
            subprogram = null;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Norrano\AppCenter\" + applicationName))
            {
                if (key != null)
                {
                    subprogram = new AppCenterSubprogram() { Version = key.GetValue("Version") as string };
                }
            }
        }
    }
}

namespace Norrano.Xml
{
    /// <summary>
    /// Settings of type T kept in an XML file.
    /// </summary>
    public class GenericConfigurationFile<T>
        where T : class
    {
        private readonly string m_path;

        public GenericConfigurationFile(string path)
        {
            m_path = path;
        }

        public bool Exists => File.Exists(m_path);

        public void Read(ref T settings)
        {
            using (FileStream stream = File.OpenRead(m_path))
            {
                settings = (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        public void Write(T settings)
        {
            using (FileStream stream = File.Create(m_path))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, settings);
            }
        }
    }
}

namespace Norrano.SkinColor
{
    public enum GuiAccentColors
    {
        Blue = 0,
        Green,
        Orange,
        Red,
    }

    public enum AppThemeTypes
    {
        WhiteTheme = 0,
        BlackTheme,
    }

    public class GuiAccentColorChangedEventArgs : EventArgs
    {
        public GuiAccentColors AccentColor { get; set; }
    }

    public class GuiAppThemeChangedEventArgs : EventArgs
    {
        public AppThemeTypes AppTheme { get; set; }
    }

    /// <summary>
    /// The skin that the user chose (registry values AccentColor and AppTheme); the events come on
    /// a worker thread when either changes.
    /// </summary>
    public class GuiSkinInfo
    {
        private readonly RegistrySetting m_accentColor;
        private readonly RegistrySetting m_appTheme;

        public GuiSkinInfo()
        {
            m_accentColor = new RegistrySetting("SkinColor", "AccentColor", value =>
            {
                if (Enum.TryParse(value, out GuiAccentColors color))
                {
                    AccentColorChanged?.Invoke(this, new GuiAccentColorChangedEventArgs() { AccentColor = color });
                }
            });
            m_appTheme = new RegistrySetting("SkinColor", "AppTheme", value =>
            {
                if (Enum.TryParse(value, out AppThemeTypes theme))
                {
                    AppThemeChanged?.Invoke(this, new GuiAppThemeChangedEventArgs() { AppTheme = theme });
                }
            });
        }

        public event EventHandler<GuiAccentColorChangedEventArgs> AccentColorChanged;

        public event EventHandler<GuiAppThemeChangedEventArgs> AppThemeChanged;
    }
}

namespace Norrano.MultiLanguage
{
    /// <summary>
    /// Which text of a node: its text.
    /// </summary>
    public enum MessageType
    {
        Text = 0,
    }

    public class MultiLanguageChangedEventArgs : EventArgs
    {
        public string LanguageCode { get; set; }
    }

    /// <summary>
    /// The language that the user chose (registry value Language, a language code such as "en");
    /// MultiLanguageChanged comes on a worker thread when it changes.
    /// </summary>
    public class MultiLanguagePath
    {
        private readonly RegistrySetting m_language;

        public MultiLanguagePath()
        {
            m_language = new RegistrySetting("MultiLanguage", "Language", value =>
                MultiLanguageChanged?.Invoke(this, new MultiLanguageChangedEventArgs() { LanguageCode = value }));
        }

        public event EventHandler<MultiLanguageChangedEventArgs> MultiLanguageChanged;

        public bool IsExist()
        {
            return !string.IsNullOrEmpty(m_language.Value);
        }

        /// <summary>
        /// The chosen language, else the system's.
        /// </summary>
        public void GetLanguage(out string languageCode)
        {
            languageCode = IsExist() ? m_language.Value : CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }

        public bool IsSupport(string languageCode)
        {
            return Culture(languageCode) != null;
        }

        public bool IsFlowDirectionRightToLeft(string languageCode)
        {
            return Culture(languageCode)?.TextInfo.IsRightToLeft ?? false;
        }

        private static CultureInfo Culture(string languageCode)
        {
            try
            {
                return string.IsNullOrWhiteSpace(languageCode) ? null : new CultureInfo(languageCode);
            }
            catch (CultureNotFoundException)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// The language file beside the program: a MultiLanguage root with one Language element a
    /// language (attribute Code), under which the texts are found by path. It is loaded into the
    /// XmlDataProvider that the element finds under the resource key, so bindings follow it.
    /// </summary>
    public class MultiLanguageResource
    {
        private const string DEFAULT_LANGUAGE = "en";

        private readonly FrameworkElement m_element;
        private readonly string m_resourceKey;
        private readonly string m_path;

        public MultiLanguageResource(FrameworkElement element, string resourceKey, string fileName)
        {
            m_element = element;
            m_resourceKey = resourceKey;
            m_path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
        }

        /// <summary>
        /// Points the data provider at the language; with fallBackToDefault a language the file
        /// lacks gives English instead of failing.
        /// </summary>
        public bool LoadResource(string languageCode, bool fallBackToDefault)
        {
            XmlDataProvider provider = m_element.TryFindResource(m_resourceKey) as XmlDataProvider;
            XmlDocument document = new XmlDocument();

            if (provider == null || !File.Exists(m_path))
            {
                return false;
            }

            document.Load(m_path);
            if (document.SelectSingleNode(LanguagePath(languageCode)) == null)
            {
                if (!fallBackToDefault || document.SelectSingleNode(LanguagePath(DEFAULT_LANGUAGE)) == null)
                {
                    return false;
                }

                languageCode = DEFAULT_LANGUAGE;
            }

            provider.Document = document;
            provider.XPath = LanguagePath(languageCode);
            return true;
        }

        public void GetString(string textPath, out string text)
        {
            GetString(MessageType.Text, textPath, out text);
        }

        /// <summary>
        /// The text at the path under the loaded language (English before any is loaded); empty
        /// when there is none.
        /// </summary>
        public void GetString(MessageType messageType, string textPath, out string text)
        {
            XmlDataProvider provider = m_element.TryFindResource(m_resourceKey) as XmlDataProvider;
            XmlNode node;

            text = string.Empty;
            if (provider != null && provider.Document == null)
            {
                LoadResource(DEFAULT_LANGUAGE, true);
            }

            node = provider?.Document?.SelectSingleNode(provider.XPath + "/" + textPath);
            if (node != null)
            {
                text = node.InnerText;
            }
        }

        private static string LanguagePath(string languageCode)
        {
            return string.Format("/MultiLanguage/Language[@Code='{0}']", languageCode);
        }
    }
}
