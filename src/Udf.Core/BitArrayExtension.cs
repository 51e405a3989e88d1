/*
 * Packs a BitArray into bytes, eight bits each, yielding a final partial byte, and counts the
 * bytes a bit count needs.
 */
using System.Collections;
using System.Collections.Generic;

namespace MELSALIO.DataAcquisition.Udf.Plugins
{
    static class BitArrayExtension
    {
        public static IEnumerable<byte> ToBytes(this BitArray bits, bool MSB = false)
        {
            int x = 7;
            int b = 0;
            foreach (bool bit in bits)
            {
                // By default each byte's first bit lands in bit 0; with MSB it lands in bit 7.
                if (bit) b |= (MSB) ? 1 << x : 1 << (7 - x);

                if (x == 0)
                {
                    yield return (byte)b;
                    x = 8;  b = 0;
                }

                x--;
            }
            if (x < 7) yield return (byte)b;
        }
        public static int BytesRequired(int numBits)
        {
            // Rounds up: 10 bits give 17 / 8 = 2.
            return (numBits + 7) / 8;
        }
    }
}
