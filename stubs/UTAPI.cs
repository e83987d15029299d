// Stand-in for the usage-tracking service, which is not rebuilt here: an event is logged as one
// Trace line with its values.
using System.Diagnostics;
using System.Text;

namespace UTAPI
{
    public class Event
    {
        private readonly StringBuilder _line = new StringBuilder();

        public Event(UTEnum.Events trackedEvent, UTEnum.Methods method)
        {
            _line.Append(trackedEvent).Append(' ').Append(method);
        }

        public void push(UTEnum.Params name, string value)
        {
            _line.Append(' ').Append(name).Append('=').Append(value);
        }

        public void log()
        {
            Trace.WriteLine(_line.ToString(), "UTAPI");
        }
    }
}

public static class UTEnum
{
    public enum Events
    {
        SMARTINK_SETTINGS_PAGE,
        OPEN_HELPMENU_ITEM
    }

    public enum Methods
    {
        APPLY_SETTING,
        BUTTON_TOGGLE,
        CLICK
    }

    public enum Params
    {
        SMARTINK_STARTUP_MODE,
        SMARTINK_DEFAULT_OPACITY,
        SMARTINK_DROP_SHADOWS,
        SMARTINK_DELETE_AFTERINJECT,
        SMARTINK_LAUNCH_SMARTINK,
        HELPMENUITEM
    }
}
