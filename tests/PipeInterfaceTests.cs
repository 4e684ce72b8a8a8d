/*
 * Tests PipeInterface against two named pipe servers that the test creates itself, one reading
 * what the tablet writes and one writing what the tablet reads. The tablet is opened raw, so bytes
 * from the server stay in CircBuff, where the test takes them out directly. The tests check that a
 * 600-byte write arrives whole and that server bytes reach the buffer. They also check that
 * closing clears ReadPipe and ends the reader thread, that the reader thread ends when the server
 * closes its end, and that opening fails cleanly when no server is listening.
 */
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Evrinex.Tests
{
    public class PipeInterfaceTests
    {
        /// <summary>
        /// Opens the tablet raw against the pipe server's stand-in: the tablet writes into
        /// EvrinexReadPipe and reads EvrinexWritePipe.
        /// </summary>
        static PipeInterface Open(TabletInterface Tablet, NamedPipeServerStream FromTablet, NamedPipeServerStream ToTablet)
        {
            // WaitForConnection blocks until the tablet connects, so both waits run on a task
            // alongside OpenTablet; the Wait below only bounds how long that takes.
            Task Accepted = Task.Run(() => { FromTablet.WaitForConnection(); ToTablet.WaitForConnection(); });
            var Interface = new PipeInterface(Tablet);
            Assert.True(Tablet.OpenTablet(Interface, true));
            Accepted.Wait(5000);
            return Interface;
        }

        static Thread ReadThread(PipeInterface Interface)
        {
            // Reflection reads the private ReadThread field so the tests can join the reader
            // thread; renaming that field breaks these tests.
            return (Thread)typeof(PipeInterface).GetField("ReadThread", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Interface);
        }

        [Fact]
        public void CarriesBytesBothWaysThroughThePipeServer()
        {
            var Tablet = new TabletInterface();
            Tablet.TabletParams.PipeServerName = ".";
            using (var FromTablet = new NamedPipeServerStream(PipeInterface.ReadPipeName, PipeDirection.In))
            using (var ToTablet = new NamedPipeServerStream(PipeInterface.WritePipeName, PipeDirection.Out))
            {
                var Interface = Open(Tablet, FromTablet, ToTablet);

                byte[] Sent = Enumerable.Range(0, 600).Select(i => (byte)i).ToArray();
                Assert.True(Interface.Write(Sent));
                var Arrived = new byte[600];
                int Count = 0;
                // A pipe read may return fewer bytes than asked for, so reading loops until all
                // 600 are in.
                while (Count < 600)
                    Count += FromTablet.Read(Arrived, Count, 600 - Count);
                Assert.Equal(Sent, Arrived);

                ToTablet.Write(new byte[] { 9, 8, 7 }, 0, 3);
                var Got = new byte[8];
                // GetFromCircularBuffer returns how many bytes it took; the spin ends when one
                // call returns all three.
                Assert.True(SpinWait.SpinUntil(() => Tablet.CircBuff.GetFromCircularBuffer(Got, 8) == 3, 5000));
                Assert.Equal(new byte[] { 9, 8, 7 }, Got.Take(3));

                Assert.True(Tablet.CloseTablet());
                Assert.Null(Interface.ReadPipe);
                Assert.True(ReadThread(Interface).Join(5000));
            }
        }

        [Fact]
        public void ReadThreadEndsWhenTheServerClosesItsPipe()
        {
            var Tablet = new TabletInterface();
            Tablet.TabletParams.PipeServerName = ".";
            using (var FromTablet = new NamedPipeServerStream(PipeInterface.ReadPipeName, PipeDirection.In))
            using (var ToTablet = new NamedPipeServerStream(PipeInterface.WritePipeName, PipeDirection.Out))
            {
                var Interface = Open(Tablet, FromTablet, ToTablet);
                // Disposing the server's write end gives the tablet's reader end of pipe, which
                // must end the reader thread on its own, before CloseTablet is called.
                ToTablet.Dispose();
                Assert.True(ReadThread(Interface).Join(5000));
                Assert.True(Tablet.CloseTablet());
            }
        }

        [Fact]
        public void OpenFailsWithNoServerListening()
        {
            var Tablet = new TabletInterface();
            Tablet.TabletParams.PipeServerName = ".";
            // No server exists under the pipe names here, so the connect fails and TabletOpen
            // stays false.
            Assert.False(Tablet.OpenTablet(new PipeInterface(Tablet), true));
            Assert.False(Tablet.TabletOpen);
        }
    }
}
