using System.Windows;
using Norrano.MultiLanguage;

namespace MelleMex.Utilities
{
    /// <summary>
    /// Toolkit方法
    /// </summary>
    internal static class MultiLanguageFinder
    {
        #region Multi-language

        // ！！！IMPORTANT！！！：
        // " 多國語系檔" 及 "XmlDataProvider ResourceKey" 記得依產品需求不同，
        // 要在這裡，進行變更！！！
        private const string STR_LANGUAGE_FILE_NAME = "MelleMex.xml";

        // WPF
        // XmlDataProvider ResourceKey
        // WinForm
        // XmlDataProvider ID
        private const string STR_XML_DATA_PROVIDER_RESOURCE_KEY = "languageXmlDataProvider";

        /// <summary>
        /// 讀取多國語系檔某語系下的指定節點顯示文字
        /// </summary>
        /// <param name="currentWindow">目前做用的Window或UserControl</param>
        /// <param name="textNodeName">節點名稱(e.g. "MelleMex/ConfigurationWarning/Header")</param>
        /// <param name="pDisplayText">顯示文字</param>
        public static void Read(FrameworkElement currentWindow, string textNodeName, out string pDisplayText)
        {
            // A blank node name returns an empty string without touching the language file.
            // Callers treat an empty result as "use the fallback".
            if (true == string.IsNullOrEmpty(textNodeName) || true == string.IsNullOrWhiteSpace(textNodeName))
            {
                pDisplayText = string.Empty;
                return;
            }

            pDisplayText = string.Empty;

            // 比對目前做用的Window使用者選擇的語系，並取值....
            try
            {
                // A new resource reader is built on every call, against this element's
                // XmlDataProvider resource and the language file named above. The file name and
                // resource key must match what the product ships.
                MultiLanguageResource objMultiLanguageResource = new MultiLanguageResource(currentWindow,
                    STR_XML_DATA_PROVIDER_RESOURCE_KEY, STR_LANGUAGE_FILE_NAME);

                // The node name is an XPath-like path under the chosen language, e.g.
                // "MelleMex/ConfigurationWarning/Header".
                objMultiLanguageResource.GetString((textNodeName), out pDisplayText);
            }
            catch
            {
                // Any failure, such as a missing provider, missing file or unreadable node, gives
                // an empty string rather than an exception. Callers therefore cannot tell "not
                // found" apart from an error.
                pDisplayText = string.Empty;
            }
        }
        #endregion Multi-language
    }
}
