namespace Evrinex
{
    /// <summary>
    /// One Sigpoint.
    /// </summary>
    /// <remarks>
    /// XValue from the Indc after conversion over
    /// YValue from the Indc after conversion over
    /// TimeValue from the server clock
    /// PressureValue from the Indc after conversion over
    /// </remarks>
    class SigPoint
    {
        /// <summary>
        /// X and Y default to 0 in the parameterless constructor, same as time and pressure.
        /// </summary>
        public int X;
        public int Y;
        public long TimeValue;
        /// <summary>
        /// Pressure is 0 when the device reports none, so 0 cannot tell "no pressure" from "no
        /// data".
        /// </summary>
        public long PressureValue;
        /// <summary>
        /// SigPoint
        /// constructor
        /// </summary>
        public SigPoint()
        {
            TimeValue = 0;
            PressureValue = 0;
        }
        /// <summary>
        /// SigPoint
        /// Constructor that fills in data
        /// </summary>
        /// <param name="XValue">X Coordinate</param>
        /// <param name="YValue">Y Coordinate</param>
        /// <param name="Time">Time stamp</param>
        /// <param name="Pressure">pressure if available or 0</param>
        public SigPoint(int XValue, int YValue, long Time, long Pressure)
        { 
            // Fill in this point
            X = XValue;
            Y = YValue;
            TimeValue = Time;
            PressureValue = Pressure;
        }
    }


}
