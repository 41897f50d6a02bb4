using System;

namespace IMLibrary4.Net
{
    /// <summary>
    /// One datagram of a P2P file transfer: a header of type (1 byte) and Index (4 bytes), then the
    /// payload, which runs to the end of the datagram.
    /// </summary>
    public class UdpFilePacket
    {
        public const int HeaderLength = 5;

        public byte type;
        public int Index;
        public byte[] Payload = new byte[0];

        public UdpFilePacket()
        {
        }

        public UdpFilePacket(byte[] data)
        {
            type = data[0];
            Index = BitConverter.ToInt32(data, 1);
            Payload = new byte[data.Length - HeaderLength];
            Buffer.BlockCopy(data, HeaderLength, Payload, 0, Payload.Length);
        }

        public int PayloadLength
        {
            get { return Payload.Length; }
        }

        /// <summary>
        /// The header alone, as the receiver echoes it to acknowledge a packet.
        /// </summary>
        public byte[] Header
        {
            get
            {
                byte[] header = new byte[HeaderLength];
                header[0] = type;
                BitConverter.GetBytes(Index).CopyTo(header, 1);
                return header;
            }
        }

        public byte[] ToBytes()
        {
            byte[] data = new byte[HeaderLength + Payload.Length];
            Header.CopyTo(data, 0);
            Payload.CopyTo(data, HeaderLength);
            return data;
        }
    }
}
