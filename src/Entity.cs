/*
 * Places an object of some EntityType on one face of a block. Two entities are equal when their
 * position and face match, whatever their Type, and the hash uses the same two parts. A hash set
 * therefore holds at most one entity per face of a block.
 */
using System;
using System.Runtime.CompilerServices;

namespace SteinkraftXNA
{
    public class Entity
    {
        public CubeFace Cface;
        public BlockPos Pos;
        public EntityType Type;

        public Entity(int x, int y, int z, EntityType type, CubeFace cface)
        {
            Pos = new BlockPos(x, y, z);
            Type = type;
            Cface = cface;
        }

        public Entity(Entity o)
        {
            // Only the reference is copied, so the copy and the source share one BlockPos
            // instance.
            Pos = o.Pos;
            Type = o.Type;
            Cface = o.Cface;
        }

        /// <summary>
        /// Leaves Pos null, so it must be assigned before Equals, GetHashCode or the string methods
        /// are used.
        /// </summary>
        public Entity()
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Equals(Entity other)
        {
            return other.Pos.Equals(Pos) && Equals(other.Cface, Cface);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (obj.GetType() != typeof(Entity))
            {
                return false;
            }

            return Equals((Entity) obj);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int GetHashCode()
        {
            unchecked
            {
                return (Pos.GetHashCode()*397) ^ Cface.GetHashCode();
            }
        }

        public override string ToString()
        {
            return base.ToString() + ": " + Cface + ", " + Pos + ", " + Type;
        }

        public string ToSimplifiedString()
        {
            // Semicolon-separated form: face;x;y;z;type.
            return string.Format("{0};{1};{2};{3};{4}", Cface, Pos.X, Pos.Y, Pos.Z, Type);
        }
    }
}
