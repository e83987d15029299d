// Stand-in for the client library of the running SMART Ink tool, a host program that is not rebuilt
// here: it connects to the tool's named pipe "SMARTInk" and sends it one line per message.
using System;
using System.Diagnostics;
using System.IO.Pipes;
using System.Text;

namespace SMARTInkSDK
{
    public interface ISMARTInkClientEx
    {
        /// <summary>
        /// Tells the tool which setting to reload, or "Shutdown".
        /// </summary>
        void SendSettingsMessage(string message);
    }

    public class SMARTInkClient : ISMARTInkClientEx
    {
        private const string PipeName = "SMARTInk";
        private const int ConnectTimeoutMilliseconds = 500;
        private readonly NamedPipeClientStream _pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.Out);

        /// <summary>
        /// Connects to the tool; when it can't be reached, GetSMARTInkClientEx gives null.
        /// </summary>
        public SMARTInkClient()
        {
            try
            {
                _pipe.Connect(ConnectTimeoutMilliseconds);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message, "SMARTInkClient");
            }
        }

        /// <summary>
        /// The client while it is connected, else null.
        /// </summary>
        public ISMARTInkClientEx GetSMARTInkClientEx()
        {
            return _pipe.IsConnected ? this : null;
        }

        public void SendSettingsMessage(string message)
        {
            byte[] line = Encoding.UTF8.GetBytes(message + "\n");
            try
            {
                _pipe.Write(line, 0, line.Length);
                _pipe.Flush();
            }
            catch (Exception e)
            {
                // The tool has gone: the pipe is broken and IsConnected turns false.
                Trace.WriteLine(e.Message, "SMARTInkClient");
            }
        }
    }
}
