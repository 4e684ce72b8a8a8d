namespace Evrinex
{
    /// <summary>
    /// Settings the transports read when they open the pad.
    /// </summary>
    internal class TabletParameters
    {
        /// <summary>Serial port speed</summary>
        internal int BaudRate = 19200;
        /// <summary>Serial port number n, opened as COMn</summary>
        internal int PortNumber = 1;
        /// <summary>Milliseconds to wait after closing the serial port</summary>
        internal int SerialPortCloseDelay = 100;
        /// <summary>Largest chunk written to the serial port after the first byte</summary>
        internal int SerialPortMaxPacketSize = 64;
        /// <summary>Host of the pad's web service, and the client name in the shared-memory channel names</summary>
        internal string SigSockClientName = "localhost";
        /// <summary>Port of the pad's web service</summary>
        internal int SigSockPort = SigWebInterface.SigWebPort;
        /// <summary>Host of the pipe server</summary>
        internal string PipeServerName = PipeInterface.DefaultServerName;
    }
}
