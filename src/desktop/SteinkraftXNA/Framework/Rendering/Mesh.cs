using System;
using Microsoft.Xna.Framework.Graphics;

namespace SteinkraftXNA.Framework.Rendering
{
    public class Mesh : IDisposable
    {
        private static GraphicsDevice device;
        protected static BasicEffect Be;
        private readonly VertexDeclaration vxDecl;
        protected VertexComponents Comps;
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
            VertexCount = coords.Length/Comps.NumCoordsPerVx();
            Utils.SafeDispose(ref vxBuf);
            vxBuf = new VertexBuffer(device, vxDecl, VertexCount, BufferUsage.WriteOnly);
            vxBuf.SetData(coords);
        }

        public virtual void Render()
        {
            Render(PrimitiveType.TriangleList);
        }

        public virtual void Render(int offset, int count)
        {
            Render(PrimitiveType.TriangleList, offset, count/3);
        }

        public virtual void Render(PrimitiveType type)
        {
            Render(type, 0, VertexCount/3);
        }

        public virtual void Render(PrimitiveType type, int offset, int count)
        {
            if (vxBuf == null)
            {
                return;
            }

            Be.VertexColorEnabled = Comps.Color;
            Be.TextureEnabled = Comps.TexCoord;

            Be.CurrentTechnique.Passes[0].Apply();

            device.SetVertexBuffer(vxBuf);
            device.DrawPrimitives(type, offset, count);
        }
    }
}
