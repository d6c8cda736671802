using System;
using System.Collections.Generic;
using System.Linq;

namespace Rebar.Util
{
    public static class NumberUtil
    {
        /// <summary>
        /// The truth test of expression results: anything but 0 and NaN is true.
        /// </summary>
        public static bool IsNonZero(this double value)
        {
            return value != 0.0 && !double.IsNaN(value);
        }

        public static double ZeroForNaN(double value)
        {
            return double.IsNaN(value) ? 0.0 : value;
        }
    }

    public static class MathUtilities
    {
        public static bool IsPowerOfTwo(int value)
        {
            return value > 0 && (value & (value - 1)) == 0;
        }

        /// <summary>
        /// The multiple of multiple nearest to value, e.g. 37 to a multiple of 5 gives 35.
        /// </summary>
        public static double RoundMultiple(int value, double multiple)
        {
            return Math.Round(value / multiple) * multiple;
        }
    }

    /// <summary>
    /// Double versions of the engine's Mathf helpers.
    /// </summary>
    public static class Mathd
    {
        public static double Clamp01(double value)
        {
            return value < 0.0 ? 0.0 : (value > 1.0 ? 1.0 : value);
        }

        /// <summary>
        /// Where value lies between a and b, clamped to 0..1; 0 when a equals b.
        /// </summary>
        public static double InverseLerp(double a, double b, double value)
        {
            return a == b ? 0.0 : Clamp01((value - a) / (b - a));
        }

        /// <summary>
        /// Halves round to the even neighbour, as Mathf.RoundToInt does.
        /// </summary>
        public static int RoundToInt(double value)
        {
            return (int)Math.Round(value);
        }
    }

    public static class StringUtil
    {
        public static bool StartsWithVowel(string text)
        {
            return !string.IsNullOrEmpty(text) && "aeiouAEIOU".IndexOf(text[0]) >= 0;
        }

        /// <summary>
        /// "null" for null, ToString() otherwise.
        /// </summary>
        public static string SafeToString(object value)
        {
            return value == null ? "null" : value.ToString();
        }
    }

    public static class ObjectUtil
    {
        /// <summary>
        /// Equality for == operators: two nulls are equal, one null is not, otherwise Equals decides.
        /// </summary>
        public static bool IsEqual(object a, object b)
        {
            if (ReferenceEquals(a, b))
                return true;
            if (a == null || b == null)
                return false;
            return a.Equals(b);
        }
    }

    public static class DataSizeUtil
    {
        private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB" };

        /// <summary>
        /// Bytes use wholeFormat; larger sizes are divided by 1024 per unit and use
        /// fractionalFormat. Both take {0} the number and {1} the unit.
        /// </summary>
        public static string FormatDataSize(long bytes, string fractionalFormat = "{0:0.#} {1}", string wholeFormat = "{0} {1}")
        {
            if (Math.Abs(bytes) < 1024)
                return string.Format(wholeFormat, bytes, Units[0]);
            double value = bytes;
            int unit = 0;
            while (Math.Abs(value) >= 1024 && unit < Units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return string.Format(fractionalFormat, value, Units[unit]);
        }
    }

    public static class EnumUtil
    {
        /// <summary>
        /// All declared values in order; with distinct, names sharing a value give it once.
        /// </summary>
        public static T[] GetValues<T>(bool distinct = false) where T : struct
        {
            var values = (T[])Enum.GetValues(typeof(T));
            return distinct ? values.Distinct().ToArray() : values;
        }

        public static bool TryParse<T>(string text, bool ignoreCase, out T value) where T : struct
        {
            return Enum.TryParse(text, ignoreCase, out value);
        }
    }

    /// <summary>
    /// Bit sets kept in ulongs: bit i of a ulong[] is bit i % 64 of element i / 64.
    /// </summary>
    public static class BitSetUtil
    {
        public static bool IsBitSet(this ulong bits, int index)
        {
            return index >= 0 && index < 64 && (bits & (1UL << index)) != 0;
        }

        public static ulong SetBit(this ulong bits, int index, bool value = true)
        {
            if (index < 0 || index >= 64)
                throw new ArgumentOutOfRangeException("index");
            return value ? bits | (1UL << index) : bits & ~(1UL << index);
        }

        public static int NumberOfBitsSet(this ulong bits)
        {
            return System.Numerics.BitOperations.PopCount(bits);
        }

        /// <summary>
        /// The indexes of the set bits, lowest first.
        /// </summary>
        public static IEnumerable<int> BitEnumerator(this ulong bits)
        {
            for (int i = 0; i < 64; i++)
                if (IsBitSet(bits, i))
                    yield return i;
        }

        /// <summary>
        /// False for an index past the end.
        /// </summary>
        public static bool IsBitSet(this IList<ulong> bits, int index)
        {
            return index >= 0 && index / 64 < bits.Count && IsBitSet(bits[index / 64], index % 64);
        }

        /// <summary>
        /// The set keeps its length: an index past the end throws. With maxBits zero or more, an
        /// index at or past it throws as well.
        /// </summary>
        public static void SetBit(this IList<ulong> bits, int index, bool value, int maxBits)
        {
            if (index < 0 || index / 64 >= bits.Count || (maxBits >= 0 && index >= maxBits))
                throw new ArgumentOutOfRangeException("index");
            bits[index / 64] = SetBit(bits[index / 64], index % 64, value);
        }

        public static int NumberOfBitsSet(this IList<ulong> bits)
        {
            return bits.Sum(e => NumberOfBitsSet(e));
        }

        public static IEnumerable<int> BitEnumerator(this IList<ulong> bits)
        {
            for (int i = 0; i < bits.Count; i++)
                foreach (int bit in BitEnumerator(bits[i]))
                    yield return i * 64 + bit;
        }
    }
}
