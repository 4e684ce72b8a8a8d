namespace Evrinex
{
    /// <summary>
    /// Bits per pixel of a picture packed for the pad screen.
    /// </summary>
    internal enum LCDPixelDepth
    {
        LCD_1_Bit,
        LCD_2_Bit,
        LCD_4_Bit,
        LCD_8_Bit
    }
}
