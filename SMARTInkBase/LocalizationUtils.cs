using System.Globalization;

namespace SMARTInkBase
{
    public class LocalizationUtils
    {
        private static readonly LocalizationUtils _instance = new LocalizationUtils();

        public static LocalizationUtils GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// The UI language: zh_TW or zh_CN for Chinese, else the two-letter language name (ja, ko, en ...).
        /// </summary>
        public string GetLocale()
        {
            CultureInfo culture = CultureInfo.CurrentUICulture;
            string language = culture.TwoLetterISOLanguageName;
            if (language != "zh")
                return language;
            string name = culture.Name;
            bool traditional = name.Contains("Hant") || name.EndsWith("TW") || name.EndsWith("HK") || name.EndsWith("MO");
            return traditional ? "zh_TW" : "zh_CN";
        }

        public bool CheckLangRtoL()
        {
            return CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft;
        }
    }
}
