/*
 * Computes the standard reflected CRC-32 of a byte range; TcuDevice.Serve appends it to every
 * block it sends.
 */
namespace TcuRead
{
    static class CRC32
    {
        //--
        // Standard CRC-32 (reflected polynomial 0xEDB88320) over data[offset .. offset + count)
        //--
        public static uint Calculate(byte[] data, int offset, int count)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = offset; i < offset + count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = ((crc & 1) != 0) ? ((crc >> 1) ^ 0xEDB88320) : (crc >> 1);
                }
            }
            // Starting from all ones and inverting at the end means a zero count returns 0
            // (0xFFFFFFFF ^ 0xFFFFFFFF).
            return crc ^ 0xFFFFFFFF;
        }
    }
}
