using System;

namespace L2AutoTradeCommn
{
    /// <summary>
    /// Prepends the length header to a data packet
    /// </summary>
    internal static class DataPacketHelper
    {
        public const Int32 HEADER_OFS = 4;

        public static byte[] GetDataPacketWithHeader(byte[] data)
        {
            // BitConverter writes the Int32 length in machine byte order. For 300 data bytes the
            // packet is 304 bytes: a 4-byte header followed by the data.
            byte[] header = BitConverter.GetBytes(data.Length);
            var packet = new byte[HEADER_OFS + data.Length];
            header.CopyTo(packet, 0);
            data.CopyTo(packet, HEADER_OFS);
            return packet;
        }
    }
}
