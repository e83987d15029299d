using Microsoft.Win32;

namespace SMARTInkBase
{
    /// <summary>
    /// Reads and writes one value of a registry key; keyName starts with its hive, e.g. HKEY_CURRENT_USER.
    /// </summary>
    public interface IRegistry
    {
        object GetValue(string keyName, string valueName);
        void SetValue(string keyName, string valueName, object value);
    }

    public class WindowsRegistry : IRegistry
    {
        public object GetValue(string keyName, string valueName)
        {
            return Registry.GetValue(keyName, valueName, null);
        }

        public void SetValue(string keyName, string valueName, object value)
        {
            // An int is stored as a DWORD.
            Registry.SetValue(keyName, valueName, value);
        }
    }

    [System.Flags]
    public enum StartupMode
    {
        Disabled = 0,
        UserLogon = 1,
        RelaunchOnAppClose = 2
    }

    [System.Flags]
    public enum ToolbarState
    {
        Disabled = 0,
        RunAsTrigger = 1
    }

    /// <summary>
    /// The program's settings, kept under one base key of the registry.
    /// </summary>
    public static class Settings
    {
        public const string BaseKey = @"Software\SMART Technologies\SMART Ink";

        /// <summary>
        /// Reads a per-user value; subKey null is the base key itself. A missing value reads as null.
        /// </summary>
        public static object GetSettingValue(string subKey, string name, IRegistry registry = null)
        {
            return (registry ?? new WindowsRegistry()).GetValue(KeyName(subKey, false), name);
        }

        /// <summary>
        /// Writes a value, for all users of the machine when machineWide is true, else for the current user.
        /// </summary>
        public static void SetSetting(string subKey, string name, object value, bool machineWide, IRegistry registry = null)
        {
            (registry ?? new WindowsRegistry()).SetValue(KeyName(subKey, machineWide), name, value);
        }

        private static string KeyName(string subKey, bool machineWide)
        {
            string hive = machineWide ? Registry.LocalMachine.Name : Registry.CurrentUser.Name;
            return hive + @"\" + BaseKey + (subKey == null ? "" : @"\" + subKey);
        }
    }
}
