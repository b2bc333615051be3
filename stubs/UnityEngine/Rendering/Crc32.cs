// CRC-32 (IEEE) shared by the stand-ins that need it: Animator.StringToHash and PNG chunks.
namespace UnityEngine
{
    internal static class Crc32
    {
        public static uint Of(byte[] data, int start = 0, int count = -1)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = start, end = count < 0 ? data.Length : start + count; i < end; i++)
            {
                crc ^= data[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }
    }
}
