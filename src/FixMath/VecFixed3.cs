/*
 * Three-component fixed-point vector used by the lockstep physics. Every operator and direction
 * property builds a new instance, so results never share their inputs. The public fields can still
 * be changed in place on an instance that is held in two places. Equality compares components, and
 * two nulls count as equal.
 */
using UnityEngine;

namespace FixMath.NET
{
    /// <summary>A vector of three Fix64; a class, so callers Clone what they store.</summary>
    public class VecFixed3
    {
        public Fix64 x, y, z;

        public VecFixed3() { }
        public VecFixed3(Fix64 x, Fix64 y, Fix64 z) { this.x = x; this.y = y; this.z = z; }

        /// <summary>
        /// A fresh vector each call, so changing one doesn't touch later zeros.
        /// </summary>
        public static VecFixed3 zero { get { return new VecFixed3(0, 0, 0); } }
        public static VecFixed3 one { get { return new VecFixed3(1, 1, 1); } }
        public static VecFixed3 right { get { return new VecFixed3(1, 0, 0); } }
        public static VecFixed3 left { get { return new VecFixed3(-1, 0, 0); } }
        public static VecFixed3 up { get { return new VecFixed3(0, 1, 0); } }
        public static VecFixed3 down { get { return new VecFixed3(0, -1, 0); } }
        public static VecFixed3 forward { get { return new VecFixed3(0, 0, 1); } }
        public static VecFixed3 back { get { return new VecFixed3(0, 0, -1); } }

        public static VecFixed3 operator +(VecFixed3 a, VecFixed3 b) { return new VecFixed3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static VecFixed3 operator -(VecFixed3 a, VecFixed3 b) { return new VecFixed3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static VecFixed3 operator *(VecFixed3 a, Fix64 f) { return new VecFixed3(a.x * f, a.y * f, a.z * f); }
        public static VecFixed3 operator /(VecFixed3 a, Fix64 f) { return new VecFixed3(a.x / f, a.y / f, a.z / f); }

        public static bool operator ==(VecFixed3 a, VecFixed3 b)
        {
            // Null equals only null. Without this check the component compare would dereference
            // null.
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return ReferenceEquals(a, b);
            return a.x == b.x && a.y == b.y && a.z == b.z;
        }

        public static bool operator !=(VecFixed3 a, VecFixed3 b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is VecFixed3 && this == (VecFixed3)obj; }
        /// <summary>
        /// Multiplication binds tighter than ^, so this is x ^ (y·31) ^ (z·17) on the hash codes.
        /// </summary>
        public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode() * 31 ^ z.GetHashCode() * 17; }

        public Fix64 dotProductValue(VecFixed3 other) { return x * other.x + y * other.y + z * other.z; }

        /// <summary>Component by component.</summary>
        public VecFixed3 Dot(VecFixed3 other) { return new VecFixed3(x * other.x, y * other.y, z * other.z); }

        public VecFixed3 Abs() { return new VecFixed3(Fix64.Abs(x), Fix64.Abs(y), Fix64.Abs(z)); }
        /// <summary>
        /// The square root of the vector dotted with itself: (3,4,0) gives 5.
        /// </summary>
        public Fix64 Magnitude() { return Fix64.Sqrt(dotProductValue(this)); }

        public VecFixed3 Normalized()
        {
            Fix64 length = Magnitude();
            // A zero-length vector gives zero instead of dividing by zero.
            return length == Fix64.Zero ? zero : this / length;
        }

        public VecFixed3 Clone() { return new VecFixed3(x, y, z); }
        public Vector3 ToVector3() { return new Vector3((float)x, (float)y, (float)z); }

        public static Fix64 min(Fix64 a, Fix64 b) { return a < b ? a : b; }
        public static Fix64 max(Fix64 a, Fix64 b) { return a > b ? a : b; }
        /// <summary>
        /// Squared distance, with no square root: (0,0,0) to (1,2,2) gives 9.
        /// </summary>
        public static Fix64 DistanceSquare(VecFixed3 a, VecFixed3 b) { VecFixed3 d = a - b; return d.dotProductValue(d); }
    }
}
