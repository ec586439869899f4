/*
 * Folds a sequence of numbers and map points into a 64-bit fingerprint. Start seeds the hash and
 * adds the count; each Add XORs its part in and scrambles the whole value with Mix; Value reads
 * the result. Two lists match only when the same parts are added in the same order.
 */
using System;

namespace ZalraRia.Threshold.Portals
{
    /// <summary>
    /// Fingerprint of one list, folded in a fixed order. Never 0.
    /// </summary>
    public struct ListHash
    {
        private ulong value;

        public static ListHash Start(int count)
        {
            // The golden-ratio constant spreads even a 0-entry list off zero.
            var hash = new ListHash { value = 0x9E3779B97F4A7C15UL };
            hash.Add(count);
            return hash;
        }

        /// <summary>
        /// A raw value of 0 is reported as 1, so the result is never 0.
        /// </summary>
        public long Value => value == 0 ? 1 : (long)value;

        public void Add(long part)
        {
            value = Mix(value ^ unchecked((ulong)part));
        }

        public void Add(int part) => Add((long)part);

        public void Add(uint part) => Add((long)part);

        /// <summary>
        /// The float is widened to double before its bits are taken, so equal floats always yield
        /// equal parts.
        /// </summary>
        public void Add(float part) => Add(BitConverter.DoubleToInt64Bits(part));

        public void Add(float x, float y, float z)
        {
            Add(x);
            Add(y);
            Add(z);
        }

        public void Add(MapPoint part) => Add(part.X, part.Y, part.Z);

        private static ulong Mix(ulong x)
        {
            x = (x ^ (x >> 30)) * 0xBF58476D1CE4E5B9UL;
            x = (x ^ (x >> 27)) * 0x94D049BB133111EBUL;
            return x ^ (x >> 31);
        }
    }
}
