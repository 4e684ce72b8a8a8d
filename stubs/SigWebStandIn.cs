// Stand-in for the pad's local web service and the pad behind it, on loopback, for the tests and
// the example: the real service and its pad cannot be had on a build machine. It answers the five
// calls that SigWebInterface makes, keeps the bytes posted to TabletData as what the pad was sent,
// and serves the bytes handed to SendPenData as pen input, each once, with their count.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Evrinex.Stubs
{
    internal class SigWebStandIn
    {
        /// <summary>The free loopback port it listens on</summary>
        internal readonly int Port;
        /// <summary>True between OpenTablet/1 and CloseTablet</summary>
        internal volatile bool TabletOpen;
        /// <summary>Every byte posted to TabletData, in order</summary>
        internal readonly List<byte> PadReceived = new List<byte>();

        private readonly List<byte> PenData = new List<byte>();
        private readonly HttpListener Listener = new HttpListener();
        private readonly Thread ServeThread;

        internal SigWebStandIn()
        {
            var Free = new TcpListener(IPAddress.Loopback, 0);
            Free.Start();
            Port = ((IPEndPoint)Free.LocalEndpoint).Port;
            Free.Stop();
            Listener.Prefixes.Add("http://localhost:" + Port + "/");
            Listener.Start();
            ServeThread = new Thread(Serve);
            ServeThread.IsBackground = true;
            ServeThread.Start();
        }

        /// <summary>Hands the service pen bytes, served once to the next TabletData read</summary>
        internal void SendPenData(byte[] Data)
        {
            lock (PenData)
                PenData.AddRange(Data);
        }

        internal void Stop()
        {
            Listener.Close();
            ServeThread.Join();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext Context;
                try
                {
                    Context = Listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                string Body;
                using (var Reader = new StreamReader(Context.Request.InputStream))
                    Body = Reader.ReadToEnd();
                string Reply = Answer(Context.Request.HttpMethod, Context.Request.Url.AbsolutePath, Body);
                Context.Response.StatusCode = Reply == null ? 404 : 200;
                byte[] ReplyBytes = Encoding.ASCII.GetBytes(Reply ?? "");
                Context.Response.OutputStream.Write(ReplyBytes, 0, ReplyBytes.Length);
                Context.Response.Close();
            }
        }

        private string Answer(string Method, string Path, string Body)
        {
            if (Method == "POST" && Path == "/OpenTablet/1")
                TabletOpen = true;
            else if (Method == "POST" && Path == "/CloseTablet")
                TabletOpen = false;
            else if (Method == "POST" && Path == "/TabletData")
            {
                lock (PadReceived)
                    for (int i = 0; i + 1 < Body.Length; i += 2)
                        PadReceived.Add(Convert.ToByte(Body.Substring(i, 2), 16));
            }
            else if (Method == "GET" && Path == "/TabletDataBytes")
            {
                lock (PenData)
                    return PenData.Count.ToString();
            }
            else if (Method == "GET" && Path == "/TabletData")
            {
                lock (PenData)
                {
                    string Hex = BitConverter.ToString(PenData.ToArray()).Replace("-", "");
                    PenData.Clear();
                    return "\"" + Hex + "\"";
                }
            }
            else
                return null;
            return "";
        }
    }
}
