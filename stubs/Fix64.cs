// Stand-in for FixMath.NET's Fix64, which no registry serves: a signed 32.32 fixed-point number
// with the operations the game calls.
using System;
using System.Globalization;

namespace FixMath.NET
{
    /// <summary>
    /// A signed fixed-point number: a long holding 32 fraction bits. Every operation is integer
    /// arithmetic, so every machine computes the same bits.
    /// </summary>
    public struct Fix64 : IComparable<Fix64>
    {
        private const int FractionBits = 32;
        private const long OneRaw = 1L << FractionBits;
        private readonly long raw;

        private Fix64(long raw) { this.raw = raw; }

        public static readonly Fix64 Zero = new Fix64(0);
        public static readonly Fix64 One = new Fix64(OneRaw);
        public static readonly Fix64 Half = new Fix64(OneRaw / 2);
        public static readonly Fix64 Quarter = new Fix64(OneRaw / 4);
        public static readonly Fix64 ThreeQuarters = new Fix64(OneRaw / 4 * 3);
        public static readonly Fix64 Pi = new Fix64(13493037705L);
        public static readonly Fix64 Epsilon = new Fix64(1);
        public static readonly Fix64 MaxValue = new Fix64(long.MaxValue);
        private static readonly Fix64 HalfPi = new Fix64(6746518852L);

        internal static Fix64 FromRaw(long raw) { return new Fix64(raw); }

        public static implicit operator Fix64(int value) { return new Fix64((long)value << FractionBits); }
        public static explicit operator Fix64(double value) { return new Fix64((long)Math.Round(value * OneRaw)); }
        public static explicit operator Fix64(float value) { return (Fix64)(double)value; }
        public static explicit operator int(Fix64 value) { return (int)(value.raw / OneRaw); }
        public static explicit operator float(Fix64 value) { return (float)((double)value.raw / OneRaw); }

        /// <summary>
        /// Sums and differences wrap around on overflow here, while FixMath.NET's addition and
        /// subtraction saturate to MaxValue or MinValue.
        /// </summary>
        public static Fix64 operator +(Fix64 a, Fix64 b) { return new Fix64(a.raw + b.raw); }
        public static Fix64 operator -(Fix64 a, Fix64 b) { return new Fix64(a.raw - b.raw); }
        public static Fix64 operator -(Fix64 a) { return new Fix64(-a.raw); }

        /// <summary>Rounded to the nearest step.</summary>
        public static Fix64 operator *(Fix64 a, Fix64 b)
        {
            // A product past the range wraps here, while FixMath.NET's multiplication saturates to
            // MaxValue or MinValue by the signs of the operands.
            long ah = a.raw >> FractionBits, bh = b.raw >> FractionBits;
            ulong al = (ulong)a.raw & 0xFFFFFFFF, bl = (ulong)b.raw & 0xFFFFFFFF;
            return new Fix64((long)((al * bl + (1UL << (FractionBits - 1))) >> FractionBits) + (long)al * bh + ah * (long)bl + ((ah * bh) << FractionBits));
        }

        /// <summary>Long division, one fraction bit at a time, truncated toward zero.</summary>
        public static Fix64 operator /(Fix64 a, Fix64 b)
        {
            if (b.raw == 0) throw new DivideByZeroException();
            ulong dividend = (ulong)(a.raw < 0 ? -a.raw : a.raw), divisor = (ulong)(b.raw < 0 ? -b.raw : b.raw);
            ulong quotient = dividend / divisor, remainder = dividend % divisor;
            for (int i = 0; i < FractionBits; i++)
            {
                remainder <<= 1;
                quotient <<= 1;
                if (remainder >= divisor) { remainder -= divisor; quotient |= 1; }
            }
            long result = (long)quotient;
            return new Fix64((a.raw < 0) != (b.raw < 0) ? -result : result);
        }

        public static bool operator ==(Fix64 a, Fix64 b) { return a.raw == b.raw; }
        public static bool operator !=(Fix64 a, Fix64 b) { return a.raw != b.raw; }
        public static bool operator <(Fix64 a, Fix64 b) { return a.raw < b.raw; }
        public static bool operator >(Fix64 a, Fix64 b) { return a.raw > b.raw; }
        public static bool operator <=(Fix64 a, Fix64 b) { return a.raw <= b.raw; }
        public static bool operator >=(Fix64 a, Fix64 b) { return a.raw >= b.raw; }

        public int CompareTo(Fix64 other) { return raw.CompareTo(other.raw); }
        public override bool Equals(object obj) { return obj is Fix64 && ((Fix64)obj).raw == raw; }
        public override int GetHashCode() { return raw.GetHashCode(); }

        /// <summary>
        /// The absolute value of the lowest raw value wraps back to itself here, while
        /// FixMath.NET's Abs gives MaxValue for it.
        /// </summary>
        public static Fix64 Abs(Fix64 value) { return new Fix64(value.raw < 0 ? -value.raw : value.raw); }
        public static int Sign(Fix64 value) { return value.raw < 0 ? -1 : value.raw > 0 ? 1 : 0; }
        public static Fix64 Floor(Fix64 value) { return new Fix64(value.raw & ~(OneRaw - 1)); }
        public static Fix64 Ceiling(Fix64 value) { return (value.raw & (OneRaw - 1)) != 0 ? Floor(value) + One : value; }

        /// <summary>To the nearest whole number, halves to the even one.</summary>
        public static Fix64 Round(Fix64 value)
        {
            long fraction = value.raw & (OneRaw - 1);
            Fix64 floor = Floor(value);
            if (fraction < OneRaw / 2) return floor;
            if (fraction > OneRaw / 2) return floor + One;
            return (floor.raw & OneRaw) == 0 ? floor : floor + One;
        }

        /// <summary>Integer square root of raw * 2^32, two bits at a time over 128 bits.</summary>
        public static Fix64 Sqrt(Fix64 value)
        {
            if (value.raw < 0) throw new ArgumentOutOfRangeException("value", "negative value");
            ulong high = (ulong)value.raw >> FractionBits, low = (ulong)value.raw << FractionBits;
            ulong root = 0, remainder = 0;
            for (int i = 63; i >= 0; i--)
            {
                int bit = 2 * i;
                ulong pair = bit >= 64 ? (high >> (bit - 64)) & 3 : (low >> bit) & 3;
                remainder = (remainder << 2) | pair;
                ulong trial = (root << 2) | 1;
                root <<= 1;
                if (remainder >= trial) { remainder -= trial; root |= 1; }
            }
            return new Fix64((long)root);
        }

        /// <summary>Taylor series after folding the angle into [-pi/2, pi/2].</summary>
        private static Fix64 Sin(Fix64 x)
        {
            // Sine comes from a Taylor series here, while FixMath.NET interpolates a lookup table,
            // so the lowest bits of Sin and Tan results can differ from it.
            Fix64 twoPi = Pi + Pi;
            x = new Fix64(x.raw % twoPi.raw);
            if (x > Pi) x -= twoPi;
            if (x < -Pi) x += twoPi;
            if (x > HalfPi) x = Pi - x;
            if (x < -HalfPi) x = -Pi - x;
            Fix64 term = x, sum = x, square = x * x;
            for (int n = 1; n <= 10; n++)
            {
                term = -term * square / ((2 * n) * (2 * n + 1));
                sum += term;
            }
            return sum;
        }

        public static Fix64 Tan(Fix64 x) { return Sin(x) / Sin(x + HalfPi); }

        /// <summary>Series for |z| at most 0.42, reached by halving the angle twice if needed.</summary>
        private static Fix64 Atan(Fix64 z)
        {
            if (Abs(z) > One) return (z > Zero ? HalfPi : -HalfPi) - Atan(One / z);
            int halvings = 0;
            while (Abs(z) > (Fix64)0.42)
            {
                z = z / (One + Sqrt(One + z * z));
                halvings++;
            }
            Fix64 square = z * z, power = z, sum = z;
            for (int n = 1; n <= 14; n++)
            {
                power = -power * square;
                sum += power / (2 * n + 1);
            }
            return new Fix64(sum.raw << halvings);
        }

        public static Fix64 Atan2(Fix64 y, Fix64 x)
        {
            if (x.raw == 0) return y.raw > 0 ? HalfPi : y.raw < 0 ? -HalfPi : Zero;
            Fix64 angle = Atan(y / x);
            if (x.raw < 0) angle += y.raw < 0 ? -Pi : Pi;
            return angle;
        }

        /// <summary>Plain decimal text, e.g. "-1.25".</summary>
        public override string ToString()
        {
            return ((decimal)raw / OneRaw).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Reads decimal text back; throws on text that isn't a number.</summary>
        public static Fix64 ParseFix64(string text)
        {
            decimal value = decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            return new Fix64((long)Math.Round(value * OneRaw));
        }
    }
}
