namespace Evrinex
{
    /// <summary>
    /// Base of the transports that carry bytes between the tablet and the pad.
    /// </summary>
    internal abstract class TabIf
    {
        /// <summary>The tablet this transport serves.</summary>
        internal TabletInterface Tab;
        /// <summary>True when input stays in the circular buffer and no serial input handler runs.</summary>
        internal bool Raw;

        /// <summary>Opens the transport; returns true when the pad can be reached.</summary>
        internal abstract bool Init(bool RawIf);
        /// <summary>Closes the transport.</summary>
        internal abstract bool Close();
        /// <summary>Sends a buffer to the pad.</summary>
        internal abstract bool Write(byte[] Buffer);
        /// <summary>True while the pad is connected.</summary>
        internal abstract bool Connected();
    }
}
