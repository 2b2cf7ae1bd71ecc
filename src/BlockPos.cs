/*
 * Integer block coordinate with value equality on X, Y and Z, so it works as a dictionary or set
 * key and with == and !=. The typed Equals does the coordinate compare, and the object overload
 * and both operators route into it. GetHashCode mixes the same three fields, so equal positions
 * hash alike.
 */
using System.Runtime.CompilerServices;

namespace SteinkraftXNA
{
    public class BlockPos
    {
        /// <summary>
        /// The fields are public and mutable, so a position must not change while it is stored as a
        /// hash key.
        /// </summary>
        public int X;
        public int Y;

        public int Z;

        public BlockPos()
        {
            X = Y = Z = 0;
        }

        public BlockPos(int x, int y, int z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Equals(BlockPos other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return other.X == X && other.Y == Y && other.Z == Z;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Only an exact BlockPos runtime type passes this check, so an instance of a subclass
            // equals another object here only by reference.
            if (obj.GetType() != typeof(BlockPos))
            {
                return false;
            }

            return Equals((BlockPos) obj);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int GetHashCode()
        {
            // Overflow wraps instead of throwing. For (1, 2, 3): 1*397 ^ 2 = 399, then 399*397 ^ 3
            // = 158400.
            unchecked
            {
                int result = X;
                result = (result*397) ^ Y;
                result = (result*397) ^ Z;
                return result;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(BlockPos left, BlockPos right)
        {
            // The static object.Equals returns true for two nulls and false when one side is null;
            // otherwise it calls left.Equals(object).
            return Equals(left, right);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(BlockPos left, BlockPos right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
            return base.ToString() + ": " + X + ", " + Y + ", " + Z;
        }
    }
}
