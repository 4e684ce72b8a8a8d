using System;
using System.Threading;
using Evrinex.Utilities;

namespace Evrinex
{
    /// <summary>
    /// The tablet that the transports serve: its parameters, the circular buffer the transports
    /// fill, the serial input handler that hands that input on, and opening and closing.
    /// </summary>
    internal class TabletInterface
    {
        /// <summary>Bytes the circular buffer holds</summary>
        internal const int CircBuffSize = 65536;

        internal TabletParameters TabletParams = new TabletParameters();
        internal CircularBuffer CircBuff = new CircularBuffer(CircBuffSize);
        /// <summary>True from a successful OpenTablet until CloseTablet</summary>
        internal volatile bool TabletOpen;
        /// <summary>Raised by the serial input handler with each chunk taken from CircBuff</summary>
        internal event ReceivedEventHandler<byte[]> SerialInput;

        private TabIf Interface;
        private Thread InputThread;
        private volatile bool KillInputThread;

        /// <summary>
        /// Opens the pad through a transport
        /// </summary>
        /// <param name="Interface">the transport to the pad</param>
        /// <param name="RawIf">true to leave input in CircBuff rather than raise SerialInput</param>
        /// <returns>true if the transport opened</returns>
        internal bool OpenTablet(TabIf Interface, bool RawIf)
        {
            LogMsg LM = new LogEntry();
            this.Interface = Interface;
            TabletOpen = Interface.Init(RawIf);
            LM = new LogExit("Returning " + TabletOpen);
            return TabletOpen;
        }

        /// <summary>
        /// Closes the transport, which sees the tablet still open, then marks it closed
        /// </summary>
        internal bool CloseTablet()
        {
            LogMsg LM = new LogEntry();
            bool Closed = Interface.Close();
            TabletOpen = false;
            LM = new LogExit();
            return Closed;
        }

        /// <summary>
        /// Adds a whole array to the circular buffer
        /// </summary>
        internal void AddToCircularBuffer(byte[] Data)
        {
            CircBuff.AddToCircularBuffer(Data, Data.Length);
        }

        /// <summary>
        /// Starts the thread that takes input out of CircBuff as it arrives and raises SerialInput
        /// </summary>
        internal void StartSerialInputHandler()
        {
            LogMsg LM = new LogEntry();
            KillInputThread = false;
            InputThread = new Thread(HandleSerialInput);
            InputThread.Name = "SerialInput";
            InputThread.Start();
            LM = new LogExit();
        }

        /// <summary>
        /// Ends the serial input handler and waits for it
        /// </summary>
        internal void StopSerialInputHandler()
        {
            LogMsg LM = new LogEntry();
            KillInputThread = true;
            if (InputThread != null)
            {
                InputThread.Join();
                InputThread = null;
            }
            LM = new LogExit();
        }

        private void HandleSerialInput()
        {
            byte[] Chunk = new byte[CircBuffSize];
            while (!KillInputThread)
            {
                int Count = CircBuff.GetFromCircularBuffer(Chunk, Chunk.Length);
                if (Count > 0)
                {
                    byte[] Input = new byte[Count];
                    Array.Copy(Chunk, Input, Count);
                    ReceivedEventHandler<byte[]> Handler = SerialInput;
                    if (Handler != null)
                        Handler(Input);
                }
                else
                {
                    SigSleep(1);
                }
            }
        }

        /// <summary>
        /// Sleeps the calling thread
        /// </summary>
        internal static void SigSleep(int Milliseconds)
        {
            Thread.Sleep(Milliseconds);
        }
    }
}
