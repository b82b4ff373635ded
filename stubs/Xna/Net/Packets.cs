// Stand-in for XNA 3.1's PacketWriter and PacketReader: plain little-endian BinaryWriter/BinaryReader
// over a MemoryStream. SendData takes (and clears) the writer's bytes; ReceiveData puts one packet
// into the reader in place of whatever it held.
using System.IO;

namespace Microsoft.Xna.Framework.Net
{
    public class PacketWriter : BinaryWriter
    {
        public PacketWriter() : base(new MemoryStream()) { }

        public void Write(Vector3 value)
        {
            Write(value.X);
            Write(value.Y);
            Write(value.Z);
        }

        internal byte[] TakeData()
        {
            Flush();
            MemoryStream stream = (MemoryStream)BaseStream;
            byte[] data = stream.ToArray();
            stream.SetLength(0);
            return data;
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader() : base(new MemoryStream()) { }

        public Vector3 ReadVector3()
        {
            float x = ReadSingle(), y = ReadSingle(), z = ReadSingle();
            return new Vector3(x, y, z);
        }

        internal void SetData(byte[] data)
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(data, 0, data.Length);
            stream.Position = 0;
        }
    }
}
