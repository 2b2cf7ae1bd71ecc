/*
 * Builds a fixed set of flat, untextured cloud squares above the terrain. The constructor fills
 * one float array with NumClouds squares at random X and Z inside the given bounds, two triangles
 * each, and uploads it once with SetData. AddCloud writes one square and records its height in
 * cloudHeights, so the next cloud is nudged away from it. Render switches texturing off just for
 * this mesh.
 */
using Microsoft.Xna.Framework;
using SteinkraftXNA.Framework;
using SteinkraftXNA.Framework.Rendering;

namespace SteinkraftXNA.Rendering.Meshes
{
    public sealed class SkyMesh : Mesh
    {
        private const int NumClouds = 2;
        private const float CloudSize = 3.5f;
        private const float CloudY = 32f;
        private readonly int maxX;
        private readonly int maxZ;
        private readonly int minX;
        private readonly int minZ;
        /// <summary>
        /// Height offsets of the clouds placed so far; -1 marks an unused slot.
        /// </summary>
        private readonly int[] cloudHeights = new int[NumClouds];

        public SkyMesh(int minX, int maxX, int minZ, int maxZ)
            : base(new VertexComponents(true, false, true))
        {
            this.minX = minX;
            this.maxX = maxX;
            this.minZ = minZ;
            this.maxZ = maxZ;

            int numVal = NumClouds*Comps.NumCoordsPerVx()*6;
            float[] vals = new float[numVal];

            // Wolken-Y-Position-Array initialisieren.
            for (int i = 0; i < NumClouds; i++)
            {
                cloudHeights[i] = -1;
            }

            // Steps by one cloud's worth of floats, six vertices, so the loop runs NumClouds
            // times.
            for (int i = 0; i < numVal; i += Comps.NumCoordsPerVx()*6)
            {
                // The half-width is 1.75, 2.75 or 3.75 for non-negative Rand() values.
                AddCloud(vals, i,
                    Utils.Rand()%(maxX - minX) + minX,
                    Utils.Rand()%(maxZ - minZ) + minZ,
                    (Utils.Rand()%3) + 1.75f);
            }

            SetData(vals);
        }

        public override void Render()
        {
            // Texturing is restored right after drawing so later meshes are unaffected.
            Utils.DisableTexturing();
            base.Render();
            Utils.EnableTexturing();
        }

        public BoundingBox GetBoundingBox()
        {
            // The box spans the CloudY ± 12 offsets plus NumClouds for the one-step nudges in
            // AddCloud.
            return new BoundingBox(new Vector3(minX, CloudY - 12, minZ), new Vector3(maxX, CloudY + 12 + NumClouds, maxZ));
        }

        private void AddCloud(float[] verts, int offset, int x, int z, float cloudSize)
        {
            // Offset from CloudY; for non-negative Rand() values it starts in -12 to 11.
            float cloudY = (Utils.Rand()%24) - 12;
            for (int i = 0; i < NumClouds; i++)
            {
                // Each stored height within 2 raises the offset by one. For example, a first cloud
                // at -3 and a draw of -2 give -1.
                if (cloudHeights[i] != -1 && Utils.Abs(cloudHeights[i] - cloudY) <= 2)
                {
                    cloudY++;
                }
            }
            for (int i = 0; i < NumClouds; i++)
            {
                if (cloudHeights[i] == -1)
                {
                    cloudHeights[i] = (int) cloudY;
                    break;
                }
            }

            // Six vertices form two triangles covering the square around (x, z) at height CloudY +
            // cloudY.
            float[] coords = new float[]
            {
                x - cloudSize, CloudY + cloudY, z + cloudSize,
                x - cloudSize, CloudY + cloudY, z - cloudSize,
                x + cloudSize, CloudY + cloudY, z - cloudSize,

                x + cloudSize, CloudY + cloudY, z - cloudSize,
                x + cloudSize, CloudY + cloudY, z + cloudSize,
                x - cloudSize, CloudY + cloudY, z + cloudSize
            };

            // Every component after the position gets redness/100 + 0.7, which is 0.7 to 0.99 for
            // non-negative Rand() values.
            float redness = Utils.Rand()%30;

            for (int p = 0; p < Comps.NumCoordsPerVx()*6; p += Comps.NumCoordsPerVx())
            {
                int n = p/Comps.NumCoordsPerVx();
                for (int i2 = 0; i2 < Comps.NumCoordsPerVx(); i2++)
                {
                    if (i2 <= VertexComponents.NumPositionCoords - 1)
                    {
                        // n is the vertex index, so component i2 comes from that vertex's position
                        // in coords.
                        verts[p + i2 + offset] = coords[n*VertexComponents.NumPositionCoords + i2];
                    }
                    else
                    {
                        verts[p + i2 + offset] = redness/100f + 0.7f;
                    }
                }
            }
        }
    }
}
