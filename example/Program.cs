/*
 * Runs one end-to-end session. It starts the loopback pad service and opens a TabletInterface over
 * SigWebInterface in non-raw mode, so input from the pad arrives through the SerialInput event. It
 * then packs the image file named on the command line at one bit per pixel into a window packet
 * and writes it to the pad. Last, it has the pad send five pen bytes and prints what each side
 * received. The pad service must start first because its Port is what the tablet's parameters
 * point at, and it is stopped on both the failure path and the success path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Evrinex.Stubs;

namespace Evrinex.Example
{
    /// <summary>
    /// Sends a picture to the pad's screen over SigWebInterface, with the pad service's stand-in on
    /// loopback, and reads pen bytes back through SerialInput.
    /// </summary>
    class Program
    {
        /// <summary>Command code and mode of the window packet this example sends</summary>
        const byte WindowCommand = 0x10, WindowMode = 0x01;

        static int Main(string[] Args)
        {
            // Exactly one argument, the image path, is accepted; exit code 2 means wrong usage and
            // 1 means the tablet would not open.
            if (Args.Length != 1)
            {
                Console.Error.WriteLine("usage: Example IMAGEFILE");
                return 2;
            }
            // The folder path ends with a directory separator, as in every SetLogFilePath call in
            // these files.
            string LogFolder = Path.Combine(Path.GetTempPath(), "EvrinexExample") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(LogFolder);
            LogMsg.SetLogFilePath(LogFolder);
            LogMsg.SetLogVerbosity(LogMsg.LogVerbose);

            var Pad = new SigWebStandIn();

            var Tablet = new TabletInterface();
            Tablet.TabletParams.SigSockClientName = "localhost";
            Tablet.TabletParams.SigSockPort = Pad.Port;
            var PenInput = new List<byte>();
            // The handler runs on another thread while Main spins on PenInput's count, so every
            // access to the list takes its lock, here and where it is read.
            Tablet.SerialInput += Chunk => { lock (PenInput) PenInput.AddRange(Chunk); };
            var Interface = new SigWebInterface(Tablet);
            // Passing false opens in non-raw mode, in which pad bytes are handed out through
            // SerialInput instead of being left in CircBuff.
            if (!Tablet.OpenTablet(Interface, false))
            {
                Console.Error.WriteLine("the tablet did not open");
                Pad.Stop();
                return 1;
            }

            // The packet takes its position and size from XPosNew and XSizeNew, not from the X
            // asked for here, because the bitmap may widen its window to whole bytes.
            var Picture = new LCDGraphicBitmap(0, 0, Args[0], LCDPixelDepth.LCD_1_Bit);
            var Packet = new LCDWindowedCmdType(WindowCommand, WindowMode,
                (ushort)Picture.XPosNew, (ushort)Picture.TabYPos,
                (ushort)Picture.XSizeNew, (ushort)Picture.TabYSize, Picture.Buffer);
            Interface.Write(Packet.CmdBuffer);
            // PadReceived is filled from the pad service's thread, so it is locked while read;
            // Math.Min keeps GetRange inside a packet shorter than 16 bytes.
            lock (Pad.PadReceived)
                Console.WriteLine("Pad received " + Pad.PadReceived.Count + " bytes, starting "
                    + BitConverter.ToString(Pad.PadReceived.GetRange(0, Math.Min(16, Pad.PadReceived.Count)).ToArray()));

            Pad.SendPenData(new byte[] { 0x81, 0x10, 0x20, 0x30, 0x40 });
            // This waits up to 5000 ms for all five bytes; on a timeout it carries on and prints
            // whatever has arrived.
            SpinWait.SpinUntil(() => { lock (PenInput) return PenInput.Count >= 5; }, 5000);
            lock (PenInput)
                Console.WriteLine("SerialInput gave " + BitConverter.ToString(PenInput.ToArray()));

            Tablet.CloseTablet();
            Pad.Stop();
            Console.WriteLine("Log folder: " + LogFolder);
            return 0;
        }
    }
}
