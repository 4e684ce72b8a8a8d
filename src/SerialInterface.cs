/*
 * Opens a numbered COM port with fixed framing (8 data bits, odd parity, one stop bit, DTR and RTS
 * raised), then runs a background thread that polls the port and copies whatever arrives into the
 * tablet's circular buffer. Write and Connected return false, and CloseComIf returns true without
 * doing anything, while ComIf is null, so Init must succeed before they do any work. Shutdown goes
 * through CloseComIf, which raises KillThread, spins until the receive loop clears ThreadRunning,
 * and only then closes the port under PortLock. Outside raw mode, Init and Close also start and
 * stop the tablet's serial input handler around the port's lifetime.
 */
using System;
using System.Text;
using System.Threading;
using System.IO.Ports;

namespace Evrinex
{
    class SerialInterface:TabIf
    {
        internal SerialPort ComIf;
        /// <summary>
        /// Taken only while closing the port in CloseComIf.
        /// </summary>
        object PortLock = new object();
        object NullLock;	// used to access the device

        Thread RecvThread;
        volatile bool KillThread;		// = false;
        volatile bool ThreadRunning;	// = false;

        internal SerialInterface(TabletInterface Tablet)
        {
            LogMsg LM = new LogEntry();
            Tab = Tablet;
            Raw = false;
            NullLock = new object();

            LM = new LogExit();
        }

        /// <summary>
        /// Returns true once the port is open and the receive thread is started; on an open failure
        /// it stops the input handler again and clears ComIf so later calls see no port.
        /// </summary>
        internal override bool Init(bool RawIf)
        {
            LogMsg LM = new LogEntry(-2); 
            Raw = RawIf;
            if (!Raw) // if RAW we use the mouse event call back
            {
                Tab.StartSerialInputHandler();
            }
            ComIf = new SerialPort();
            LM = new LogMessage("WriteBufferSize = " + ComIf.WriteBufferSize);
            ComIf.BaudRate = Tab.TabletParams.BaudRate;
            ComIf.PortName = "COM" + Tab.TabletParams.PortNumber;
            ComIf.DataBits = 8;
            ComIf.Parity = Parity.Odd;
            ComIf.StopBits = StopBits.One;
            ComIf.Handshake = Handshake.None;
            ComIf.DtrEnable = true;
            ComIf.RtsEnable = true;
            // Reads and writes give up after 50 ms instead of blocking indefinitely.
            ComIf.ReadTimeout = 50;
            ComIf.WriteTimeout = 50;
            ComIf.ReadBufferSize = 16384;
            ComIf.Encoding = System.Text.Encoding.UTF8;
            LM = new LogMessage("WriteBufferSize = " + ComIf.WriteBufferSize);

            KillThread = false;
            ThreadRunning = false;

            // The thread is created before opening but started only after Open succeeds; on
            // failure ThreadRunning is still false, so CloseComIf's wait loop returns at once.
            RecvThread = new Thread(new ThreadStart(RecvData));
            RecvThread.Name = "SerialRecv";

            LM = new LogMessage("Starting threads");
            LM = new LogMessage("Opening portname " + ComIf.PortName);
            try
            {
                ComIf.Open();
            }
            catch (Exception e)
            {
                if (e == null)
                    LM = new LogExit(-2, "Open failed, no exception ");
                else
                    LM = new LogExit(-2, "Open Exception " + e.ToString());

                if (!Raw)
                {
                    Tab.StopSerialInputHandler();
                } // raw
                CloseComIf();
                return false;
            }

            // Set before Start so that a CloseComIf racing the new thread still waits for the loop
            // to exit.
            ThreadRunning = true;
            RecvThread.Start();
            LM = new LogMessage("WriteBufferSize = " + ComIf.WriteBufferSize);
            LM = new LogExit(-2, "TabletFound");
            return true;
        }

        internal override bool Close()
        {
            LogMsg LM = new LogEntry();
            if (!Raw)
            {// forward port open
                Tab.StopSerialInputHandler();
            }

            return CloseComIf();
        }

        /// <summary>
        /// Always returns true, including when no port was open.
        /// </summary>
        internal bool CloseComIf()
        {
            if (ComIf == null)
                return true;

            KillThread = true;			// tell the threads to kill them selves
            while (ThreadRunning)
                TabletInterface.SigSleep(1);	// wait for the threads
            // The port is closed only after the receive thread has stopped touching ComIf.
            lock (PortLock)
            {
                try
                {
                    GC.SuppressFinalize(ComIf.BaseStream);

                    ComIf.Close();			// close the port
                }
                catch
                {
                }
            }
            // Null marks the port as closed for Write, Connected and any repeated close.
            ComIf = null;					// not open
            TabletInterface.SigSleep(Tab.TabletParams.SerialPortCloseDelay); // add a little extra wait
            LogMsg LM = new LogExit();
            return true;
        }

        /// <summary>
        /// Sends the buffer in chunks, waiting for each to drain from the driver's output buffer
        /// and then sleeping briefly before the next.
        /// </summary>
        internal override bool Write(byte[] Buff)
        {	// no ack needed on write;
            LogMsg LM = new LogEntry();
            int SendSize;
            int SleepTime = 1;
            int BytesLeft = Buff.Length;
            int i;
            int Offset = 0;
            if (ComIf == null)
                return false;
            // The first chunk is always a single byte followed by a 2 ms pause; later chunks use
            // SerialPortMaxPacketSize with a 1 ms pause. Example: 10 bytes with a maximum packet
            // of 4 go out as 1, 4, 4, 1.
            int MaxSize = 1;
            SleepTime = 2;
            while (BytesLeft > 0)
            {
                if (BytesLeft > MaxSize)
                    SendSize = MaxSize;
                else
                    SendSize = BytesLeft;

                byte[] TmpBuff = new byte[SendSize];
                for (i = 0; i < SendSize; i++)
                    TmpBuff[i] = Buff[i + Offset];

                LogData DA = new LogData(-1, "Sending Buffer to Tablet " + TmpBuff.Length.ToString("x4") + " bytes", TmpBuff);
                try
                {
                    ComIf.Write(TmpBuff, 0, SendSize);
                    while (ComIf.BytesToWrite > 0)
                    {
                        TabletInterface.SigSleep(1);
                    }
                    LM = new LogMessage("Done with write");
                    TabletInterface.SigSleep(SleepTime);
                }
                catch (Exception e)
                {
                    // A write failure closes the whole interface, including the input handler, and
                    // reports false.
                    Close();
                    LM = new LogExit("Exception in write Ex = " + e.Message);
                    return false;
                }
                BytesLeft -= SendSize;
                Offset += SendSize;
                MaxSize = Tab.TabletParams.SerialPortMaxPacketSize;
                SleepTime = 1;
            }
            LM = new LogExit();
            return true;

        }

        /// <summary>
        /// Reports true only when the port is open and the device asserts DSR; any exception while
        /// checking counts as disconnected.
        /// </summary>
        internal override bool Connected()
        {	// check if we are connected
            LogMsg LM = new LogEntry();
            if (ComIf == null)
                return false;
            try
            {
                if (ComIf.IsOpen == false)
                {
                    LM = new LogExit("Returning false");
                    return false;
                }
            }
            catch
            {
                LM = new LogExit("Returning false");
                return false;
            }

            bool IsConnected;
            try
            {
                IsConnected = ComIf.DsrHolding;
            }
            catch
            {
                IsConnected = false;
            }
            LM = new LogExit("Returning " + IsConnected);
            return IsConnected;
        }

        /// <summary>
        /// Polls BytesToRead and reads that many bytes, sleeping 1 ms when nothing is waiting so
        /// the loop does not spin.
        /// </summary>
        void RecvData()
        {
            bool Error = false;
            while (true)
            {
                // Checked once per pass, so a shutdown request waits for the current read or sleep
                // to finish.
                if (KillThread)
                    break;
                int BytesToRead;
                try
                {
                    BytesToRead = ComIf.BytesToRead;
                }
                catch
                {
                    // The port failed, for example the pad was unplugged: the loop ends, so
                    // ThreadRunning is cleared and CloseComIf does not wait forever.
                    break;
                }
                if (BytesToRead > 0)
                {
                    byte[] PktBuff = new byte[BytesToRead];
                    try
                    {
                        int GotData = ComIf.Read(PktBuff, 0, BytesToRead);
                        // Only the bytes Read returned are passed on.
                        Tab.CircBuff.AddToCircularBuffer(PktBuff, GotData);
                    }
                    catch
                    {
                        // A failed read drops that chunk and the loop keeps polling.
                        Error = true;
                        TabletInterface.SigSleep(1);
                    }
                }
                else
                {
                    TabletInterface.SigSleep(1);
                }
            }
            // Reached on both ways out of the loop, which is what CloseComIf waits for.
            ThreadRunning = false;
        }
    }
}
