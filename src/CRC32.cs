/*
 * Computes a table-driven CRC-32 over a string's UTF-8 bytes or over a byte range, using a
 * 256-entry table built once on first use.
 */
using System.Text;

public class CRC32 {
    private static uint[] table = GenerateTable();

    public static uint CalculateCrc(string s) {
        var buffer = Encoding.UTF8.GetBytes(s);
        return CalculateCrc(buffer, 0, buffer.Length);
    }

    public static uint CalculateCrc(byte[] buffer, int offset, int count) {
        uint crc = 0xFFFFFFFF;
        for (int i = offset, last = offset + count; i < last; i++) {
            // The low byte of register XOR input selects a table entry, and the register shifts
            // right 8 bits.
            crc = ((crc >> 8) ^ table[((crc ^ buffer[i]) & 0xFF)]);
        }

        return crc;
    }

    static uint[] GenerateTable() {
        // This is the reflected form of the standard CRC-32 polynomial, which suits the
        // right-shifting loop.
        uint polynomial = 0xedb88320;

        uint[] table = new uint[256];
        uint temp = 0;
        for (uint i = 0; i < table.Length; ++i) {
            temp = i;
            for (int j = 8; j > 0; --j) {
                if ((temp & 1) == 1) {
                    temp = (temp >> 1) ^ polynomial;
                }
                else {
                    temp >>= 1;
                }
            }
            table[i] = temp;
        }

        return table;
    }
}
