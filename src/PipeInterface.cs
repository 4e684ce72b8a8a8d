/*
 * Exchanges tablet data with a server over two named pipes, named by constants, on the host set in
 * Tab.TabletParams.PipeServerName. Init connects both client streams, starts a background thread
 * that copies incoming bytes into the tablet's circular buffer and, unless raw mode is chosen,
 * starts the serial input handler. Write sends outgoing data in pieces of at most 256 bytes. Close
 * aborts the reader thread, closes both pipes and stops the handler when it was started.
 */
using System;
using System.IO.Pipes;
using System.Threading;
using System.Security.Principal;

namespace Evrinex
{
    class PipeInterface : TabIf
    {
        // Defined constants
        internal const string ReadPipeName = "EvrinexReadPipe";
        internal const string WritePipeName = "EvrinexWritePipe";
        internal const string DefaultServerName = "pipe-server.example";

        // Class variables
        internal NamedPipeClientStream ReadPipe;
        internal NamedPipeClientStream WritePipe;

        Thread ReadThread;

        public PipeInterface(TabletInterface Tablet)
        {
            Tab = Tablet;
        }

        internal override bool Init(bool RawIf)
        {
            new LogEntry();

            // ReadPipe is opened for output and WritePipe for input, so Write sends on ReadPipe
            // while the reader thread reads from WritePipe.
            ReadPipe = new NamedPipeClientStream(Tab.TabletParams.PipeServerName, ReadPipeName, PipeDirection.Out);
            WritePipe = new NamedPipeClientStream(Tab.TabletParams.PipeServerName, WritePipeName, PipeDirection.In);
            try
            {
                // Connect waits at most 100 ms; on failure both streams are closed and set to
                // null, and Init returns false before any thread is started.
                ReadPipe.Connect(100);
            }
            catch
            {
                ReadPipe.Close();
                WritePipe.Close();
                ReadPipe = null;
                WritePipe = null;
                return false;
            }
            try
            {
                WritePipe.Connect(100);
            }
            catch
            {
                ReadPipe.Close();
                WritePipe.Close();
                ReadPipe = null;
                WritePipe = null;
                return false;
            }

            // The thread is started only after both pipes have connected, since ReadData reads
            // WritePipe right away.
            ReadThread = new Thread(ReadData);
            ReadThread.Name = "PipeRead";
            ReadThread.Start();

            // Raw is stored so Close knows whether the serial input handler has to be stopped.
            Raw = RawIf;
            if (!RawIf)
            {
                Tab.StartSerialInputHandler();
            }

            new LogExit();

            return true;
        }

        private void ReadData()
        {
            new LogEntry();

            byte[] buffer = new byte[256];

            while (true)
            {
                // Blocks until data arrives; only the received count is appended to the circular
                // buffer, and a read of 0 bytes means the server closed its end, which ends the loop.
                int len = WritePipe.Read(buffer, 0, 256);
                new LogMessage("Recieved " + len.ToString() + "  bytes");
                if (len > 0)
                {
                    Tab.CircBuff.AddToCircularBuffer(buffer, len);
                }
                else
                {
                    break;
                }
            }

            new LogExit();
        }

        internal override bool Close()
        {
            new LogEntry();

            // When the tablet is not open, Close returns true without touching the thread or the
            // pipes.
            if (!Tab.TabletOpen)
            {
                return true;
            }

            ReadThread.Abort();
            // Shutdown the pipe connection.
            ReadPipe.Close();
            WritePipe.Close();
            ReadPipe = null;
            WritePipe = null;

            if (!Raw)
            {
                Tab.StopSerialInputHandler();
            }

            new LogExit();

            return true;
        }

        internal override bool Write(byte[] Buffer)
        {
            new LogEntry();

            if (Tab.TabletOpen == false)
            {
                return false;
            }

            int len = Buffer.Length;
            int wlen;
            int offset = 0;

            // For example, a 600-byte buffer is sent as 256, 256 and 88 bytes, at offsets 0, 256
            // and 512.
            while (len > 0)
            {
                if (len > 256)
                {
                    wlen = 256;
                }
                else
                {
                    wlen = len;
                }
                ReadPipe.Write(Buffer, offset, wlen);
                len -= wlen;
                offset += wlen;
            }

            new LogExit();

            return true;
        }

        internal override bool Connected()
        {
            new LogEntry();

            new LogExit();

            // The result reflects Tab.TabletOpen only; the pipe streams themselves are not
            // checked.
            return Tab.TabletOpen;
        }

    }
}
