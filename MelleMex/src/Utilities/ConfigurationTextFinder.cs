/*
 * Supplies the texts for the warning dialogs used when configuring RAID, read from the language
 * file by node path through MultiLanguageFinder.Read. Each text that comes back empty or
 * whitespace is replaced by a built-in English fallback, so every output holds non-blank text. All
 * three readers share the same header node and fallback. They differ only in the description nodes
 * and buttons they read: the confirmation reader fills two descriptions with Start and Cancel
 * buttons, while the other two fill one description and an Ok button.
 */
using System.Windows;
using Norrano.MultiLanguage;

namespace MelleMex.Utilities
{
    /// <summary>
    /// Toolkit方法
    /// </summary>
    internal class ConfigurationTextFinder
    {
        #region Windows、MessageBox Warning Text

        /// <summary>
        /// Fallbacks used when the language file lacks a node. TXT_DESCRIPTION_1 is also the
        /// fallback for the Description10 and Description20 nodes.
        /// </summary>
        private const string TXT_HEADER_WARNING = "RAID Configuration Warning";
        private const string TXT_DESCRIPTION_1 = "Completing this action will permanently delete existing data on the selected disk, and cannot be undone. Back up data before continuing.";
        private const string TXT_DESCRIPTION_2 = "Are your sure want to continue?";

        /// <summary>
        /// Feeds the confirmation dialog before an array is created. The element is passed to Read,
        /// which builds the language resource from it and returns an empty string on any exception,
        /// so lookup failures end in the fallbacks.
        /// </summary>
        public static void ReadWarningText
        (
            FrameworkElement currentWindow,
            out string textHeader,
            out string textDescription,
            out string textDescription2,
            out string runButtonText,
            out string cancelButtonText
        )
        {
            string strHeader = string.Empty;
            string strDescription = string.Empty;
            string strDescription2 = string.Empty;
            string strRun = string.Empty;
            string strCancel = string.Empty;

            // Out parameters must be assigned on every path, so all five start as empty strings
            // before any lookup.
            textHeader = string.Empty;
            textDescription = string.Empty;
            textDescription2 = string.Empty;
            runButtonText = string.Empty;
            cancelButtonText = string.Empty;

            // 讀取 MessageBox Warning，Header Text
            MultiLanguageFinder.Read(currentWindow, "MelleMex/ConfigurationWarning/Header", out strHeader);
            // IsNullOrWhiteSpace alone would cover null, empty and blank; a node that holds only "
            // " still gets the fallback header.
            if (true == string.IsNullOrEmpty(strHeader) || true == string.IsNullOrWhiteSpace(strHeader))
            {
                strHeader = TXT_HEADER_WARNING;
            }

            // 讀取 MessageBox Warning，Big Text
            MultiLanguageFinder.Read(currentWindow, "MelleMex/ConfigurationWarning/Description", out strDescription);
            if (true == string.IsNullOrEmpty(strDescription) || true == string.IsNullOrWhiteSpace(strDescription))
            {
                strDescription = TXT_DESCRIPTION_1;
            }

            // 讀取 MessageBox Warning，Big Text
            MultiLanguageFinder.Read(currentWindow, "MelleMex/ConfigurationWarning/Description2", out strDescription2);
            if (true == string.IsNullOrEmpty(strDescription2) || true == string.IsNullOrWhiteSpace(strDescription2))
            {
                strDescription2 = TXT_DESCRIPTION_2;
            }

            // 讀取 MessageBox Warning，Affirmative Button Text
            MultiLanguageFinder.Read(currentWindow, "Miscellany/Start", out strRun);
            if (true == string.IsNullOrEmpty(strRun) || true == string.IsNullOrWhiteSpace(strRun))
            {
                strRun = "Start";
            }

            // 讀取 MessageBox Warning，Negative Button Text
            MultiLanguageFinder.Read(currentWindow, "Miscellany/Cancel", out strCancel);
            if (true == string.IsNullOrEmpty(strCancel) || true == string.IsNullOrWhiteSpace(strCancel))
            {
                strCancel = "Cancel";
            }

            // Outputs are assigned only after every lookup and fallback has run, so callers always
            // get the final values.
            textHeader = strHeader;
            textDescription = strDescription;
            textDescription2 = strDescription2;
            runButtonText = strRun;
            cancelButtonText = strCancel;

            return;
        }

        /// <summary>
        /// Feeds the dialog that refuses creation when a drive holds the operating system. It reads
        /// Description10, with the data-loss text as its fallback, and has only an Ok button.
        /// </summary>
        public static void ReadOSDiskWarningText
        (
            FrameworkElement currentWindow,
            out string textHeader,
            out string textDescription,
            out string okButtonText
        )
        {
            string strHeader = string.Empty;
            string strDescription = string.Empty;
            string strOk = string.Empty;

            textHeader = string.Empty;
            textDescription = string.Empty;
            okButtonText = string.Empty;

            // 讀取 MessageBox Warning，Header Text
            MultiLanguageFinder.Read(currentWindow, "MelleMex/ConfigurationWarning/Header", out strHeader);
            if (true == string.IsNullOrEmpty(strHeader) || true == string.IsNullOrWhiteSpace(strHeader))
            {
                strHeader = TXT_HEADER_WARNING;
            }

            // 讀取 MessageBox Warning，Big Text
            MultiLanguageFinder.Read(currentWindow, "MelleMex/ConfigurationWarning/Description10", out strDescription);
            if (true == string.IsNullOrEmpty(strDescription) || true == string.IsNullOrWhiteSpace(strDescription))
            {
                strDescription = TXT_DESCRIPTION_1;
            }

            // 讀取 MessageBox Warning，Affirmative Button Text
            MultiLanguageFinder.Read(currentWindow, "Miscellany/Ok", out strOk);
            if (true == string.IsNullOrEmpty(strOk) || true == string.IsNullOrWhiteSpace(strOk))
            {
                strOk = "Ok";
            }

            textHeader = strHeader;
            textDescription = strDescription;
            okButtonText = strOk;

            return;
        }

        /// <summary>
        /// Same steps as ReadOSDiskWarningText, except that the description comes from the
        /// Description20 node.
        /// </summary>
        public static void ReadSpecialCaseX8WarningText
        (
            FrameworkElement currentWindow,
            out string textHeader,
            out string textDescription,
            out string okButtonText
        )
        {
            string strHeader = string.Empty;
            string strDescription = string.Empty;
            string strOk = string.Empty;

            textHeader = string.Empty;
            textDescription = string.Empty;
            okButtonText = string.Empty;

            // 讀取 MessageBox Warning，Header Text
            MultiLanguageFinder.Read(currentWindow, "MelleMex/ConfigurationWarning/Header", out strHeader);
            if (true == string.IsNullOrEmpty(strHeader) || true == string.IsNullOrWhiteSpace(strHeader))
            {
                strHeader = TXT_HEADER_WARNING;
            }

            // 讀取 MessageBox Warning，Big Text
            MultiLanguageFinder.Read(currentWindow, "MelleMex/ConfigurationWarning/Description20", out strDescription);
            if (true == string.IsNullOrEmpty(strDescription) || true == string.IsNullOrWhiteSpace(strDescription))
            {
                strDescription = TXT_DESCRIPTION_1;
            }

            // 讀取 MessageBox Warning，Affirmative Button Text
            MultiLanguageFinder.Read(currentWindow, "Miscellany/Ok", out strOk);
            if (true == string.IsNullOrEmpty(strOk) || true == string.IsNullOrWhiteSpace(strOk))
            {
                strOk = "Ok";
            }

            // All three outputs are non-blank here, taken from the language file or from the
            // fallbacks.
            textHeader = strHeader;
            textDescription = strDescription;
            okButtonText = strOk;

            return;
        }
        #endregion
    }
}
