using System;
using Microsoft.Xna.Framework.Graphics;

namespace SteinkraftXNA.Framework.Rendering
{
    public class VertexComponents
    {
        public const int NumPositionCoords = 3;
        public const int NumColorCoords = 4;
        public const int NumTexCoordCoords = 2;
        public const int NumAllCoords = NumPositionCoords + NumColorCoords + NumTexCoordCoords;

        public bool Color;
        public bool Position;
        public bool TexCoord;

        /// <summary>
        /// Default constructor, holds position, texcoord and color components
        /// </summary>
        public VertexComponents()
        {
            Position = TexCoord = Color = true;
        }

        /// <summary>
        /// Manually constructed mesh version. Use this to exclude or include
        /// components from the mesh vertices.
        /// </summary>
        public VertexComponents(bool position, bool texCoord, bool color)
        {
            Position = position;
            TexCoord = texCoord;
            Color = color;
        }

        public int NumCoordsPerVx()
        {
            return (Color ? NumColorCoords : 0)
                + (Position ? NumPositionCoords : 0)
                + (TexCoord ? NumTexCoordCoords : 0);
        }

        public int NumComponents()
        {
            return (Color ? 1 : 0) + (Position ? 1 : 0) + (TexCoord ? 1 : 0);
        }
    }
    public class TexCoordRect
    {
        public float MaxU;
        public float MaxV;
        public float MinU;
        public float MinV;

        public TexCoordRect()
        {
            MinU = MaxU = MinV = MaxV = 0;
        }

        public TexCoordRect(float minU, float maxU, float minV, float maxV)
        {
            MinU = minU;
            MaxU = maxU;
            MinV = minV;
            MaxV = maxV;
        }

        public bool Equals(TexCoordRect other)
        {
            return other.MaxU.Equals(MaxU)
                   && other.MaxV.Equals(MaxV)
                   && other.MinU.Equals(MinU)
                   && other.MinV.Equals(MinV);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (obj.GetType() != typeof(TexCoordRect)) return false;
            return Equals((TexCoordRect)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var result = MaxU.GetHashCode();
                result = (result * 397) ^ MaxV.GetHashCode();
                result = (result * 397) ^ MinU.GetHashCode();
                result = (result * 397) ^ MinV.GetHashCode();
                return result;
            }
        }

        public static bool operator ==(TexCoordRect left, TexCoordRect right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(TexCoordRect left, TexCoordRect right)
        {
            return !Equals(left, right);
        }

        public Boolean Default()
        {
            return MinU + MaxU + MinV + MaxV == 0;
        }
    }
}
