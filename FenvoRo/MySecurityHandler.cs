using pdftron.SDF;

namespace FenvoRo
{
    /// <summary>
    /// The handler registered for "Standard" PDF security.
    /// </summary>
    internal class MySecurityHandler : SecurityHandler
    {
        public static SecurityHandler Create()
        {
            return new MySecurityHandler();
        }
    }
}
