/*
 * Checks SigWebInterface against the loopback pad service. Opening and closing the tablet show in
 * the service's TabletOpen, a write reaches PadReceived byte for byte, and pen bytes sent by the
 * service come out of SerialInput in order in non-raw mode. The service is stopped in finally
 * whatever happens.
 */
using System.Collections.Generic;
using System.Threading;
using Evrinex.Stubs;
using Xunit;

namespace Evrinex.Tests
{
    public class SigWebInterfaceTests
    {
        [Fact]
        public void CarriesBytesThroughThePadService()
        {
            var Service = new SigWebStandIn();
            var Tablet = new TabletInterface();
            Tablet.TabletParams.SigSockClientName = "localhost";
            Tablet.TabletParams.SigSockPort = Service.Port;
            var Input = new List<byte>();
            Tablet.SerialInput += Chunk => { lock (Input) Input.AddRange(Chunk); };
            try
            {
                var Interface = new SigWebInterface(Tablet);
                Assert.True(Tablet.OpenTablet(Interface, false));
                Assert.True(Service.TabletOpen);

                Assert.True(Interface.Write(new byte[] { 0x3C, 0xA5, 0x00, 0xFF }));
                // PadReceived is compared straight after Write with no wait, so Write must return
                // only after the service holds the bytes.
                Assert.Equal(new byte[] { 0x3C, 0xA5, 0x00, 0xFF }, Service.PadReceived);

                Service.SendPenData(new byte[] { 0x0A, 0x0B, 0x0C });
                Assert.True(SpinWait.SpinUntil(() => { lock (Input) return Input.Count >= 3; }, 5000));
                // The extra 100 ms after the three bytes arrive lets any surplus byte show up, so
                // the equality also checks that nothing more came.
                TabletInterface.SigSleep(100);
                Assert.Equal(new byte[] { 0x0A, 0x0B, 0x0C }, Input);

                Assert.True(Tablet.CloseTablet());
                Assert.False(Service.TabletOpen);
            }
            finally
            {
                Service.Stop();
            }
        }
    }
}
