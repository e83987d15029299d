using System.Windows;
using System.Windows.Data;
using SMARTInkSDK;
using SMARTInkWindowTracker;

namespace SMARTInkSettings
{
    /// <summary>
    /// The program's window: the startup page with OK, Cancel and Apply.
    /// </summary>
    public partial class SettingsDialog : Window
    {
        private static SMARTInkClient _client = null;
        // Made in code: the page's root has its own Name, which another XAML scope may not rename.
        private readonly StartupConfig _startupPage = new StartupConfig();

        public SettingsDialog()
        {
            InitializeComponent();
            pageHost.Content = _startupPage;
            btnApply.SetBinding(IsEnabledProperty, new Binding("IsChanged") { Source = _startupPage });
        }

        /// <summary>
        /// The connection to the running ink tool, made when asked for while the tool runs (so one
        /// started from this dialog is reached too); null while the tool can't be reached.
        /// </summary>
        public static SMARTInkClient Client
        {
            get
            {
                if (_client == null || _client.GetSMARTInkClientEx() == null)
                {
                    _client = SMARTAppLauncher.IsAppRunningStatic("SMARTInk", true) ? new SMARTInkClient() : null;
                    if (_client != null && _client.GetSMARTInkClientEx() == null)
                        _client = null;
                }
                return _client;
            }
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            _startupPage.ApplyChanges();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (!_startupPage.IsChanged || _startupPage.ApplyChanges())
                Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
