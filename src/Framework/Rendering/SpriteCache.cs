/*
 * Batches screen sprites into one mesh of position and texture-coordinate vertices. Adding or
 * clearing only marks the cache dirty; the next Render rebuilds the whole vertex array from the
 * sprite list, uploads it once, then draws. Named sprites also sit in the plain list and can be
 * found again from a screen point for hit testing.
 */
using System.Collections.Generic;

namespace SteinkraftXNA.Framework.Rendering
{
    public class SpriteCache : Mesh
    {
        private int curSize;
        private bool dirty;
        private readonly Dictionary<string, Sprite> namedSprites = new Dictionary<string, Sprite>();
        private readonly List<Sprite> sprites = new List<Sprite>();

        public SpriteCache() : base(new VertexComponents(true, true, false))
        {
        }

        public string NameOfPointed(int px, int py)
        {
            // Returns the first named sprite that contains the point, in dictionary enumeration
            // order, or an empty string when none does.
            foreach (var sprite in namedSprites)
            {
                if (sprite.Value.PointInside(px, py))
                {
                    return sprite.Key;
                }
            }

            return "";
        }

        public void AddSpr(Sprite spr, string name)
        {
            // Dictionary.Add throws on a repeated name before the sprite reaches the list, so in
            // that case nothing is added.
            namedSprites.Add(name, spr);
            AddSpr(spr);
        }

        public void AddSpr(Sprite spr)
        {
            sprites.Add(spr);
            curSize++;
            dirty = true;
        }

        public void Clear()
        {
            sprites.Clear();
            namedSprites.Clear();
            curSize = 0;
            dirty = true;
        }

        public override void Render()
        {
            if (dirty)
            {
                // Each sprite becomes two triangles of six vertices, each vertex five floats: x,
                // y, z, u, v.
                int numVal = curSize*6*5;
                float[] vals = new float[numVal];
                int cursor = 0;

                float[] xs = new float[6];
                float[] ys = new float[6];
                float[] us = new float[6];
                float[] vs = new float[6];

                foreach (Sprite sprite in sprites)
                {
                    xs[0] = xs[1] = xs[5] = sprite.X;
                    us[0] = us[1] = us[5] = sprite.MinU;

                    xs[2] = xs[3] = xs[4] = sprite.X + sprite.W;
                    us[2] = us[3] = us[4] = sprite.MaxU;

                    // The top edge Y + H takes MinV and the bottom edge takes MaxV, so image rows
                    // run downward while y runs upward.
                    ys[0] = ys[4] = ys[5] = sprite.Y + sprite.H;
                    vs[0] = vs[4] = vs[5] = sprite.MinV;

                    ys[1] = ys[2] = ys[3] = sprite.Y;
                    vs[1] = vs[2] = vs[3] = sprite.MaxV;

                    // Vertex order is (X, Y+H), (X, Y), (X+W, Y), then (X+W, Y), (X+W, Y+H), (X,
                    // Y+H).
                    for (int i = 0; i < 6; i++)
                    {
                        vals[cursor++] = xs[i];
                        vals[cursor++] = ys[i];
                        vals[cursor++] = 0f;
                        vals[cursor++] = us[i];
                        vals[cursor++] = vs[i];
                    }
                }

                SetData(vals);
                dirty = false;
            }

            base.Render();
        }
    }
}
