using System;
using System.Diagnostics;
using System.Windows;

namespace SMARTInkBase
{
    public static class XAMLHelpers
    {
        /// <summary>
        /// Loads the ResourceDictionary dictionaryName.xaml compiled into the named assembly. With
        /// traceErrors, a failure is traced and answered with null instead of thrown.
        /// </summary>
        public static ResourceDictionary GetDictionary(string assemblyName, string dictionaryName, bool traceErrors)
        {
            try
            {
                Uri uri = new Uri("/" + assemblyName + ";component/" + dictionaryName + ".xaml", UriKind.Relative);
                return Application.LoadComponent(uri) as ResourceDictionary;
            }
            catch (Exception e) when (traceErrors)
            {
                Trace.WriteLine(e.Message, "XAMLHelpers.GetDictionary " + assemblyName + " " + dictionaryName);
                return null;
            }
        }
    }
}
