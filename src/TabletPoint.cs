/*
 * Holds one tablet sample as three unsigned values: raw data, time and pressure.
 */
namespace Evrinex {
    #region Imports


    #endregion

    internal class TabletPoint {
        internal uint PointRawData,
                       PointTime,
                       PointPressure;

        /// <summary>
        /// A default sample has all three values set to zero.
        /// </summary>
        internal TabletPoint() {
            PointRawData = 0;
            PointTime = 0;
            PointPressure = 0;
        }

        /// <summary>
        /// Stores the three values exactly as passed.
        /// </summary>
        internal TabletPoint(uint Data,
                              uint Time,
                              uint Pressure) {
            PointRawData = Data;
            PointTime = Time;
            PointPressure = Pressure;
        }
    }
}
