/*
 * Builds one cube mesh at the origin, optionally limited to a single face, by turning each
 * four-vertex quad from CubeVertices into two triangles and passing them to Mesh.SetData.
 * Mesh.Initialize must already have run.
 */
using SteinkraftXNA.Framework.Rendering;

namespace SteinkraftXNA.Rendering.Meshes
{
    public class BlockMesh : Mesh
    {
        /// <summary>
        /// Passed three times to the vertex generator; 1 unless a constructor supplies it.
        /// </summary>
        private readonly float bness;


        #region Constructors

        public BlockMesh()
        {
            bness = 1;
            Update(new TexCoordRect(0, 0, 1, 1));
        }

        public BlockMesh(TexCoordRect tcr)
        {
            bness = 1;
            Update(tcr);
        }

        /// <summary>
        /// Position and color only, with an all-zero texture rectangle.
        /// </summary>
        public BlockMesh(float alpha)
            : base(new VertexComponents(true, false, true))
        {
            bness = 1;
            Update(new TexCoordRect(), alpha);
        }

        public BlockMesh(int texRow, int texCol): this(texRow, texCol, 1)
        {}

        /// <summary>
        /// Each atlas cell spans 0.0625: row 2, column 3 maps to U 0.1875 to 0.25 and V 0.125 to
        /// 0.1875.
        /// </summary>
        public BlockMesh(int texRow, int texCol, float bness)
        {
            this.bness = bness;
            Update(new TexCoordRect(
                        Globals.TexCoordFactor*texCol, Globals.TexCoordFactor*(texCol + 1),
                        Globals.TexCoordFactor*texRow, Globals.TexCoordFactor*(texRow + 1)));
        }

        public BlockMesh(int texRow, int texCol, float alpha, CubeFace face, float bness)
        {
            this.bness = bness;
            Update(new TexCoordRect(
                        Globals.TexCoordFactor*texCol, Globals.TexCoordFactor*(texCol + 1),
                        Globals.TexCoordFactor*texRow, Globals.TexCoordFactor*(texRow + 1))
                        , alpha, face);
        }

        #endregion




        private void Update(TexCoordRect tcr)
        {
            Update(tcr, 1, CubeFace.None);
        }

        private void Update(TexCoordRect tcr, float alpha)
        {
            Update(tcr, alpha, CubeFace.None);
        }

        private void Update(TexCoordRect tcr, float alpha, CubeFace face)
        {
            var quadVertices = CubeVertices.GenTranslatedPosTexNormalColVertices(0, 0, 0, tcr, bness, bness, bness, alpha);

            var numWriteCubes = quadVertices.Length;
            if (face != CubeFace.None)
            {
                // Keeps one sixth of the data, since only one face is written.
                numWriteCubes /= 6;
            }



            // Four quad vertices become six triangle vertices, a 9/6 growth: 216 quad floats give
            // 324.
            var triVertices = new float[numWriteCubes * 9/6];

         

            var toWrite = 0;
            for (var i = 0; i < quadVertices.Length; i += 4 * Comps.NumCoordsPerVx())
            {
               

                // The quad index i / (4 * stride) is matched against the face's integer value;
                // CubeFace.None writes every quad.
                if (face == CubeFace.None || ((int)face) == i / (4 * Comps.NumCoordsPerVx()))
                {

                
                // write first three vertices
                for (var j = i; j < i + 3*Comps.NumCoordsPerVx(); j++)
                {
                    triVertices[toWrite] = quadVertices[j];
                    toWrite++;
                }
                // write third and last vertex
                for (var j = i + 2*Comps.NumCoordsPerVx(); j < i + 4*Comps.NumCoordsPerVx(); j++)
                {
                    // The second triangle is quad vertices 2, 3, 0, sharing the 2 to 0 diagonal
                    // with the first.
                    triVertices[toWrite] = quadVertices[j];
                    toWrite++;
                }
                // write first vertex again
                for (var j = i; j < i + Comps.NumCoordsPerVx(); j++)
                {
                    triVertices[toWrite] = quadVertices[j];
                    toWrite++;
                }
                
            }

            }

  

            SetData(triVertices);
        }
    }
}
