/*
 * Holds one visibility flag for each of the six cube faces, with helpers that test whether all
 * faces are hidden and count the visible ones. Equality and hashing compare all six flags by
 * value, so equal instances also produce equal hash codes.
 */
using System;

namespace SteinkraftXNA
{
    public class VisibleFaces
    {
        public bool Back;
        public bool Bottom;
        public bool Front;
        public bool Left;
        public bool Right;
        public bool Top;

        public VisibleFaces()
        {
            Front = Back = Bottom = Top = Left = Right = false;
        }

        public VisibleFaces(bool front,
                            bool back,
                            bool bottom,
                            bool top,
                            bool left,
                            bool right)
        {
            Front = front;
            Back = back;
            Bottom = bottom;
            Top = top;
            Left = left;
            Right = right;
        }

        /// <summary>
        /// True only when all six flags are false.
        /// </summary>
        public bool AllInvisible()
        {
            return !(Left || Right || Bottom || Top || Front || Back);
        }

        public int NumVisibleFaces()
        {
            int result = 0;

            if (Left)
            {
                result++;
            }

            if (Right)
            {
                result++;
            }

            if (Bottom)
            {
                result++;
            }

            if (Top)
            {
                result++;
            }

            if (Front)
            {
                result++;
            }

            if (Back)
            {
                result++;
            }

            return result;
        }

        public bool Equals(VisibleFaces other)
        {
            return
                other.Back.Equals(Back)
                && other.Bottom.Equals(Bottom)
                && other.Front.Equals(Front)
                && other.Left.Equals(Left)
                && other.Right.Equals(Right)
                && other.Top.Equals(Top);
        }

        /// <summary>
        /// Requires the exact runtime type VisibleFaces, so instances of derived types never
        /// compare equal.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (obj.GetType() != typeof(VisibleFaces)) return false;
            return Equals((VisibleFaces)obj);
        }

        public override int GetHashCode()
        {
            // Each flag is folded in by multiplying by 397 and XOR-ing; unchecked lets the
            // multiplication wrap on overflow.
            unchecked
            {
                var result = Back.GetHashCode();
                result = (result * 397) ^ Bottom.GetHashCode();
                result = (result * 397) ^ Front.GetHashCode();
                result = (result * 397) ^ Left.GetHashCode();
                result = (result * 397) ^ Right.GetHashCode();
                result = (result * 397) ^ Top.GetHashCode();
                return result;
            }
        }

        /// <summary>
        /// The static object.Equals first handles reference equality and nulls, then calls the
        /// Equals(object) override, so two nulls compare equal.
        /// </summary>
        public static bool operator ==(VisibleFaces left, VisibleFaces right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(VisibleFaces left, VisibleFaces right)
        {
            return !Equals(left, right);
        }
    }
}
