// Stand-in for the PDFTron SDK (a PDF engine, renderer and WPF viewer control), which no package
// registry serves: only the members the viewer calls, in plain form. Not the real SDK.
using System;
using System.Collections.Generic;

namespace pdftron.Common
{
    public class PDFNetException : Exception
    {
        public PDFNetException(string message) : base(message)
        {
        }
    }
}

namespace pdftron.SDF
{
    public class SDFDoc
    {
        public enum SaveOptions
        {
            e_remove_unused
        }
    }

    /// <summary>
    /// Base of a handler for one kind of PDF security. The stand-in decrypts nothing.
    /// </summary>
    public class SecurityHandler
    {
    }

    public delegate SecurityHandler CreateDelegate();

    public class SecurityDescriptor
    {
        public SecurityDescriptor(string name, CreateDelegate create)
        {
            Name = name;
            Create = create;
        }

        public string Name { get; private set; }
        public CreateDelegate Create { get; private set; }
    }

    public class SecurityManagerSingleton
    {
        private static readonly SecurityManagerSingleton _instance = new SecurityManagerSingleton();
        private readonly Dictionary<string, SecurityDescriptor> _handlers = new Dictionary<string, SecurityDescriptor>();

        public static SecurityManagerSingleton Instance()
        {
            return _instance;
        }

        /// <summary>
        /// Registers the handler for a security filter, such as "Standard".
        /// </summary>
        public void RegisterSecurityHandler(string filterName, SecurityDescriptor descriptor)
        {
            _handlers[filterName] = descriptor;
        }
    }
}
