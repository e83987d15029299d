/*
 * Tests registry settings under the current user through Settings, and the locale code and reading
 * direction LocalizationUtils takes from the thread's UI culture. Each test restores what it
 * changed, the registry values or the culture, in a finally block.
 */
using System.Globalization;
using System.Threading;
using Microsoft.Win32;
using SMARTInkBase;
using Xunit;

namespace Tests
{
    public class SettingsTests
    {
        [Fact]
        public void IntWrittenUnderBaseKeyAndSubKeyReadsBackAsInt()
        {
            try
            {
                // Different values under one name at the base key and a subkey show that neither
                // write shadows the other.
                Settings.SetSetting(null, "TestValue", 75, false);
                Settings.SetSetting("SMART Note", "TestValue", 25, false);

                Assert.Equal(75, Settings.GetSettingValue(null, "TestValue"));
                Assert.Equal(25, Settings.GetSettingValue("SMART Note", "TestValue"));
                // A name never written reads back as null.
                Assert.Null(Settings.GetSettingValue(null, "NeverWritten"));
            }
            finally
            {
                foreach (string keyName in new[] { Settings.BaseKey, Settings.BaseKey + @"\SMART Note" })
                {
                    // Passing false to DeleteValue skips a value the test failed to write instead
                    // of throwing.
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyName, true))
                        key.DeleteValue("TestValue", false);
                }
            }
        }
    }

    public class LocalizationTests
    {
        private static T WithUICulture<T>(string name, System.Func<T> read)
        {
            // Restoring the saved culture even when the read throws keeps later code on this
            // thread in its own culture.
            CultureInfo saved = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(name);
                return read();
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = saved;
            }
        }

        [Fact]
        public void LocaleAndReadingDirectionFollowTheUICulture()
        {
            LocalizationUtils utils = LocalizationUtils.GetInstance();
            // The expected codes use an underscore and keep the region for both Chinese cultures
            // but only the language for Japanese.
            Assert.Equal("zh_TW", WithUICulture("zh-TW", utils.GetLocale));
            Assert.Equal("zh_CN", WithUICulture("zh-CN", utils.GetLocale));
            Assert.Equal("ja", WithUICulture("ja-JP", utils.GetLocale));
            Assert.True(WithUICulture("ar-SA", utils.CheckLangRtoL));
            Assert.False(WithUICulture("en-US", utils.CheckLangRtoL));
        }
    }
}
