namespace SMARTInkBase
{
    public static class StringConstants
    {
        public const string STR_COPY = "Copy";
        public const string STR_CUT = "Cut";
        public const string STR_DELETE = "Delete";
        public const string STR_CONVERT_TO_TEXT = "Convert to Text";
        public const string STR_HELP = "Help";

        public const string STR_SETTINGS_LAUNCH_LOGIN_TITLE = "Start SMART Ink when I log on";
        public const string STR_SETTINGS_LAUNCH_LOGIN_TEXT = "SMART Ink starts automatically each time you log on to this computer.";
        public const string STR_SETTINGS_LAUNCH_BUTTON_START = "Start SMART Ink";
        public const string STR_SETTINGS_LAUNCH_BUTTON_STOP = "Stop SMART Ink";
        public const string STR_SETTINGS_HIDE_TOOLBAR_TITLE = "Hide the SMART Ink toolbars";
        public const string STR_SETTINGS_HIDE_TOOLBAR_TEXT = "The toolbars appear only when you pick up a pen.";
        public const string STR_SETTINGS_HIDE_TOOLBAR_VIDEO_TITLE = "Hide the toolbars over video";
        public const string STR_SETTINGS_HIDE_TOOLBAR_VIDEO_TEXT = "The toolbars do not appear over a playing video.";
        public const string STR_SETTINGS_DROP_SHADOW_CHECK = "Show drop shadows";
        public const string STR_SETTINGS_DROP_SHADOW_LBL = "Ink is drawn with a shadow beneath it.";
        public const string STR_SETTINGS_OPACITY_LBL = "Default note opacity";
        public const string STR_SETTINGS_OPACITY_TEXT = "How opaque a new SMART Ink note is.";
        public const string STR_SETTINGS_DELETEAFTERCONVERT_LBL = "Delete ink after converting it to text";
        public const string STR_SETTINGS_DELETEAFTERCONVERT_TEXT = "The ink is removed once it has been converted to text.";
        public const string STR_SETTINGS_DETAILED_INKTHICKNESS_LBL = "Detailed ink thickness";
        public const string STR_SETTINGS_DETAILED_INKTHICKNESS_TEXT = "Ink follows the pressure of the pen.";
    }
}
