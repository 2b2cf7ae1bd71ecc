/*
 * Plain mutable vertex record holding position X, Y, Z, texture coordinates U, V and colour R, G,
 * B as floats; the constructor only copies its arguments into these fields.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SteinkraftXNA.Rendering.Meshes
{
    public class PosTexVertexCol
    {
        public float B;
        public float G;
        public float R;
        public float U;
        public float V;
        public float X;
        public float Y;
        public float Z;

        public PosTexVertexCol(float x, float y, float z, float u, float v, float r, float g, float b)
        {
            X = x;
            Y = y;
            Z = z;
            U = u;
            V = v;
            R = r;
            G = g;
            B = b;
        }
    }
}
