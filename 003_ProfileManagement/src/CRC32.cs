using System;

namespace ProfileManagement
{
    /// <summary>
    /// The standard CRC-32 (polynomial 0xEDB88320, reflected, initial value and final XOR 0xFFFFFFFF)
    /// that guards a profile file: written after the data on export and checked on import.
    /// </summary>
    public static class CRC32
    {
        private static readonly uint[] s_table = CreateTable();

        private static uint[] CreateTable()
        {
            uint[] table = new uint[256];
            for (uint i = 0; i < 256; ++i)
            {
                uint crc = i;
                for (int j = 0; j < 8; ++j)
                {
                    crc = ((crc & 1) != 0) ? (0xEDB88320 ^ (crc >> 1)) : (crc >> 1);
                }
                table[i] = crc;
            }
            return table;
        }

        public static uint GetCRC32(byte[] data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in data)
            {
                crc = s_table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFF;
        }
    }
}
