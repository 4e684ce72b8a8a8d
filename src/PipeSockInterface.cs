/*
 * Exchanges tablet data through two named shared-memory regions, one read and one written, whose
 * names are built from the tablet's client name. Init creates both regions and subscribes only the
 * incoming one. Each incoming notification has its 4-byte little-endian length header stripped
 * before the payload goes into the tablet's circular buffer. Write splits outgoing data into
 * chunks of at most 16384 bytes, each wrapped with the same header. A volatile HandShake flag is
 * set by HandleProducerReceiveEvent and polled by WaitForHandShake.
 */
using System;
using Evrinex.Utilities;


namespace Evrinex
{
	internal class PipeSockInterface : TabIf
	{
        private SharedMemory IncomingData = null;
        private SharedMemory OutGoingData = null;
        /// <summary>
        /// Volatile so the polling loop in WaitForHandShake sees the write made by the receive
        /// handler rather than a cached value.
        /// </summary>
        private volatile bool HandShake = false;
        private byte[] Dummy = new byte[4];

		public PipeSockInterface(TabletInterface Tablet)
		{
			Tab = Tablet;
		}

		internal override bool Init(bool RawIf)
		{
			LogMsg Entrylog = new LogEntry();
 
            Dummy[0] = 0;
            Dummy[1] = 0;
            Dummy[2] = 0;
            Dummy[3] = 0;

            // The two names differ only in their Read/Write suffix, so the incoming and outgoing
            // traffic use separate regions.
            string ConsumerName = "Global\\Evrinex" + Tab.TabletParams.SigSockClientName + "Read";
            string ProducerName = "Global\\Evrinex" + Tab.TabletParams.SigSockClientName + "Write";

            // Each region holds 36864 bytes, which is enough for the largest frame Write builds:
            // 16384 payload bytes plus a 4-byte header makes 16388.
            IncomingData = new SharedMemory(ConsumerName, 36864u);
            OutGoingData = new SharedMemory(ProducerName, 36864u);

            IncomingData.ReceiveHandler += new ReceivedEventHandler<byte[]>(this.HandleConsumerReceiveEvent);
            LogMsg logc = new LogMessage("Consumer Incoming Name = " + ConsumerName);
            LogMsg logp = new LogMessage("Producer OutGoing Name = " + ProducerName);
                        
            Raw = RawIf;

			// The serial input handler runs only in non-raw mode, and Close stops it only in the
			// same case.
			if (!RawIf)
			{
				Tab.StartSerialInputHandler();
			}

			LogMsg Exitlog = new LogExit("Exiting true ");
			return true;
		}

        public void HandleConsumerReceiveEvent(byte[] item)
        {
            LogMsg Entrylog = new LogEntry();
            // A malformed message is unwrapped to an empty array, and that empty array is still
            // added to the buffer.
            Tab.AddToCircularBuffer(ReadIncomingMessage(item));
            LogMsg Exitlog = new LogExit();
            return;

        }


        public void HandleProducerReceiveEvent(byte[] item)
        {

            LogMsg Entrylog = new LogEntry();
            // Four zero bytes are what ReadIncomingMessage would read as a header announcing a
            // zero-length payload.
            if (item[0] == 0 
                && item[1] == 0
                && item[2] == 0
                && item[3] == 0)
            {
                HandShake = true;
                LogMsg m = new LogMessage("Setting handshake true");
                TabletInterface.SigSleep(0);
            }

            LogMsg Exitlog = new LogExit();
            return;
        }


        public byte[] ReadIncomingMessage(byte[] Msg)
        {

            if (Msg == null || Msg.Length < 4)
            {
                return new byte[0];
            }

            // Rebuilds the length little-endian, so header bytes 05 01 00 00 give 0x105, which is
            // 261. A top byte of 0x80 or more makes the value negative.
            int Length = Msg[3];
            Length <<= 8;
            Length |= Msg[2];
            Length <<= 8;
            Length |= Msg[1];
            Length <<= 8;
            Length |= Msg[0];
            // Rejects any length that runs past the bytes after the header. Trailing bytes beyond
            // the declared length are ignored.
            if (Length < 0 || Length > Msg.Length - 4)
            {
                return new byte[0];
            }
            int i;
            byte[] Data = new byte[Length];

            for (i = 0; i < Length; i++)
            {
                Data[i] = Msg[i + 4];
            }

            return Data;
        }

        public byte[] MakeOutgoingMessage(byte[] Buffer)
        {
            
            int Length = Buffer.Length;
            byte[] Data = new byte[Length + 4];

           
            // Writes the header in the same byte order that ReadIncomingMessage reads, so a length
            // of 300 becomes 2C 01 00 00.
            Data[3] = (byte)((Length >> 24) & 0xFF);
            Data[2] = (byte)((Length >> 16) & 0xFF);
            Data[1] = (byte)((Length >> 8) & 0xFF);
            Data[0] = (byte)(Length & 0xFF);

            for (int i = 0; i < Length; i++)
            {
                Data[i + 4] = Buffer[i];
            }

            return Data;
        }



		internal override bool Close()
		{
			LogMsg Entrylog = new LogEntry();

			// When the tablet is not open, Close returns true without closing either region.
			if (!Tab.TabletOpen)
				return true;	// Pipe not opened yet

			// Stop input handler if active
			if (!Raw)
			{
				Tab.StopSerialInputHandler();
			}

            
            OutGoingData.Close();
            IncomingData.Close();
			LogMsg Exitlog = new LogExit();
			return true;
		}

        internal override bool Write(byte[] Buffer)
        {



            // Buffer contains the bytes to write
            LogMsg Entrylog = new LogEntry(2, "Writing " + Buffer.Length + " byte");

            if (!Tab.TabletOpen)
            {
                LogMsg exitlog = new LogExit(2, "Tablet is not open");
                return false;	// Pipe not open yet
            }

            // A 40000-byte buffer goes out as three frames of 16384, 16384 and 7232 bytes, each
            // with its own header. An empty buffer sends nothing and still returns true.
            int BytesToSend = Buffer.Length;
            int theseBytes = 0;
            int TotalSent = 0;

            while (BytesToSend > 0)
            {
                if (BytesToSend > 16384)
                {
                    theseBytes = 16384;
                }
                else
                {
                    theseBytes = BytesToSend;
                }
                byte[] ChopBuffer = new byte[theseBytes];
                for (int i = 0; i < theseBytes; i++)
                {
                    ChopBuffer[i] = Buffer[TotalSent + i];
                }
                
                // have to build the header to tell the client how many bytes to expect
                // and create the entire byte array to send 
                byte[] SendBuffer = MakeOutgoingMessage(ChopBuffer);
                OutGoingData.Write(SendBuffer);
                BytesToSend -= theseBytes;
                TotalSent += theseBytes;

            }
     
            LogMsg Exitlog = new LogExit();

            return true;
        }

        private void WaitForHandShake()
        {
            LogMsg Entrylog = new LogEntry();

            // Blocks with no timeout, sleeping between checks, until the flag is set.
            while (HandShake == false)
            {
                TabletInterface.SigSleep(1);
            }

            LogMsg Exitlog = new LogExit();

        }

		internal override bool Connected()
		{
			// Always reports true and does not check the shared-memory regions.
			bool CFlag = true;

			LogMsg Exitlog = new LogExit("Returning " + CFlag);
			return CFlag;
		}

	}
}
