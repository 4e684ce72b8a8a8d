/*
 * Connects a tablet object to an HTTP service. Init builds a base URI from the tablet parameters'
 * client name and port, posts OpenTablet/1 and starts a background receive thread. That thread
 * polls TabletDataBytes. When the count is positive it fetches TabletData as a hex string, decodes
 * it and pushes the bytes into the tablet's circular buffer. Write posts outgoing bytes as hex to
 * the same TabletData endpoint, and while it does so a volatile flag makes the receive loop sleep.
 * Close posts CloseTablet, then sets KillThread and waits until the thread clears ThreadRunning.
 */
using System;
using System.Net;
using System.Threading;
using Evrinex;
using System.Windows.Forms;
using System.IO;

namespace Evrinex
{
    class SigWebInterface : TabIf
    {
        internal const int SigWebPort = 47289;
        private string BaseUri = "";
        private Thread RecvThread;
        /// <summary>
        /// Set by Close and read by the receive thread, which leaves its loop when it sees the
        /// flag.
        /// </summary>
        private volatile bool KillThread;
        /// <summary>
        /// Set true by Init before the thread starts and cleared by the thread when it exits; Close
        /// spins on it.
        /// </summary>
        private volatile bool ThreadRunning;
        /// <summary>
        /// Raised only for the length of a Write POST, so reads and writes do not overlap.
        /// </summary>
        private volatile bool TabletWriteActive;
        public SigWebInterface(TabletInterface Tablet)
        {
            Tab = Tablet;
            TabletWriteActive = false;
        } // end of SigWebInterface()

        /// <summary>
        /// Sends a GET to the full URI with a new WebClient and returns the whole response body,
        /// echoing it to the console. Request errors are passed to the caller; RecvData catches
        /// them.
        /// </summary>
        private string GetProperty(string Prop)
        {
            System.Net.WebClient client = new System.Net.WebClient();


            // Add a user agent header in case the  
            // requested URI contains a query. 
            client.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");

            Stream data = client.OpenRead(Prop);
            StreamReader reader = new StreamReader(data);
            string s = reader.ReadToEnd();
            System.Console.WriteLine(s);

            data.Close();
            reader.Close();
            return s;
        } // end of GetProperty()

        private void SetProperty(String Prop)
        {
            System.Net.WebClient client = new System.Net.WebClient();

            // Add a user agent header in case the  
            // requested URI contains a query. 
            client.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");

            // Opening the stream with POST and closing it at once sends the request with an empty
            // body.
            Stream data = client.OpenWrite(Prop, "POST");
            data.Close();
        } // end of SetProperty()
        private void SetProperty(String Prop, String V)
        {
            System.Net.WebClient client = new System.Net.WebClient();


            // Add a user agent header in case the  
            // requested URI contains a query. 
            client.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");

            Stream data = client.OpenWrite(Prop, "POST");
            // The writer is closed before the stream so the buffered text is flushed into the
            // request body.
            StreamWriter writer = new System.IO.StreamWriter(data);
            writer.Write(V);
            writer.Close();
            data.Close();
        } // end of SetProperty()


        internal override bool Init(bool RawIf)
        {
            LogMsg smsg = new LogEntry(2);
            string sport = Tab.TabletParams.SigSockPort.ToString();
            string sclient = Tab.TabletParams.SigSockClientName;
            LogMsg lmsg;


            BaseUri = "http://" + sclient + ":" + sport + "/";

            SetProperty(BaseUri + "OpenTablet/1");

            KillThread = false;
            RecvThread = new Thread(RecvData);
            RecvThread.Name = "SigWebRecv";

            lmsg = new LogMessage("Starting threads");


            Raw = RawIf;
            if (!RawIf)
                Tab.StartSerialInputHandler();

            // The flag is set before Start so that a Close called right after Init still waits for
            // the thread.
            ThreadRunning = true;
            RecvThread.Start();
            return true;
        } // end of Init()

        private void RecvData()
        {
            // grab the raw input
            for (; ; )
            {
                // While a write is posting, the loop only sleeps in 10 ms steps and does not check
                // KillThread.
                if (TabletWriteActive)
                    TabletInterface.SigSleep(10);
                else
                {
                    if (KillThread)
                        break;
                    int numBytes;

                    // A failed request or a reply that is not a number counts as zero bytes, so
                    // the loop sleeps and polls again.
                    try { numBytes = Convert.ToInt32(GetProperty(BaseUri + "TabletDataBytes")); }
                    catch { numBytes = 0;  }

                    if (numBytes > 0)
                    {
                        string ds;
                        // A failed read goes straight back to the top of the loop without
                        // sleeping.
                        try { ds = GetProperty(BaseUri + "TabletData"); }
                        catch { continue; }
                        int i, v;

                        var chars = ds.ToCharArray();
                        int ci = 0;
                        // The first and last characters of the reply are not decoded. For example,
                        // a 6-character reply gives (6-2)>>1 = 2 bytes, decoded from character
                        // pairs 1-2 and 3-4.
                        byte[] data = new byte[(ds.Length - 2) >> 1];
                        for (i = 1; i < ds.Length -1; i+=2)
                        {
                            // The first character of each pair is the high nibble.
                            v = FromAsciiHex(chars[i]);
                            v <<= 4;
                            v |= FromAsciiHex(chars[i + 1]);
                            data[ci++]=Convert.ToByte(v);
                        }
                        Tab.AddToCircularBuffer(data);
                    }
                    else
                        TabletInterface.SigSleep(10);
                }
            }

            // Clearing this lets Close's wait loop end.
            ThreadRunning = false;
            RecvThread.Abort();
        } // end of RecvData()
        internal override bool Close()
        {
            // If the tablet is not open, nothing is posted and the receive thread is not asked to
            // stop.
            if (!Tab.TabletOpen)
                return true;

            SetProperty(BaseUri + "CloseTablet");

            KillThread = true;
            while (ThreadRunning)
                TabletInterface.SigSleep(10);

            if (!Raw)
                Tab.StopSerialInputHandler();
            TabletWriteActive = false;
            return true;
        } // end of Close()

        internal override bool Write(byte[] Buffer)
        {
            LogData dmsg = new LogData("Write: ", Buffer);


            TabletWriteActive = true;
            SetProperty(BaseUri + "TabletData", ToAsciiHex(Buffer));
            TabletWriteActive = false;
            return true;
        } // end of Write()

        internal override bool Connected()
        {
            return Tab.TabletOpen;
        } // end of Connected()

        /// <summary>
        /// Lowercase letters are folded to uppercase by subtracting 32. Digits map to 0-9 and
        /// letters are counted from 'A', so 'f' becomes 'F', which gives 15.
        /// </summary>
        internal int FromAsciiHex(char Ch)
        {
            char ch;
            if (Ch >= 'a' && Ch <= 'z')
                ch = (char)(Ch - 32);
            else
                ch = Ch;

            if (ch >= '0' && ch <= '9')
                return ch - '0';
            else
                return ch - 'A' + 10;
        } // end of FromAsciiHex()

        /// <summary>
        /// Each byte becomes two uppercase hex characters, high nibble first, with no separators.
        /// For example, {0x1F, 0x02} gives "1F02", and an empty array gives an empty string.
        /// </summary>
        internal string ToAsciiHex(byte[] Data)
        {
            int i;
            string S = string.Empty;

            for (i = 0; i < Data.Length; i++)
            {
                S += ToAsciiHex((Data[i] & 0xf0) >> 4);
                S += ToAsciiHex(Data[i] & 0xf);
            }
            return S;
        } // end of ToAsciiHex(byte[])

        /// <summary>
        /// Expects a nibble from 0 to 15. For example, 11 gives 'A' + 1, which is 'B'.
        /// </summary>
        internal char ToAsciiHex(int V)
        {
            char cV;
            if (V < 10)
            {
                cV = '0';
                cV += (char)V;
            }
            else
            {
                cV = 'A';
                cV += (char)(V - 10);
            }
            return cV;
        } // end of ToAsciiHex(int)
    } // end of class SigWebInterface
} // end of namespace Evrinex
