/*
 * Turns an identifier into a tagged string: hyphens are removed and letters uppercased, then a
 * CRC32-derived byte is prefixed and an XOR of every ASCII byte appended, each as two uppercase
 * hex digits.
 */
using UnityEngine;
using System;
using System.Text;

internal static class NetPoll
{
    public static string PollPort(string value)
    {
        string hexFormat = "X2";
        int modulus = 255;
        byte xorSum = 0;
        var normalized = (value.Replace("-", string.Empty)).ToUpperInvariant();
        var bytes = (Encoding.ASCII.GetBytes(normalized));
        foreach (byte current in bytes)
        {
            xorSum = (byte) (xorSum ^ current);
        }
        var checksum = PortChecksum(bytes);
        // Modulo 255 keeps the prefix in 0 to 254, so it never reads FF.
        byte checksumByte = (byte)(checksum % modulus);
        return PortDebug(normalized, checksumByte, xorSum, hexFormat);
    }
        
    static uint PortChecksum(byte[] data)
    {
        var crc = CRC32.CalculateCrc(data, 0, data.Length);
        return crc;
    }

    static string PortDebug(string value, byte checksum, byte xorSum, string format)
    {
        var builder = new StringBuilder();
        builder.Append(checksum.ToString(format));
        builder.Append(value);
        builder.Append(xorSum.ToString(format));
        return builder.ToString();
    }

}
