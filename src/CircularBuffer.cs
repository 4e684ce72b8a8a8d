using System;

namespace Evrinex
{
    /// <summary>
    /// A fixed-size circular byte buffer; when full, the oldest bytes are overwritten. Locked,
    /// since transport threads add while another thread takes.
    /// </summary>
    internal class CircularBuffer
    {
        private byte[] Buffer;
        /// <summary>Index of the oldest byte held</summary>
        private int Start;
        /// <summary>How many bytes are held</summary>
        private int Used;
        private object BufferLock = new object();

        internal CircularBuffer(int Size)
        {
            Buffer = new byte[Size];
        }

        /// <summary>
        /// Adds the first Count bytes of Data, overwriting the oldest bytes when full
        /// </summary>
        internal void AddToCircularBuffer(byte[] Data, int Count)
        {
            lock (BufferLock)
            {
                for (int i = 0; i < Count; i++)
                {
                    Buffer[(Start + Used) % Buffer.Length] = Data[i];
                    if (Used < Buffer.Length)
                        Used++;
                    else
                        Start = (Start + 1) % Buffer.Length;
                }
            }
        }

        /// <summary>
        /// Takes up to Count of the oldest bytes into Data
        /// </summary>
        /// <returns>how many bytes were taken</returns>
        internal int GetFromCircularBuffer(byte[] Data, int Count)
        {
            lock (BufferLock)
            {
                int Taken = Math.Min(Count, Used);
                for (int i = 0; i < Taken; i++)
                {
                    Data[i] = Buffer[(Start + i) % Buffer.Length];
                }
                Start = (Start + Taken) % Buffer.Length;
                Used -= Taken;
                return Taken;
            }
        }
    }
}
