// SQL Server stand-in: not SQL Server. Reads the little-endian parts of a TDS message.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace Stubs.SqlServer
{
    internal sealed class TdsReader
    {
        private readonly byte[] _data;
        private int _position;

        public TdsReader(byte[] data, int position = 0)
        {
            _data = data;
            _position = position;
        }

        public bool AtEnd => _position >= _data.Length;

        public byte Byte() => _data[_position++];

        public ushort UShort() => BinaryPrimitives.ReadUInt16LittleEndian(Take(2));

        public uint UInt() => BinaryPrimitives.ReadUInt32LittleEndian(Take(4));

        public ulong ULong() => BinaryPrimitives.ReadUInt64LittleEndian(Take(8));

        public void Skip(int count) => Take(count);

        /// <summary>A B_VARCHAR: a one-byte character count, then UTF-16LE.</summary>
        public string BVarChar() => Encoding.Unicode.GetString(Take(Byte() * 2));

        /// <summary>
        /// An NVARCHAR value of the given maximum length in bytes: a two-byte length (0xFFFF for
        /// null), or for NVARCHAR(MAX) (0xFFFF) partly length-prefixed chunks after the total length.
        /// </summary>
        public string? NVarChar(ushort maxLength)
        {
            if (maxLength != 0xFFFF)
            {
                var length = UShort();
                return length == 0xFFFF ? null : Encoding.Unicode.GetString(Take(length));
            }
            if (ULong() == ulong.MaxValue)
            {
                return null;
            }
            var bytes = new MemoryStream();
            for (var chunk = UInt(); chunk != 0; chunk = UInt())
            {
                bytes.Write(Take((int)chunk));
            }
            return Encoding.Unicode.GetString(bytes.ToArray());
        }

        private ReadOnlySpan<byte> Take(int count)
        {
            if (_position + count > _data.Length)
            {
                throw new InvalidDataException("The TDS message ends early.");
            }
            _position += count;
            return _data.AsSpan(_position - count, count);
        }
    }
}
