/*
 * Builds a packed, byte-aligned pixel buffer for an LCD at 1, 2, 4 or 8 bits per pixel, from a
 * blank area, a System.Drawing bitmap or an image file. Each constructor stores the threshold and
 * calls Init, which widens the requested rectangle to whole bytes and allocates a zeroed buffer.
 * It then feeds source pixels one at a time through SetPixel. SetPixel dispatches on PixelDepth to
 * a per-depth writer that turns the color into a pixel code and places it in the right bits. Init
 * must therefore run before any pixel is written.
 */
using System;

namespace Evrinex {
    #region Imports


    #endregion

    /// <summary>
    /// Holds one packed image: Buffer stores rows top to bottom, each BytesWide bytes long, with
    /// the leftmost pixel of each byte in its highest bits.
    /// </summary>
    internal class LCDGraphicBitmap {
        internal byte[] Buffer;

        /// <summary>
        /// Equals BytesWide times the row count; every writer skips any position at or past it.
        /// </summary>
        internal int BufferSize;

        /// <summary>
        /// Bit masks indexed by a pixel's position within its byte in 1-bit mode; index 0 selects
        /// bit 7, so the leftmost pixel of each byte lands in the most significant bit.
        /// </summary>
        private byte[] PixelMap_1_Bit = new byte[] {
            0x80, 0x40, 0x20, 0x10, 0x08, 0x04, 0x02, 0x01
        };

        /// <summary>
        /// Bytes per buffer row after the requested span is widened to whole bytes.
        /// </summary>
        private int BytesWide;

        /// <summary>
        /// XPosNew and XSizeNew are the requested left edge and width rounded out to byte
        /// boundaries, in pixels; TabYPos and TabYSize are the requested top and height, which need
        /// no rounding.
        /// </summary>
        internal int XSizeNew, XPosNew, TabYPos,
                     TabYSize;

        /// <summary>
        /// XOffset is how far the requested left edge sits past the aligned edge XPosNew, in
        /// pixels; the packed writers add it to X so that pixel 0 lands at that offset inside the
        /// first byte. RealXSize and RealYSize bound the X and Y the writers accept.
        /// </summary>
        private int XOffset, RealXSize, RealYSize, TabXPos,
                     TabXSize;

        internal LCDPixelDepth PixelDepth;

        /// <summary>
        /// Average-brightness cutoff used only by the 1-bit writer.
        /// </summary>
        private int Threshold;

        /// <summary>
        /// Creates an all-zero image of the given depth with nothing drawn into it.
        /// </summary>
        internal LCDGraphicBitmap(int XPos, int YPos,
                                   int XSize, int YSize,
                                   LCDPixelDepth Depth,
                                   int TextThreshold) {
            Threshold = TextThreshold;
            Init(XPos, YPos, XSize, YSize, Depth);
            return;
        } // LCDGraphicBitmap

        /// <summary>
        /// Copies the top-left XSize by YSize block of Bmp pixel by pixel; Bmp must be at least
        /// that large, because Bitmap.GetPixel throws for coordinates outside the image.
        /// </summary>
        internal LCDGraphicBitmap(int XPos, int YPos,
                                   int XSize, int YSize,
                                   System.Drawing.Bitmap Bmp,
                                   LCDPixelDepth Depth,
                                   int TextThreshold) {
            Threshold = TextThreshold;
            Init(XPos, YPos, XSize, YSize, Depth);

            for(int j = 0; j < YSize; j++) {
                for(int i = 0; i < XSize; i++) {
                    System.Drawing.Color pixel = Bmp.GetPixel(i, j);
                    SetPixel(i, j, pixel);
                } // for
            } // for
            return;
        } // LCDGraphicBitmap

        /// <summary>
        /// Reads Bmp starting at OffsetX, OffsetY, so Bmp needs at least XSize + OffsetX columns
        /// and YSize + OffsetY rows.
        /// </summary>
        internal LCDGraphicBitmap(int XPos, int YPos,
                                   int XSize, int YSize,
                                   System.Drawing.Bitmap Bmp,
                                   int OffsetX, int OffsetY,
                                   LCDPixelDepth Depth) {
            Threshold = 128; // Why? This parameter is missing, so we just use a default value.
            Init(XPos, YPos, XSize, YSize, Depth);

            for(int j = 0; j < YSize; j++) {
                for(int i = 0; i < XSize; i++) {
                    System.Drawing.Color pixel = Bmp.GetPixel(i + OffsetX, j + OffsetY);
                    SetPixel(i, j, pixel);
                } // for
            } // for
            return;
        } // LCDGraphicBitmap

        /// <summary>
        /// Blank 1-bit image with the default threshold.
        /// </summary>
        internal LCDGraphicBitmap(int XPos, int YPos,
                                   int XSize, int YSize) {
            Threshold = 128; // Why? This parameter is missing, so we just use a default value.
            Init(XPos, YPos, XSize, YSize, LCDPixelDepth.LCD_1_Bit);
            return;
        } // LCDGraphicBitmap


        /// <summary>
        /// Loads the file and converts the whole image at its own size; the System.Drawing.Bitmap
        /// constructor throws if the file is missing or is not a readable image.
        /// </summary>
        internal LCDGraphicBitmap(int XPos, int YPos, // Upper Left corner position
                                   string FileName, // Filename
                                   LCDPixelDepth Depth,
                                   int TextThreshold) {
            short Width, // Overall Bitmap Width
                   Height; // Overall Bitmap Height
            System.Drawing.Bitmap ImageData = null;

            ImageData = new System.Drawing.Bitmap(FileName);
            if(ImageData == null) {
                Width = 0; // Overall Bitmap Width
                Height = 0; // Overall Bitmap Height
            } else {
                Width = (short)(ImageData.Width); // Overall Bitmap Width
                Height = (short)(ImageData.Height); // Overall Bitmap Height
                Threshold = TextThreshold;
                // Init has to come before the pixel loop, because it sets PixelDepth, the padding
                // values and the zeroed Buffer that SetPixel writes into.
                Init(XPos, YPos, Width, Height, Depth);
                System.Drawing.Color c;
                for(int j = 0; j < Height; j++) {
                    for(int i = 0; i < Width; i++) {
                        c = ImageData.GetPixel(i, j);
                        SetPixel(i, j, c);
                    } // for
                } // for
                ImageData.Dispose(); // Frees the image and the file it holds open
            } // if
            return;
        } // LCDGraphicBitmap


        /// <summary>
        /// Works like the file constructor above, but with the fixed threshold of 128.
        /// </summary>
        internal LCDGraphicBitmap(int XPos, int YPos, // Upper Left corner position
                                   string FileName, // Filename
                                   LCDPixelDepth PixelDepth) {

            short Width, // Overall Bitmap Width
                   Height; // Overall Bitmap Height
            System.Drawing.Bitmap ImageData = null;

            ImageData = new System.Drawing.Bitmap(FileName);
            if(ImageData == null) {
                Width = 0; // Overall Bitmap Width
                Height = 0; // Overall Bitmap Height
            } else {
                Width = (short)(ImageData.Width); // Overall Bitmap Width
                Height = (short)(ImageData.Height); // Overall Bitmap Height
                Threshold = 128; // Why? This parameter is missing, so we just use a default value.
                Init(XPos, YPos, Width, Height, PixelDepth);
                System.Drawing.Color c;
                for(int j = 0; j < Height; j++) {
                    for(int i = 0; i < Width; i++) {
                        c = ImageData.GetPixel(i, j);
                        SetPixel(i, j, c);
                    } // for
                } // for
                ImageData.Dispose(); // Frees the image and the file it holds open
            } // if
            return;
        } // LCDGraphicBitmap

        //----------------------

        internal LCDGraphicBitmap(int XPos, int YPos, // Upper Left corner position
                                   System.Drawing.Bitmap ImageData, // Source image
                                   LCDPixelDepth PixelDepth) {
            short Width, // Overall Bitmap Width
                   Height; // Overall Bitmap Height

            // With a null source Init is never called, so Buffer stays null and BufferSize stays
            // 0; every writer returns early on a null Buffer.
            if(ImageData == null) {
                Width = 0; // Overall Bitmap Width
                Height = 0; // Overall Bitmap Height
            } else {
                Width = (short)(ImageData.Width); // Overall Bitmap Width
                Height = (short)(ImageData.Height); // Overall Bitmap Height
                Threshold = 128; // Why? This parameter is missing, so we just use a default value.
                Init(XPos, YPos, Width, Height, PixelDepth);
                System.Drawing.Color c;
                for(int j = 0; j < Height; j++) {
                    for(int i = 0; i < Width; i++) {
                        c = ImageData.GetPixel(i, j);
                        SetPixel(i, j, c);
                    } // for
                } // for
            } // if
            return;
        } // LCDGraphicBitmap

        /// <summary>
        /// Converts the part of ImageData to the right of OffsetX and below OffsetY; a 100 by 60
        /// image with offsets 30 and 10 gives a 70 by 50 image taken from source columns 30 to 99
        /// and rows 10 to 59.
        /// </summary>
        internal LCDGraphicBitmap(int XPos, int YPos, // Upper Left corner position
                                   System.Drawing.Bitmap ImageData, // Source image
                                   int OffsetX, int OffsetY,
                                   LCDPixelDepth PixelDepth) {
            short Width, // Overall Bitmap Width
                   Height; // Overall Bitmap Height

            if(ImageData == null) {
                Width = 0; // Overall Bitmap Width
                Height = 0; // Overall Bitmap Height
            } else {
                Width = (short)(ImageData.Width - OffsetX); // Width from the offset to the right edge
                Height = (short)(ImageData.Height - OffsetY); // Height from the offset to the bottom edge
                Threshold = 128; // Why? This parameter is missing, so we just use a default value.
                Init(XPos, YPos, Width, Height, PixelDepth);
                System.Drawing.Color c;
                for(int j = 0; j < Height; j++) {
                    for(int i = 0; i < Width; i++) {
                        c = ImageData.GetPixel(i + OffsetX, j + OffsetY);
                        SetPixel(i, j, c);
                    } // for
                } // for
            } // if
            return;
        } // LCDGraphicBitmap



        //**************************************************************************

        private bool Init(int XPos, // Upper Left corner position
                           int YPos, // Upper Left corner position
                           int XSize, // Overall Bitmap Width
                           int YSize, // Overall Bitmap Height
                           LCDPixelDepth Depth) {

            // The requested rectangle is kept as given; the padded values below are derived from
            // it.
            TabXPos = XPos;
            TabYPos = YPos;
            TabXSize = XSize;
            TabYSize = YSize;

            PixelDepth = Depth;

            int Min_X, // Temporary
                 Max_X;
            // Each case widens the span to whole bytes. At 1 bit per pixel, XPos 13 and XSize 10
            // cover pixels 13 to 22, which fall in bytes 1 and 2, so BytesWide is 2, XPosNew 8,
            // XSizeNew 16 and XOffset 5.
            switch(PixelDepth) {
                // At 8 bits each pixel is a whole byte, so nothing is padded and XOffset is 0.
                case LCDPixelDepth.LCD_8_Bit:
                    Min_X = XPos; // Temporary
                    Max_X = XPos + XSize - 1;
                    BytesWide = XSize;
                    XSizeNew = XSize;
                    XPosNew = Min_X;
                    XOffset = 0;
                    RealXSize = XSizeNew;
                    RealYSize = YSize;
                    break;
                // Two pixels per byte: XPos 5 and XSize 4 span bytes 2 to 4, giving BytesWide 3,
                // XPosNew 4, XSizeNew 6 and XOffset 1.
                case LCDPixelDepth.LCD_4_Bit:
                    Min_X = XPos / 2; // Temporary
                    Max_X = (XPos + XSize - 1) / 2;
                    BytesWide = Max_X - Min_X + 1;
                    XSizeNew = BytesWide * 2;
                    XPosNew = Min_X * 2;
                    XOffset = XPos % 2;
                    RealXSize = XSizeNew;
                    RealYSize = YSize;
                    break;
                // Four pixels per byte, rounded the same way as the other packed cases.
                case LCDPixelDepth.LCD_2_Bit:
                    Min_X = XPos / 4; // Temporary
                    Max_X = (XPos + XSize - 1) / 4;
                    BytesWide = Max_X - Min_X + 1;
                    XSizeNew = BytesWide * 4;
                    XPosNew = Min_X * 4;
                    XOffset = XPos % 4;
                    RealXSize = XSizeNew;
                    RealYSize = YSize;
                    break;
                case LCDPixelDepth.LCD_1_Bit:
                // Any depth not listed is laid out as 1 bit per pixel here, yet SetPixel writes
                // nothing for such a depth.
                default:
                    Min_X = XPos / 8; // Temporary
                    Max_X = (XPos + XSize - 1) / 8;
                    BytesWide = Max_X - Min_X + 1;
                    XSizeNew = BytesWide * 8;
                    XPosNew = Min_X * 8;
                    XOffset = XPos % 8;
                    RealXSize = XSizeNew;
                    RealYSize = YSize;
                    break;
            } // switch (PixelDepth)

            // One row of BytesWide bytes for each requested row.
            BufferSize = BytesWide * YSize;

            Buffer = new byte[BufferSize];

            // Could we allocate the required buffer memory space?
            if(Buffer != null) { // Yes
                // The packed writers OR bits into place, so every byte must start at zero.
                for(int i = 0; i < BufferSize; i++) {
                    Buffer[i] = 0x00;
                } // for
                return true;
            } else { // No
                return false;
            } // if

        } // Init

        //**************************************************************************
        internal void SetPixel(int X, int Y, System.Drawing.Color V) {
            // X and Y are relative to the requested rectangle, not the display; each packed writer
            // adds XOffset itself. A depth other than the four listed writes nothing.
            switch(PixelDepth) {
                case LCDPixelDepth.LCD_1_Bit:
                    SetPixel_1_Bit(X, Y, V);
                    break;
                case LCDPixelDepth.LCD_2_Bit:
                    SetPixel_2_Bit(X, Y, V);
                    break;
                case LCDPixelDepth.LCD_4_Bit:
                    SetPixel_4_Bit(X, Y, V);
                    break;
                case LCDPixelDepth.LCD_8_Bit:
                    SetPixel_8_Bit(X, Y, V);
                    break;
            } // switch
            return;
        } // SetPixel

        //**************************************************************************

        private void SetPixel_1_Bit(int X, int Y, System.Drawing.Color V) {
            long Position;
            int BitPos;
            // Averages the three channels with integer division: 200, 100 and 30 average to 110,
            // which at threshold 128 sets the bit. Any pixel averaging above the threshold returns
            // here and leaves its bit clear.
            int v = V.R;
            v += V.G;
            v += V.B;
            v /= 3;
            if(v > Threshold) {
                return;
            }

            if(Buffer == null) {
                return;
            } // if

            if((X >= RealXSize) || (X < 0)) {
                return;
            } // if
            if((Y >= RealYSize) || (Y < 0)) {
                return;
            } // if

            // Continuing the Init example with XOffset 5, X 0 maps to byte 0 of its row with mask
            // 0x04, and X 3 maps to byte 1 with mask 0x80.
            Position = (X + XOffset) / 8 + Y * BytesWide;
            BitPos = (X + XOffset) % 8;

            if(Position < BufferSize) {
                Buffer[Position] |= PixelMap_1_Bit[BitPos];
            } // if
        } // SetPixel_1_Bit

        //**************************************************************************

        private void SetPixel_2_Bit(int X, int Y, System.Drawing.Color V) {

            long Position;
            int BitPos;
            int B;
            long Combined;
            long Blue,
                  Green,
                  Red;
            Blue = V.B;
            Green = V.G;
            Red = V.R;
            // Packs red into the low byte, green into the middle byte and blue into the high byte,
            // and only the exact packed values below are matched. For example, all three channels
            // at 255 give 0xffffff and code 3, while any unmatched color gives code 0.
            Combined = (Blue << 16) | (Green << 8) | (Red);

            switch(Combined) {
                case 0x000000:
                    B = 0;
                    break;
                case 0x00ffff:
                    B = 1;
                    break;
                case 0x0000ff:
                    B = 2;
                    break;
                case 0xffffff:
                    B = 3;
                    break;
                default:
                    B = 0;
                    break;
            } // switch (V)

            if(Buffer == null) {
                return;
            } // if

            if((X >= RealXSize) || (X < 0)) {
                return;
            } // if
            if((Y >= RealYSize) || (Y < 0)) {
                return;
            } // if

            Position = (X + XOffset) / 4 + Y * BytesWide;
            BitPos = (X + XOffset) % 4;

            if(Position < BufferSize) {
                // Pixel 0 of a byte takes bits 7 and 6 and pixel 3 takes bits 1 and 0; code 3 at
                // BitPos 1 becomes 0x30.
                switch(BitPos) {
                    case 0: // LSB
                        B <<= 6;
                        break;
                    case 1:
                        B <<= 4;
                        break;
                    case 2:
                        B <<= 2;
                        break;
                    case 3: // MSB
                        break;
                } // switch (BitPos)

                // Because the code is ORed in, a pixel written twice keeps the bits of both codes.
                Buffer[Position] |= (byte)B;
            } // if
        } // SetPixel_2_Bit

        //**************************************************************************

        private void SetPixel_4_Bit(int X, int Y, System.Drawing.Color V) {

            long Position;
            int BitPos;
            int B;

            long Combined;
            long Blue,
                  Green,
                  Red;
            Blue = V.B;
            Green = V.G;
            Red = V.R;

            Combined = (Blue << 16) | (Green << 8) | (Red);

            // Sixteen exact packed values map to codes 0 through 15, and a color off the list by
            // any channel falls to code 0. For example, all channels at 0xc0 give 0xc0c0c0 and
            // code 7, but all channels at 0xc1 give 0.
            switch(Combined) {
                case 0x000000:
                    B = 0x00;
                    break;
                case 0x000080:
                    B = 0x01;
                    break;
                case 0x008000:
                    B = 0x02;
                    break;
                case 0x008080:
                    B = 0x03;
                    break;
                case 0x800000:
                    B = 0x04;
                    break;
                case 0x800080:
                    B = 0x05;
                    break;
                case 0x808000:
                    B = 0x06;
                    break;
                case 0xc0c0c0:
                    B = 0x07;
                    break;
                case 0x808080:
                    B = 0x08;
                    break;
                case 0x0000ff:
                    B = 0x09;
                    break;
                case 0x00ff00:
                    B = 0x0a;
                    break;
                case 0x00ffff:
                    B = 0x0b;
                    break;
                case 0xff0000:
                    B = 0x0c;
                    break;
                case 0xff00ff:
                    B = 0x0d;
                    break;
                case 0xffff00:
                    B = 0x0e;
                    break;
                case 0xffffff:
                    B = 0x0f;
                    break;
                default:
                    B = 0x00;
                    break;
            } // switch (V)

            if(Buffer == null) {
                return;
            } // if

            if((X >= RealXSize) || (X < 0)) {
                return;
            } // if
            if((Y >= RealYSize) || (Y < 0)) {
                return;
            } // if

            // With XOffset 0, X 4 lands in the high nibble of byte 2 of its row and X 5 in the low
            // nibble of the same byte.
            Position = (X + XOffset) / 2 + Y * BytesWide;
            BitPos = (X + XOffset) % 2;

            if(Position < BufferSize) {
                if(BitPos != 1) { // LSB
                    B <<= 4;
                } // if

                Buffer[Position] |= (byte)B;
            } // if
        } // SetPixel_4_Bit

        //**************************************************************************

        private void SetPixel_8_Bit(int X, int Y, System.Drawing.Color V) {
            long Position;
            long Value;
            long Combined;
            long Blue,
                  Green,
                  Red;
            Blue = V.B;
            Green = V.G;
            Red = V.R;
            Combined = (Blue << 16) | (Green << 8) | (Red);
            if(Buffer == null) {
                return;
            } // if

            if((X >= RealXSize) || (X < 0)) {
                return;
            } // if
            if((Y >= RealYSize) || (Y < 0)) {
                return;
            } // if

            // Builds one byte with red's top three bits in bits 7 to 5, green's top three in bits
            // 4 to 2 and blue's top two in bits 1 and 0. Red 0xFF, green 0x80 and blue 0x40 give
            // 0xE0, 0x10 and 0x01, so the byte is 0xF1.
            Value = Combined & 0xE0;
            Value |= (Combined & 0xE000) >> 11;
            Value |= (Combined & 0xC00000) >> 22;

            // Init sets XOffset to 0 at this depth, so X indexes the row directly.
            Position = X + Y * BytesWide;

            if(Position < BufferSize) {
                // Unlike the packed writers this assigns instead of ORing, so a later write
                // replaces the pixel.
                Buffer[Position] = (byte)Value;
            } // if
        } // SetPixel_8_Bit

        //**************************************************************************

    } // LCDGraphicBitmap

} // Namespace
