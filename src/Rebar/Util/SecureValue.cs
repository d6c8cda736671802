using System;

namespace Rebar.Util
{
    /// <summary>
    /// An int kept XOR-masked in memory. It converts to and from int both ways, so arithmetic and
    /// comparisons work through int.
    /// </summary>
    [Serializable]
    public struct SecureValue
    {
        const int Mask = 0x5A3C96E1;

        readonly int Masked;

        public SecureValue(int value)
        {
            Masked = value ^ Mask;
        }

        public static implicit operator SecureValue(int value) { return new SecureValue(value); }
        public static implicit operator int(SecureValue value) { return value.Masked ^ Mask; }

        /// <summary>The value, as the int prints (the next level's "340/500").</summary>
        public override string ToString() { return ((int)this).ToString(); }
    }
}
