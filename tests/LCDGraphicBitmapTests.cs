/*
 * Checks how LCDGraphicBitmap packs pixels into Buffer at 1, 2, 4 and 8 bits per pixel. The source
 * is either an image file or an in-memory Bitmap, and packing may start at an offset into the
 * image. It also checks that LCDWindowedCmdType lays a packed picture out behind its header.
 * Pictures are built pixel by pixel by Picture, so each expected buffer can be matched against
 * known colours.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace Evrinex.Tests
{
    public class LCDGraphicBitmapTests
    {
        /// <summary>
        /// Each inner array is one image row, left to right. The width comes from the first row, so
        /// every row must be at least that long.
        /// </summary>
        static Bitmap Picture(params Color[][] Rows)
        {
            var Image = new Bitmap(Rows[0].Length, Rows.Length);
            for (int j = 0; j < Rows.Length; j++)
                for (int i = 0; i < Rows[j].Length; i++)
                    Image.SetPixel(i, j, Rows[j][i]);
            return Image;
        }

        /// <summary>
        /// Pure white and pure black, used as the plain background and foreground in these
        /// pictures.
        /// </summary>
        static readonly Color W = Color.FromArgb(255, 255, 255), K = Color.FromArgb(0, 0, 0);

        [Fact]
        public void PacksAnImageFileAtOneBitFromAnUnalignedXPos()
        {
            string FileName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");
            using (var Image = Picture(new[] { K, W, W, K }, new[] { W, Color.FromArgb(130, 130, 130), Color.FromArgb(100, 100, 100), W }))
                Image.Save(FileName, ImageFormat.Png);
            var Packed = new LCDGraphicBitmap(5, 0, FileName, LCDPixelDepth.LCD_1_Bit, 128);
            // The file is deleted before the asserts, so a failing assertion still leaves no file
            // behind.
            File.Delete(FileName);
            // Widened to pixels 0-15: column 0 lands on bit 5 of byte 0, column 3 on the top bit of byte 1.
            Assert.Equal(0, Packed.XPosNew);
            // At one bit per pixel, 16 pixels make two bytes per row, so the two rows give the
            // four bytes expected below.
            Assert.Equal(16, Packed.XSizeNew);
            Assert.Equal(new byte[] { 0x04, 0x80, 0x01, 0x00 }, Packed.Buffer);
        }

        [Fact]
        public void PacksExactColoursInBitPairsAndNibbles()
        {
            var Yellow = Color.FromArgb(255, 255, 0);
            var Red = Color.FromArgb(255, 0, 0);
            var NearWhite = Color.FromArgb(254, 255, 255);
            // Five pixels at two bits fill ten bits, so the single row takes two bytes. NearWhite
            // is one step off white in red, so this row also covers a colour that is not exact.
            var TwoBit = new LCDGraphicBitmap(0, 0, Picture(new[] { W, Yellow, Red, W, NearWhite }), LCDPixelDepth.LCD_2_Bit);
            Assert.Equal(new byte[] { 0xDB, 0x00 }, TwoBit.Buffer);

            var Maroon = Color.FromArgb(128, 0, 0);
            var Blue = Color.FromArgb(0, 0, 255);
            var Silver = Color.FromArgb(192, 192, 192);
            // Started at X 1, the window is widened back to X 0, so four pixels at four bits make
            // the two bytes expected.
            var FourBit = new LCDGraphicBitmap(1, 0, Picture(new[] { Maroon, Blue, Silver }), LCDPixelDepth.LCD_4_Bit);
            Assert.Equal(new byte[] { 0x01, 0xC7 }, FourBit.Buffer);
        }

        [Fact]
        public void PacksEightBitsAsThreeThreeTwo()
        {
            // At eight bits a pixel is a whole byte, so X 3 needs no widening and two pixels give
            // two bytes.
            var Packed = new LCDGraphicBitmap(3, 0, Picture(new[] { Color.FromArgb(0xE0, 0x40, 0xC0), W }), LCDPixelDepth.LCD_8_Bit);
            Assert.Equal(new byte[] { 0xEB, 0xFF }, Packed.Buffer);
        }

        [Fact]
        public void OffsetConstructorPacksTheImageFromTheOffset()
        {
            var Image = Picture(new[] { W, W, W, W }, new[] { W, K, W, Color.FromArgb(0, 0xFF, 0) }, new[] { W, W, K, W });
            // Packing starts at image column 1, row 1, so the 3-by-2 region below and to the right
            // of it gives six bytes at eight bits per pixel.
            var Packed = new LCDGraphicBitmap(0, 0, Image, 1, 1, LCDPixelDepth.LCD_8_Bit);
            Assert.Equal(new byte[] { 0x00, 0xFF, 0x1C, 0xFF, 0x00, 0xFF }, Packed.Buffer);
        }

        [Fact]
        public void WindowPacketCarriesThePackedPicture()
        {
            var Packed = new LCDGraphicBitmap(0, 0, Picture(new[] { K, W }), LCDPixelDepth.LCD_8_Bit);
            // The expected layout is code 0x12, mode 3, then X 320, Y 7, width 2 and height 1,
            // each as two bytes with the high byte first (320 is 0x0140, hence 0x01, 0x40),
            // followed by the packed data.
            var Packet = new LCDWindowedCmdType(0x12, 3, 320, 7, (ushort)Packed.XSizeNew, (ushort)Packed.TabYSize, Packed.Buffer);
            Assert.Equal(new byte[] { 0x12, 3, 0x01, 0x40, 0, 7, 0, 2, 0, 1, 0x00, 0xFF }, Packet.CmdBuffer);
            Assert.Equal(0x12, Packet.getCmdCode());
            Assert.Equal(3, Packet.getModeByte());
            Assert.Equal(320, Packet.getPosX());
            Assert.Equal(7, Packet.getPosY());
            Assert.Equal(2, Packet.getSizeX());
            Assert.Equal(1, Packet.getSizeY());
            Assert.Equal(Packed.Buffer, Packet.getData());
        }
    }
}
