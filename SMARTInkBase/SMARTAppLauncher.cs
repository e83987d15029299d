using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace SMARTInkWindowTracker
{
    public static class SMARTAppLauncher
    {
        private const string SMARTInkExecutable = "SMARTInk.exe";
        private const string HelpBaseURL = "https://support.smarttech.com/help?topic=";

        /// <summary>
        /// Whether a process of that name runs; with currentSessionOnly, only in this logon session.
        /// </summary>
        public static bool IsAppRunningStatic(string processName, bool currentSessionOnly)
        {
            int sessionId = Process.GetCurrentProcess().SessionId;
            return Process.GetProcessesByName(processName).Any(p => !currentSessionOnly || p.SessionId == sessionId);
        }

        /// <summary>
        /// Starts the ink tool, which is installed beside the running program; where it is not
        /// installed, that is traced.
        /// </summary>
        public static void StartSMARTInk()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SMARTInkExecutable);
            if (File.Exists(path))
                Process.Start(path);
            else
                Trace.WriteLine("Not installed: " + path, "SMARTAppLauncher.StartSMARTInk");
        }

        public static string GetHelpURL(string topic)
        {
            return HelpBaseURL + Uri.EscapeDataString(topic);
        }
    }
}
