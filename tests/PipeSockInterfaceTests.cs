/*
 * Tests PipeSockInterface, which carries tablet data through a pair of named shared-memory
 * channels in framed messages. The test plays the client program with its own SharedMemory objects
 * on the same names. It checks that a 40000-byte write arrives as three framed chunks that
 * ReadIncomingMessage puts back together, and that a framed message from the peer lands in
 * CircBuff when the tablet is raw. It also checks that a message sent while the tablet is closed
 * waits and comes out of SerialInput after a non-raw reopen. A second test feeds
 * ReadIncomingMessage malformed headers.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Evrinex.Utilities;
using Xunit;

namespace Evrinex.Tests
{
    public class PipeSockInterfaceTests
    {
        [Fact]
        public void CarriesFramedChunksBetweenTabletAndPeer()
        {
            var Tablet = new TabletInterface();
            Tablet.TabletParams.SigSockClientName = "PipeSockTest";
            // The client program's side: it writes into the tablet's Read channel and reads its Write channel.
            var PeerOut = new SharedMemory("Global\\EvrinexPipeSockTestRead", 36864u);
            var PeerIn = new SharedMemory("Global\\EvrinexPipeSockTestWrite", 36864u);
            var Chunks = new List<byte[]>();
            PeerIn.ReceiveHandler += Chunk => { lock (Chunks) Chunks.Add(Chunk); };
            var Interface = new PipeSockInterface(Tablet);
            try
            {
                Assert.True(Tablet.OpenTablet(Interface, true));
                byte[] Sent = Enumerable.Range(0, 40000).Select(i => (byte)(i * 7)).ToArray();
                Assert.True(Interface.Write(Sent));
                Assert.True(SpinWait.SpinUntil(() => { lock (Chunks) return Chunks.Count == 3; }, 5000));
                // The three lengths sum to 40012, so each chunk carries four bytes beyond its
                // data: 16384 + 16384 + 7232 = 40000.
                Assert.Equal(new[] { 16388, 16388, 7236 }, Chunks.Select(c => c.Length));
                // ReadIncomingMessage strips each chunk's framing, and the pieces joined in order
                // must equal what was sent.
                Assert.Equal(Sent, Chunks.SelectMany(c => Interface.ReadIncomingMessage(c)));

                // MakeOutgoingMessage frames bytes the same way, so the peer writes what the
                // tablet expects to read.
                PeerOut.Write(Interface.MakeOutgoingMessage(new byte[] { 1, 2, 3 }));
                var Got = new byte[8];
                Assert.True(SpinWait.SpinUntil(() => Tablet.CircBuff.GetFromCircularBuffer(Got, 8) == 3, 5000));
                Assert.Equal(new byte[] { 1, 2, 3 }, Got.Take(3));
                Tablet.CloseTablet();

                // Closed, the tablet takes nothing from the peer.
                PeerOut.Write(Interface.MakeOutgoingMessage(new byte[] { 4 }));
                // There is nothing to wait on here, so a fixed pause gives a stray delivery time
                // to show up.
                TabletInterface.SigSleep(100);
                Assert.Equal(0, Tablet.CircBuff.GetFromCircularBuffer(Got, 8));

                // Reopened, not raw: the message left waiting, then the next, come out of SerialInput.
                var Input = new List<byte>();
                Tablet.SerialInput += Chunk => { lock (Input) Input.AddRange(Chunk); };
                Interface = new PipeSockInterface(Tablet);
                Assert.True(Tablet.OpenTablet(Interface, false));
                // The byte 4 sent while the tablet was closed was left waiting, so it must arrive
                // ahead of 5 and 6.
                PeerOut.Write(Interface.MakeOutgoingMessage(new byte[] { 5, 6 }));
                Assert.True(SpinWait.SpinUntil(() => { lock (Input) return Input.Count >= 3; }, 5000));
                Assert.Equal(new byte[] { 4, 5, 6 }, Input);
            }
            finally
            {
                Tablet.CloseTablet();
                PeerOut.Close();
                PeerIn.Close();
            }
        }

        [Fact]
        public void ReadIncomingMessageRejectsBadHeaders()
        {
            var Interface = new PipeSockInterface(new TabletInterface());
            // The cases show the first four bytes acting as a little-endian data length. For
            // 1,0,0,0 followed by 9,8, only 9 comes back; a length of 2 with one byte after it is
            // refused, as is a length with its top bit set or a header shorter than four bytes.
            Assert.Empty(Interface.ReadIncomingMessage(null));
            Assert.Empty(Interface.ReadIncomingMessage(new byte[] { 1, 0, 0 }));
            Assert.Empty(Interface.ReadIncomingMessage(new byte[] { 1, 0, 0, 0x80, 9 }));
            Assert.Empty(Interface.ReadIncomingMessage(new byte[] { 2, 0, 0, 0, 9 }));
            Assert.Equal(new byte[] { 9 }, Interface.ReadIncomingMessage(new byte[] { 1, 0, 0, 0, 9, 8 }));
        }
    }
}
