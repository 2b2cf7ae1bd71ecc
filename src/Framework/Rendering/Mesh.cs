/*
 * Uploads interleaved float vertex data into a GPU vertex buffer and draws it through one
 * BasicEffect shared by every mesh. Mesh.Initialize must run first, because each constructor
 * builds its vertex declaration from a VertexComponents flag set and throws when no device is
 * stored. SetData replaces the buffer, and the Render overloads configure the shared effect from
 * the same flags before drawing.
 */
using System;
using Microsoft.Xna.Framework.Graphics;

namespace SteinkraftXNA.Framework.Rendering
{
    public class Mesh : IDisposable
    {
        private static GraphicsDevice device;
        protected static BasicEffect Be;
        private readonly VertexDeclaration vxDecl;
        /// <summary>
        /// Sets both the declaration layout and the per-vertex float count that SetData divides by.
        /// </summary>
        protected VertexComponents Comps;
        /// <summary>
        /// Zero until SetData runs.
        /// </summary>
        protected int VertexCount;
        private VertexBuffer vxBuf;

        public Mesh() : this(new VertexComponents())
        {
        }

        public Mesh(VertexComponents comps)
        {
            Comps = comps;
            if (device == null)
            {
                throw new Exception("Graphics device must be initialized before using XNA vbufs!");
            }

            // Elements are appended in the fixed order position, texcoord, color, advancing the
            // byte offset; with all three present, texcoord starts at byte 12, color at byte 20,
            // and a vertex spans 36 bytes, matching the nine floats from NumCoordsPerVx.
            var vertElements = new VertexElement[comps.NumComponents()];
            int i = 0;
            int offset = 0;

            if (comps.Position)
            {
                vertElements[i++] = new VertexElement(offset, VertexElementFormat.Vector3,
                    VertexElementUsage.Position, 0);
                offset += sizeof (float)*3;
            }
            if (comps.TexCoord)
            {
                vertElements[i++] = new VertexElement(offset, VertexElementFormat.Vector2,
                    VertexElementUsage.TextureCoordinate, 0);
                offset += sizeof (float)*2;
            }
            if (comps.Color)
            {
                vertElements[i] = new VertexElement(offset, VertexElementFormat.Vector4, VertexElementUsage.Color, 0);
            }

            vxDecl = new VertexDeclaration(vertElements);
            vxBuf = null;
        }

        public void Dispose()
        {
            Utils.SafeDispose(ref vxBuf);
        }

        public static void Initialize(GraphicsDevice pdevice, BasicEffect be)
        {
            device = pdevice;
            Be = be;
        }

        public void SetData(float[] coords)
        {
            // Integer division: 324 floats at nine per vertex gives 36 vertices, and a trailing
            // partial vertex is dropped.
            VertexCount = coords.Length/Comps.NumCoordsPerVx();
            // The old buffer is released before its replacement is created, so each call swaps the
            // whole contents.
            Utils.SafeDispose(ref vxBuf);
            vxBuf = new VertexBuffer(device, vxDecl, VertexCount, BufferUsage.WriteOnly);
            vxBuf.SetData(coords);
        }

        public virtual void Render()
        {
            Render(PrimitiveType.TriangleList);
        }

        /// <summary>
        /// Here count is in vertices and becomes a triangle count, so 36 vertices draw 12
        /// triangles; offset passes through as the start vertex.
        /// </summary>
        public virtual void Render(int offset, int count)
        {
            Render(PrimitiveType.TriangleList, offset, count/3);
        }

        /// <summary>
        /// Draws VertexCount/3 primitives from vertex 0, which covers the whole buffer only for
        /// triangle lists.
        /// </summary>
        public virtual void Render(PrimitiveType type)
        {
            Render(type, 0, VertexCount/3);
        }

        public virtual void Render(PrimitiveType type, int offset, int count)
        {
            // Before SetData nothing is drawn and no effect state changes.
            if (vxBuf == null)
            {
                return;
            }

            // The effect is shared, so its color and texture switches are reset from this mesh's
            // flags on every draw before the pass is applied.
            Be.VertexColorEnabled = Comps.Color;
            Be.TextureEnabled = Comps.TexCoord;

            Be.CurrentTechnique.Passes[0].Apply();

            device.SetVertexBuffer(vxBuf);
            device.DrawPrimitives(type, offset, count);
        }
    }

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

        /// <summary>
        /// Floats per vertex: 3+2+4 = 9 with every flag, 7 for position and color alone.
        /// </summary>
        public int NumCoordsPerVx()
        {
            return (Color ? NumColorCoords : 0)
                + (Position ? NumPositionCoords : 0)
                + (TexCoord ? NumTexCoordCoords : 0);
        }

        public int NumComponents()
        {
            // Number of vertex elements, which sizes the declaration array.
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

        /// <summary>
        /// Exact float comparison of all four bounds.
        /// </summary>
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
            // Requires the exact runtime type, so a subclass instance never compares equal through
            // this overload.
            if (obj.GetType() != typeof(TexCoordRect)) return false;
            return Equals((TexCoordRect)obj);
        }

        public override int GetHashCode()
        {
            // Mixes the four values with multiplier 397; unchecked lets the products wrap instead
            // of throwing.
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
            // object.Equals handles nulls and identical references before calling the overridden
            // Equals.
            return Equals(left, right);
        }

        public static bool operator !=(TexCoordRect left, TexCoordRect right)
        {
            return !Equals(left, right);
        }

        public Boolean Default()
        {
            // True when the four bounds sum to zero, as with the parameterless constructor.
            return MinU + MaxU + MinV + MaxV == 0;
        }
    }
}
