/*
 * Settings page that loads SMART Ink startup, toolbar, video, note opacity, drop shadow,
 * delete-after-convert and ink thickness values from the registry into checkboxes and a combo box,
 * and writes them back in ApplyChanges. A three-second timer, started and stopped by the panel's
 * Loaded and Unloaded handlers, keeps the Start/Stop label in step with whether SMARTInk is
 * running. _bSettingsLoaded stays false until loading finishes, so control events raised while the
 * controls are being filled do not mark the page changed. When a client connection exists,
 * ApplyChanges tells it which settings to re-read by sending their names.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using SMARTInkBase;
using System.Diagnostics;
using System.Windows.Threading;
using SMARTInkWindowTracker;
using SMARTInkSDK;
using System.IO.Pipes;

namespace SMARTInkSettings
{
    public partial class StartupConfig : ChangeDetectingStackPanel
    {
        // local tracking variables        
        private bool _bIsSMARTInkRunning = false;
        /// <summary>
        /// Set only at the end of LoadCurrentSettings; the check and selection handlers test it so
        /// that assignments made during loading never set IsChanged.
        /// </summary>
        private bool _bSettingsLoaded = false;
        /// <summary>
        /// The user's own choice for the video checkbox, kept apart from the forced check applied
        /// while chkHideToolbars is on, so unchecking hide-toolbars can restore it.
        /// </summary>
        private bool _bIsHideToolbarsForVideoChecked = true;
        /// <summary>
        /// Set when chkHideToolbars changes the video checkbox by code; while set, the video
        /// handler does not store the box's state as the user's choice, and it clears the flag.
        /// </summary>
        private bool _bIsHideToolbarsForVideoForcedChecked = false;
        /// <summary>
        /// Note opacity as a percent; the combo index 0..3 stands for 25, 50, 75 and 100.
        /// </summary>
        private int _noteOpacity = 100;
        private bool _useDropShadows = true;
        DispatcherTimer _timer = null;
        private StartupMode _mode = StartupMode.Disabled;

        private ToolbarState _tbState = ToolbarState.Disabled;
        private bool _deleteAfterInjection = false;
        private bool _detailedInkThickness = false;

        /// <summary>
        /// Constructor
        /// </summary>
        public StartupConfig()
        {
            // Created before InitializeComponent so _timer is already set when the Loaded handler
            // tries to start it.
            _timer = new DispatcherTimer();
            _timer.Tick +=new EventHandler(_timer_Tick);
            _timer.Interval = TimeSpan.FromSeconds(3);
            InitializeComponent();
           
            // Passing null makes LoadCurrentSettings read from a new WindowsRegistry; the optional
            // IRegistry parameter lets another registry be supplied.
            LoadCurrentSettings(null);
        }

        /// <summary>
        /// Timer callback to update the status of SMARTINk
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _timer_Tick(object sender, EventArgs e)
        {
            // btnStartStop_Click decides between start and stop from this cached flag, so it is
            // only as current as the last tick or load.
            _bIsSMARTInkRunning = SMARTAppLauncher.IsAppRunningStatic("SMARTInk", true);
            lblStartStop.Text = (_bIsSMARTInkRunning ? StringConstants.STR_SETTINGS_LAUNCH_BUTTON_STOP : StringConstants.STR_SETTINGS_LAUNCH_BUTTON_START);
        }

        /// <summary>
        /// Grab the settings from the registry and apply the appropriate checkbox states
        /// </summary>
        private void LoadCurrentSettings(IRegistry registry = null)
        {
            IRegistry reg = registry != null ? registry : new WindowsRegistry();

            object value = Settings.GetSettingValue(null, "StartupMode", reg);
            // A missing or non-int value leaves the field at its initial Disabled.
            if (value != null && value is int)
                _mode = (StartupMode)((int)value);

            // Zero out SMARTInk startup
            if (_mode == StartupMode.UserLogon)
            {
                // Only an exact UserLogon value is reset here and written back together with
                // ToolbarMode set to RunAsTrigger; a value that combines UserLogon with other
                // flags passes through and leaves the box checked.
                _mode = StartupMode.Disabled;
                Settings.SetSetting(null, "StartupMode", (int)_mode, false, reg);
                Settings.SetSetting(null, "ToolbarMode", (int)ToolbarState.RunAsTrigger, false, reg);
            }

            // The box shows only the UserLogon bit; ApplyChanges rebuilds the mode from Disabled
            // plus UserLogon when checked, so other stored flags are not carried over on apply.
            chkLaunchAtStartup.IsChecked = ((_mode & StartupMode.UserLogon) != 0);

            value = Settings.GetSettingValue(null, "ToolbarMode", reg);
            if (value != null && value is int)
                _tbState = (ToolbarState)((int)value);
            chkHideToolbars.IsChecked = ((_tbState & ToolbarState.RunAsTrigger) != 0);
                                                
            _bIsSMARTInkRunning = SMARTAppLauncher.IsAppRunningStatic("SMARTInk", true);
                        
            value = Settings.GetSettingValue(null, "HideToolbarsForVideo", reg);
            // Only an explicit stored 0 turns the video option off; a missing or non-int value
            // means checked. Even with 0, the box is shown checked and marked forced while
            // hide-toolbars is on, and _bIsHideToolbarsForVideoChecked keeps the stored false.
            if (value != null && value is int && ((int)value) == 0)
            {
                _bIsHideToolbarsForVideoChecked = false;
                chkHideToolbarsVideo.IsChecked = false;
                if (chkHideToolbars.IsChecked.HasValue && chkHideToolbars.IsChecked.Value)
                {
                    _bIsHideToolbarsForVideoForcedChecked = true;
                    chkHideToolbarsVideo.IsChecked = true;
                }
            }
            else
            {
                chkHideToolbarsVideo.IsChecked = true;
            }
            
            // Load the SMART Note opacity level
            value = Settings.GetSettingValue("SMART Note", "Opacity", reg);
            if (value != null && value is int)
                _noteOpacity = (int)value;
            // Integer mapping from opacity to index: 25 gives 0, 50 gives 1, 100 gives 3. Division
            // truncates toward zero, so 60 gives 35/25 = 1, and the modulo wraps 125 back to 0.
            comboDefaultOpacity.SelectedIndex = (((_noteOpacity - 25) /25) % 4);
                     
            
            // Drop shadows are on only when the stored value is exactly the int 1; any other
            // value, or none, leaves them off.
            _useDropShadows = false;
            value = Settings.GetSettingValue(null, "DropShadows", reg);
            if(value != null && value is int && ((int)value) == 1)
                _useDropShadows = true;
            else if(value == null)
                _useDropShadows = false;

            chkDropShadows.IsChecked = _useDropShadows;

            // As with DropShadows, only a stored int 1 turns this option and the ink thickness
            // option on.
            value = Settings.GetSettingValue(null, "DeleteAfterConvertToText", reg);
            _deleteAfterInjection = value != null && value is int && ((int)value) == 1;
            chkDeleteAfterInjection.IsChecked = _deleteAfterInjection;

            value = Settings.GetSettingValue(null, "DetailedInkThickness", reg);
            _detailedInkThickness = (value != null && value is int && ((int)value) == 1);
            chkDetailedInkThickness.IsChecked = _detailedInkThickness;

            // Run after the running status is read so the Start/Stop label matches it.
            TranslateUI(_bIsSMARTInkRunning);
            
            // Set last because each control assignment above can raise change events that must not
            // mark the page changed.
            _bSettingsLoaded = true;
        }

        /// <summary>
        /// Translate the UI with embedded text the matches current language
        /// </summary>
        /// <param name="bIsSMARTInkRunning"></param>
        private void TranslateUI(bool bIsSMARTInkRunning)
        {
            // The whole panel is mirrored for right-to-left languages before any text is set.
            bool rtol = LocalizationUtils.GetInstance().CheckLangRtoL();
            FlowDirection = ( rtol ? FlowDirection.RightToLeft : FlowDirection.LeftToRight);

            txtLaunchAtStartup.Text = StringConstants.STR_SETTINGS_LAUNCH_LOGIN_TITLE;
            tbLaunchAtStartup.Text = StringConstants.STR_SETTINGS_LAUNCH_LOGIN_TEXT;

            lblStartStop.Text = (bIsSMARTInkRunning ? StringConstants.STR_SETTINGS_LAUNCH_BUTTON_STOP : StringConstants.STR_SETTINGS_LAUNCH_BUTTON_START);

            txtHideToolbars.Text = StringConstants.STR_SETTINGS_HIDE_TOOLBAR_TITLE;
            tbHideToolbars.Text = StringConstants.STR_SETTINGS_HIDE_TOOLBAR_TEXT;

            txtHideToolbarsVideo.Text = StringConstants.STR_SETTINGS_HIDE_TOOLBAR_VIDEO_TITLE;
            tbHideToolbarsVideo.Text = StringConstants.STR_SETTINGS_HIDE_TOOLBAR_VIDEO_TEXT;

            txtDropShadows.Text = StringConstants.STR_SETTINGS_DROP_SHADOW_CHECK;
            tbDropShadows.Text = StringConstants.STR_SETTINGS_DROP_SHADOW_LBL;

            txtOpacityTitle.Text = StringConstants.STR_SETTINGS_OPACITY_LBL;
            tbOpacity.Text = StringConstants.STR_SETTINGS_OPACITY_TEXT;

            txtDeleteAfterInjection.Text = StringConstants.STR_SETTINGS_DELETEAFTERCONVERT_LBL;
            tbDeleteAfterInjection.Text = StringConstants.STR_SETTINGS_DELETEAFTERCONVERT_TEXT;

            txtDetailedInkThinkness.Text = StringConstants.STR_SETTINGS_DETAILED_INKTHICKNESS_LBL;
            tbDetailedInkThickness.Text = StringConstants.STR_SETTINGS_DETAILED_INKTHICKNESS_TEXT;

            lblHelp.Content = StringConstants.STR_HELP;
        }

        /// <summary>
        /// Check for an apply button change - will enable apply button when this is set
        /// </summary>
        private void chkButton_Checked(object sender, RoutedEventArgs e)
        {
            if (_bSettingsLoaded == true)
            {
                IsChanged = true;

                // Dispatches on the control's Name, so the sender must be a CheckBox; the launch,
                // drop-shadow and delete checkboxes need nothing beyond IsChanged.
                string thisButton = ((CheckBox)sender).Name;
                switch (thisButton)
                {
                    case "chkHideToolbars":
                        if( chkHideToolbars.IsChecked != null) 
                        {
                            // Checking hide-toolbars forces the video box on and flags it as
                            // forced; unchecking it restores the remembered choice. Example: the
                            // user clears the video box, then checks hide-toolbars: video shows
                            // checked while _bIsHideToolbarsForVideoChecked stays false, and
                            // unchecking hide-toolbars sets video back to unchecked.
                            _bIsHideToolbarsForVideoForcedChecked = chkHideToolbars.IsChecked.Value;
                            chkHideToolbarsVideo.IsChecked = ((chkHideToolbars.IsChecked.Value) || _bIsHideToolbarsForVideoChecked);
                        }                            
                        break;
                    case "chkHideToolbarsVideo":
                        // A forced change is not recorded as the user's choice; the flag is
                        // cleared either way so the next user click is recorded.
                        if (_bIsHideToolbarsForVideoForcedChecked == false)
                            _bIsHideToolbarsForVideoChecked = (chkHideToolbarsVideo.IsChecked != null && chkHideToolbarsVideo.IsChecked.Value);
                        _bIsHideToolbarsForVideoForcedChecked = false;
                        break;
                    case "chkLaunchAtStartup":
                    case "chkDropShadows":
                    case "chkDeleteAfterInjection":
                        break;
                }
            }
        }

         /// <summary>
        /// Write any changes out - save these settings to the registry
        /// </summary>
        /// <returns></returns>
        override internal bool ApplyChanges()
        {

            UTAPI.Event uTEvent = null;

            // Actual applies
            StartupMode originalStartupMode = StartupMode.Disabled;
            // The stored mode is read before it is overwritten so its RelaunchOnAppClose bit can
            // be compared below.
            object value = Settings.GetSettingValue(null, "StartupMode");
            if (value != null && value is int)
                originalStartupMode = (StartupMode)((int)value);

            StartupMode newStartupMode = StartupMode.Disabled;
            if (chkLaunchAtStartup.IsChecked != null && chkLaunchAtStartup.IsChecked.Value)
                newStartupMode |= StartupMode.UserLogon;

            Settings.SetSetting(null, "StartupMode", (int)newStartupMode, false);

            // Kick SMARTInk right away
            SMARTInkClient client = SettingsDialog.Client;
            // clientEx is null when there is no client, which skips every SendSettingsMessage call
            // below.
            ISMARTInkClientEx clientEx = client != null ? client.GetSMARTInkClientEx() : null;
            // SMARTInk is started directly only when the old mode had RelaunchOnAppClose, the new
            // one lacks it and there is no client; in every other case a connected client is sent
            // StartupMode.
            if (((originalStartupMode & StartupMode.RelaunchOnAppClose) != 0) &&
                ((newStartupMode & StartupMode.RelaunchOnAppClose) == 0) &&
                (client == null))
            {
                SMARTAppLauncher.StartSMARTInk();
            }
            else if (clientEx != null)
            {
                clientEx.SendSettingsMessage("StartupMode");
            }
            
            ToolbarState originalToolbarState = ToolbarState.Disabled;
            value = Settings.GetSettingValue(null, "ToolbarMode");
            if (value != null && value is int)
                originalToolbarState = (ToolbarState)((int)value);

            ToolbarState newToolbarState = ToolbarState.Disabled;
            if (chkHideToolbars.IsChecked != null && chkHideToolbars.IsChecked.Value)
                newToolbarState = ToolbarState.RunAsTrigger;

            Settings.SetSetting(null, "ToolbarMode", (int)newToolbarState, false);

            // ToolbarMode is sent only when the value differs, while DropShadows and
            // DetailedInkThickness are sent on every apply.
            if (newToolbarState != originalToolbarState && clientEx != null)
                clientEx.SendSettingsMessage("ToolbarMode");

            bool bHideToolbarsForVideo = (chkHideToolbarsVideo.IsChecked != null && chkHideToolbarsVideo.IsChecked.Value);
            // Stores the box's visible state, so a video box forced on by hide-toolbars is saved
            // as 1.
            Settings.SetSetting(null, "HideToolbarsForVideo", bHideToolbarsForVideo ? 1 : 0, false);
            
            // Apply the Note setting
            int selectedIndex = comboDefaultOpacity.SelectedIndex * 25 + 25;
            // Inverse of the load mapping: index 0..3 becomes 25, 50, 75 or 100, so selectedIndex
            // holds the opacity percent, not the index.
            Settings.SetSetting("SMART Note", "Opacity", selectedIndex, false);

            // Check the new state and put it in the registry            
            bool useDropShadows = (chkDropShadows.IsChecked != null && chkDropShadows.IsChecked.Value);
            Settings.SetSetting(null, "DropShadows", useDropShadows ? 1 : 0, false);
            if (clientEx != null)
                clientEx.SendSettingsMessage("DropShadows");

            bool deleteAfterInject = (chkDeleteAfterInjection.IsChecked != null && chkDeleteAfterInjection.IsChecked.Value);
            // This value is only written; no client message is sent for it.
            Settings.SetSetting(null, "DeleteAfterConvertToText", deleteAfterInject ? 1 : 0, false);

            bool detailedInkThickness = (chkDetailedInkThickness.IsChecked != null && chkDetailedInkThickness.IsChecked.Value);
            Settings.SetSetting(null, "DetailedInkThickness", detailedInkThickness ? 1 : 0, false);
            if (clientEx != null)
                clientEx.SendSettingsMessage("DetailedInkThickness");

            // Log the new setting
            uTEvent = new UTAPI.Event(UTEnum.Events.SMARTINK_SETTINGS_PAGE, UTEnum.Methods.APPLY_SETTING);
            // The telemetry event records startup mode, opacity, drop shadows and
            // delete-after-convert; toolbar, video and ink thickness values are not logged.
            uTEvent.push(UTEnum.Params.SMARTINK_STARTUP_MODE, ((int)newStartupMode).ToString());
            uTEvent.push(UTEnum.Params.SMARTINK_DEFAULT_OPACITY, selectedIndex.ToString());
            uTEvent.push(UTEnum.Params.SMARTINK_DROP_SHADOWS, useDropShadows.ToString());
            uTEvent.push(UTEnum.Params.SMARTINK_DELETE_AFTERINJECT, deleteAfterInject.ToString());
            uTEvent.log();
                                     
            // Clears the changed state once every value is written; the method returns true on
            // every path.
            IsChanged = false;
            return true;
        }

        private void ClickableLabel_Click(object sender, EventArgs ea)
        {
            // Opens the help page for this section through the shell's default handler, then logs
            // the click.
            String url = SMARTAppLauncher.GetHelpURL("StartupSettings");
            System.Diagnostics.Process.Start(url);
            UTAPI.Event uTEvent = new UTAPI.Event(UTEnum.Events.OPEN_HELPMENU_ITEM, UTEnum.Methods.CLICK);
            uTEvent.push(UTEnum.Params.HELPMENUITEM, "SMART Ink Settings");
            uTEvent.log();
        }

        /// <summary>
        /// When this element is loaded, start the timer if its not already started
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void parentStackPanel_Loaded(object sender, RoutedEventArgs e)
        {
            // The timer runs only while the panel is loaded, so status polling stops when it is
            // unloaded.
            if (_timer != null)
                _timer.Start();
        }

        /// <summary>
        /// When this element goes out of scope, perform the necessary resource cleanup
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void parentStackPanel_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_timer != null)
                _timer.Stop();
        }

        private void btnStartStop_Click(object sender, RoutedEventArgs e)
        {
            // Stopping goes through the client's Shutdown message, so with no client connection
            // nothing is sent or logged.
            if (_bIsSMARTInkRunning == true)
            {
                SMARTInkClient client = SettingsDialog.Client;
                ISMARTInkClientEx clientEx = client != null ? client.GetSMARTInkClientEx() : null;

                if (clientEx != null)
                {
                    clientEx.SendSettingsMessage("Shutdown");

                    UTAPI.Event uTEvent = new UTAPI.Event(UTEnum.Events.SMARTINK_SETTINGS_PAGE, UTEnum.Methods.BUTTON_TOGGLE);
                    uTEvent.push(UTEnum.Params.SMARTINK_LAUNCH_SMARTINK, "0");
                    uTEvent.log();
                }
            }
            else
            {
                // Starting needs no client; the label changes on the next timer tick rather than
                // here.
                SMARTAppLauncher.StartSMARTInk();

                UTAPI.Event uTEvent = new UTAPI.Event(UTEnum.Events.SMARTINK_SETTINGS_PAGE, UTEnum.Methods.BUTTON_TOGGLE);
                uTEvent.push(UTEnum.Params.SMARTINK_LAUNCH_SMARTINK, "1");
                uTEvent.log();
            }
        }

        private void comboDefaultOpacity_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Like the checkbox handler, ignores selection changes made while loading.
            if (_bSettingsLoaded == true)
            {
                IsChanged = true;
            }
        }
    }
}
