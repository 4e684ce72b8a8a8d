using System;
using System.IO.MemoryMappedFiles;
using System.Threading;

namespace Evrinex.Utilities
{
    /// <summary>
    /// A named shared-memory mailbox between the two instances open on the same name: what one
    /// writes reaches the ReceiveHandler of the other, each message whole and in order.
    /// </summary>
    /// <remarks>
    ///     The map holds one message at a time, its length in the first four bytes. The first
    ///     instance open on the name is side 0 and the other side 1; each side has a named event
    ///     that tells it a message waits, and a named event tells a writer the slot is free.
    /// </remarks>
    internal class SharedMemory
    {
        /// <summary>Raised on the receive thread with each message from the other instance</summary>
        internal event ReceivedEventHandler<byte[]> ReceiveHandler;

        private MemoryMappedFile Map;
        private MemoryMappedViewAccessor View;
        /// <summary>Held by side 0 while it is open, so the next instance to open takes side 1</summary>
        private EventWaitHandle SideZero;
        private EventWaitHandle SlotFree;
        private EventWaitHandle MessageForMe;
        private EventWaitHandle MessageForOther;
        private Thread RecvThread;
        private volatile bool KillThread;

        internal SharedMemory(string Name, uint Size)
        {
            Map = MemoryMappedFile.CreateOrOpen(Name, Size);
            View = Map.CreateViewAccessor();
            bool IsSideZero;
            SideZero = new EventWaitHandle(false, EventResetMode.ManualReset, Name + "Side0", out IsSideZero);
            if (!IsSideZero)
            {
                SideZero.Close();
                SideZero = null;
            }
            SlotFree = new EventWaitHandle(true, EventResetMode.AutoReset, Name + "Free");
            MessageForMe = new EventWaitHandle(false, EventResetMode.AutoReset, Name + "For" + (IsSideZero ? 0 : 1));
            MessageForOther = new EventWaitHandle(false, EventResetMode.AutoReset, Name + "For" + (IsSideZero ? 1 : 0));
            RecvThread = new Thread(RecvData);
            RecvThread.Name = "SharedMemoryRecv";
            RecvThread.Start();
        }

        /// <summary>
        /// Sends a message to the other instance, waiting while the last message is not yet taken
        /// </summary>
        internal void Write(byte[] Data)
        {
            SlotFree.WaitOne();
            View.Write(0, Data.Length);
            View.WriteArray(4, Data, 0, Data.Length);
            MessageForOther.Set();
        }

        /// <summary>
        /// Stops the receive thread and frees the map
        /// </summary>
        internal void Close()
        {
            KillThread = true;
            RecvThread.Join();
            if (SideZero != null)
                SideZero.Close();
            SlotFree.Close();
            MessageForMe.Close();
            MessageForOther.Close();
            View.Dispose();
            Map.Dispose();
        }

        private void RecvData()
        {
            while (!KillThread)
            {
                // Takes nothing until a handler is attached, so no message is dropped; waits in
                // short steps so Close is seen.
                ReceivedEventHandler<byte[]> Handler = ReceiveHandler;
                if (Handler == null)
                {
                    Thread.Sleep(10);
                    continue;
                }
                if (!MessageForMe.WaitOne(10))
                    continue;
                byte[] Data = new byte[View.ReadInt32(0)];
                View.ReadArray(4, Data, 0, Data.Length);
                SlotFree.Set();
                Handler(Data);
            }
        }
    }
}
