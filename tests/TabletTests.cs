/*
 * Tests TabletInterface's input handler and CircularBuffer. 3000 bytes fed in 100-byte pieces must
 * come out of SerialInput in order, input added after the handler stops must stay in CircBuff, and
 * a full CircularBuffer must overwrite its oldest bytes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace Evrinex.Tests
{
    public class TabletTests
    {
        [Fact]
        public void SerialInputHandlerHandsOnInputInOrderUntilStopped()
        {
            var Tablet = new TabletInterface();
            var Received = new List<byte>();
            Tablet.SerialInput += Chunk => { lock (Received) Received.AddRange(Chunk); };
            Tablet.StartSerialInputHandler();
            byte[] Sent = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
            // Thirty pieces of 100 bytes, each a separate add, so the order check spans many
            // handler wake-ups.
            for (int i = 0; i < Sent.Length; i += 100)
            {
                Tablet.AddToCircularBuffer(Sent.Skip(i).Take(100).ToArray());
            }
            Assert.True(SpinWait.SpinUntil(() => { lock (Received) return Received.Count >= Sent.Length; }, 5000));
            Tablet.StopSerialInputHandler();
            Assert.Equal(Sent, Received);

            // Stopped, as in raw mode, input stays in the buffer.
            Tablet.AddToCircularBuffer(new byte[] { 7, 8, 9 });
            TabletInterface.SigSleep(20);
            var Left = new byte[10];
            Assert.Equal(3, Tablet.CircBuff.GetFromCircularBuffer(Left, 10));
            Assert.Equal(new byte[] { 7, 8, 9 }, Left.Take(3));
        }

        [Fact]
        public void FullCircularBufferKeepsTheNewestBytes()
        {
            // This buffer has a capacity of four bytes.
            var Buffer = new CircularBuffer(4);
            Buffer.AddToCircularBuffer(new byte[] { 1, 2, 3 }, 3);
            var Got = new byte[6];
            // Taking 2 of 1,2,3 leaves 3. Adding four bytes (count 4, so the 99 is ignored) makes
            // five for four slots, so 3 is overwritten and 4,5,6,7 remain.
            Assert.Equal(2, Buffer.GetFromCircularBuffer(Got, 2));
            // Wraps round the end and overwrites the oldest byte.
            Buffer.AddToCircularBuffer(new byte[] { 4, 5, 6, 7, 99 }, 4);
            Assert.Equal(4, Buffer.GetFromCircularBuffer(Got, 6));
            Assert.Equal(new byte[] { 4, 5, 6, 7 }, Got.Take(4));
            // An empty buffer gives back 0.
            Assert.Equal(0, Buffer.GetFromCircularBuffer(Got, 6));
        }
    }
}
