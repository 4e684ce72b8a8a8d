/*
 * Tests SerialInterface against a pseudo-terminal pair made by socat. One end is linked as COM<n>,
 * and the test opens the other as the pad. It checks bytes both ways in non-raw mode, that closing
 * clears ComIf and stops the input handler, that closing returns after the pad disappears, and
 * that an open on a missing port fails with no handler left running. Each test uses its own port
 * number (91, 92, 93) so the links never clash, and kills socat and deletes both links in finally.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Evrinex.Tests
{
    /// <summary>
    /// The pad is a pseudo-terminal that socat pairs with COM&lt;n&gt; in the test host's working
    /// directory; the modem-line stand-in in stubs/ is preloaded into the test host.
    /// </summary>
    public class SerialInterfaceTests
    {
        [Fact]
        public void CarriesBytesBetweenTabletAndPad()
        {
            // The PortNumber set below must match the digits in this link name.
            string Port = Path.Combine(Environment.CurrentDirectory, "COM91");
            string Pad = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var Socat = Process.Start("socat", "pty,rawer,link=" + Port + " pty,rawer,link=" + Pad);
            var Tablet = new TabletInterface();
            Tablet.TabletParams.PortNumber = 91;
            var Input = new List<byte>();
            Tablet.SerialInput += Chunk => { lock (Input) Input.AddRange(Chunk); };
            try
            {
                // socat creates the links after it has started, so the test waits for both to
                // exist.
                Assert.True(SpinWait.SpinUntil(() => File.Exists(Port) && File.Exists(Pad), 5000));
                // A buffer size of 1 leaves the FileStream with no buffering of its own, so writes
                // go straight to the terminal.
                using (var PadEnd = new FileStream(Pad, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1))
                {
                    var Interface = new SerialInterface(Tablet);
                    Assert.True(Tablet.OpenTablet(Interface, false));
                    Assert.True(Interface.Connected());

                    byte[] Sent = Enumerable.Range(0, 100).Select(i => (byte)(i + 1)).ToArray();
                    Assert.True(Interface.Write(Sent));
                    var Arrived = new byte[100];
                    int Count = 0;
                    // The read runs on a task so a lost byte becomes a failed Wait after 5000 ms
                    // rather than a blocked test; a terminal read can return part of the data,
                    // hence the loop.
                    Task Reading = Task.Run(() => { while (Count < 100) Count += PadEnd.Read(Arrived, Count, 100 - Count); });
                    Assert.True(Reading.Wait(5000));
                    Assert.Equal(Sent, Arrived);

                    PadEnd.Write(new byte[] { 0x41, 0x42, 0x43 }, 0, 3);
                    PadEnd.Flush();
                    Assert.True(SpinWait.SpinUntil(() => { lock (Input) return Input.Count >= 3; }, 5000));
                    Assert.Equal(new byte[] { 0x41, 0x42, 0x43 }, Input);

                    Assert.True(Tablet.CloseTablet());
                    // Closing clears ComIf.
                    Assert.Null(Interface.ComIf);
                    // With the handler stopped, input stays in the buffer.
                    Tablet.AddToCircularBuffer(new byte[] { 1 });
                    // The short pause gives a running handler the chance to take the byte; a count
                    // of 1 shows none did.
                    TabletInterface.SigSleep(20);
                    Assert.Equal(1, Tablet.CircBuff.GetFromCircularBuffer(new byte[4], 4));
                }
            }
            finally
            {
                Socat.Kill();
                Socat.WaitForExit();
                File.Delete(Port);
                File.Delete(Pad);
            }
        }

        [Fact]
        public void CloseEndsWhenThePadIsUnplugged()
        {
            string Port = Path.Combine(Environment.CurrentDirectory, "COM93");
            string Pad = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var Socat = Process.Start("socat", "pty,rawer,link=" + Port + " pty,rawer,link=" + Pad);
            var Tablet = new TabletInterface();
            Tablet.TabletParams.PortNumber = 93;
            try
            {
                Assert.True(SpinWait.SpinUntil(() => File.Exists(Port) && File.Exists(Pad), 5000));
                Assert.True(Tablet.OpenTablet(new SerialInterface(Tablet), true));
                Socat.Kill();
                Socat.WaitForExit();
                // Gives the receive thread time to meet the failed port before Close asks it to end.
                TabletInterface.SigSleep(200);
                // CloseTablet runs on a task so a hang fails the test after 5000 ms.
                Assert.True(Task.Run(() => Tablet.CloseTablet()).Wait(5000));
            }
            finally
            {
                // socat may already have been killed inside the try block.
                if (!Socat.HasExited) Socat.Kill();
                File.Delete(Port);
                File.Delete(Pad);
            }
        }

        [Fact]
        public void OpenFailsWithNoPortAndLeavesNoHandlerRunning()
        {
            var Tablet = new TabletInterface();
            // No COM92 link is ever created, so opening must fail.
            Tablet.TabletParams.PortNumber = 92;
            bool Raised = false;
            Tablet.SerialInput += Chunk => Raised = true;
            Assert.False(Tablet.OpenTablet(new SerialInterface(Tablet), false));
            // The added bytes must stay in the buffer and SerialInput must not be raised, which
            // shows the failed open did not start the handler.
            Tablet.AddToCircularBuffer(new byte[] { 1, 2 });
            TabletInterface.SigSleep(20);
            Assert.False(Raised);
            Assert.Equal(2, Tablet.CircBuff.GetFromCircularBuffer(new byte[4], 4));
        }
    }
}
