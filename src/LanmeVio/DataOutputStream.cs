using System;
using System.IO;

namespace LanmeVio
{
    /// <summary>
    /// Writes numbers big-endian, as the ISO record format wants, on a BinaryWriter (which is
    /// little-endian itself).
    /// </summary>
    public class DataOutputStream
    {
        private BinaryWriter writer;

        public DataOutputStream(BinaryWriter writer)
        {
            this.writer = writer;
        }

        /// <summary>
        /// One byte per character, the low byte of each: "IIR\0" gives 4 bytes.
        /// </summary>
        public void WriteBytes(string s)
        {
            foreach (char c in s)
                writer.Write((byte)c);
        }

        public void WriteBytes(byte b)
        {
            writer.Write(b);
        }

        public void WriteShort(short v)
        {
            writer.Write((byte)(v >> 8));
            writer.Write((byte)v);
        }

        public void WriteInt(int v)
        {
            writer.Write((byte)(v >> 24));
            writer.Write((byte)(v >> 16));
            writer.Write((byte)(v >> 8));
            writer.Write((byte)v);
        }

        public void Write(byte[] b, int off, int len)
        {
            writer.Write(b, off, len);
        }

        public void Flush()
        {
            writer.Flush();
        }
    }
}
