/*
 * Passes a metric index straight to the Win32 GetSystemMetrics call and returns its result through
 * ISystemMetric.
 */
using System.Runtime.InteropServices;

namespace SMARTInkSettings
{
    public class SystemMetric : ISystemMetric
    {
        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int nIndex);

        public int GetWindowsSystemMetrics(int iMetric)
        {
            return GetSystemMetrics(iMetric);
        }
    }
}
