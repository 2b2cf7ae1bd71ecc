/*
 * Builds one vertex buffer for a box of terrain: the columns from minX to maxX and minZ to maxZ,
 * over the full height. SetupBuffers walks every cell, and AddBlock emits two triangles per
 * visible face of each solid, non-invisible block. Each corner's colour is scaled by sky shading,
 * front/back dimming and darkening from hidden adjoining faces, or replaced near a light. GenVx
 * fills the four-slot curVertices array and GenFace flushes it into the vertices list, which
 * SetData consumes before the list is cleared. Update rebuilds the whole mesh.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SteinkraftXNA.Framework;
using SteinkraftXNA.Framework.Rendering;

namespace SteinkraftXNA.Rendering.Meshes
{
	public class ChunkMesh : Mesh
	{
		/// <summary>
		/// Within this distance of a light, a vertex's brightness is replaced by a light-based
		/// value.
		/// </summary>
		private const float MaxLightDist = 2f;
		private const float FakeShadowBness = 0.5f;
		private const float FrontBackDim = 0.3f;

		/// <summary>
		/// Holds the four corners of the face being built; GenVx fills the first free slot and
		/// GenFace empties all four.
		/// </summary>
		private readonly PosTexVertexCol[]	curVertices	= new PosTexVertexCol[4];
		private readonly BoundingBox		bbox;
		private readonly List<PosTexVertexCol> vertices = new List<PosTexVertexCol>();
		private readonly int				maxX;
		private readonly int				maxZ;
		private readonly int				minX;
		private readonly int				minZ;
		private readonly Terrain			terrain;

		/// <summary>
		/// Erstellt bzw. lädt den Chunk.
		/// </summary>
		public ChunkMesh(Terrain t) : this(t, 0, Terrain.MaxX, 0, Terrain.MaxZ)
		{
		}

		/// <summary>
		/// Erstellt bzw. lädt den Chunk gemäß der übergebenen Grenzen.
		/// </summary>
		public ChunkMesh(Terrain t, int minX, int maxX, int minZ, int maxZ) : base(new VertexComponents(true, true, true))
		{
			terrain	= t;
			this.minX	= minX;
			this.maxX	= maxX;
			this.minZ	= minZ;
			this.maxZ	= maxZ;

			// The box spans the whole terrain height, from 0 to Terrain.MaxY.
			bbox = new BoundingBox(new Vector3(minX, 0f, minZ), new Vector3(maxX, Terrain.MaxY, maxZ));
			SetupBuffers();
		}

		/// <summary>
		/// Aktualisiert den Chunk (erstellt den Mesh neu).
		/// </summary>
		public void Update()
		{
			SetupBuffers();
		}

		/// <summary>
		/// Gibt die Bounding Box des Chunks zurück.
		/// </summary>
		public BoundingBox GetBoundingBox()
		{
			return bbox;
		}

		/// <summary>
		/// Zeichnet die Bounding Box des Chunks (sollte nicht mehr verwendet werden).
		/// </summary>
		public void RenderBoundingBox()
		{
			BlockMesh block = new BlockMesh(0, 0);

			Utils.GlPushMatrix();
			Utils.GlTranslatef(minX, 0f, minZ);
			Utils.GlScalef(maxX - minX, Terrain.MaxY, maxZ - minZ);

			block.Render();

			Utils.GlPopMatrix();
		}

		/// <summary>
		/// Gibt den linken Rand des Chunks zurück.
		/// </summary>
		public int GetMinX()
		{
			return minX;
		}

		/// <summary>
		/// Gibt den rechten Rand des Chunks zurück.
		/// </summary>
		public int GetMaxX()
		{
			return maxX;
		}

		/// <summary>
		/// Gibt den vorderen Rand des Chunks zurück.
		/// </summary>
		public int GetMinZ()
		{
			return minZ;
		}

		/// <summary>
		/// Gibt den hinteren Rand des Chunks zurück.
		/// </summary>
		public int GetMaxZ()
		{
			return maxZ;
		}

		private void SetupBuffers()
		{
			for (int i = 0; i < 4; ++i)
			{
				curVertices[i] = null;
			}

			// Upper bounds are exclusive, so a chunk covers maxX-minX by maxZ-minZ columns.
			for (int x = minX; x < maxX; ++x)
			{
				for (int y = 0; y < Terrain.MaxY; ++y)
				{
					for (int z = minZ; z < maxZ; ++z)
					{
						ProcessBlock(x, y, z);
					}
				}
			}

			// Mesh erstellen
			float[] vxs = new float[vertices.Count * Comps.NumCoordsPerVx()];
			int j = 0;
			foreach (PosTexVertexCol pxc in vertices)
			{
				vxs[j++] = pxc.X;
				vxs[j++] = pxc.Y;
				vxs[j++] = pxc.Z;
				vxs[j++] = pxc.U;
				vxs[j++] = pxc.V;
				vxs[j++] = pxc.R;
				vxs[j++] = pxc.G;
				vxs[j++] = pxc.B;
				vxs[j++] = 1.0f;
			}

			SetData(vxs);
			// Cleared so the next Update starts from an empty list.
			vertices.Clear();
		}

		private void ProcessBlock(int x, int y, int z)
		{
			// Gibt es diesen Block?
			if (terrain.Get(x, y, z) > 0)
			{
				// Sichtbare Flächen bestimmen
				VisibleFaces vf = terrain.DetermineVisibleFaces(x, y, z);

				// Terrain values are 1-based with 0 meaning empty, and the 0-based id picks the
				// atlas cell. With 16 textures per row, value 20 gives id 19, row 1, column 3.
				int id = terrain.Get(x, y, z) - 1;

				// Unsichtbare Blöcke
				if (Terrain.IsInvisible(id + 1))
				{
					return;
				}

				if (!vf.AllInvisible())
				{
					AddBlock(vf, x, y, z, id / Globals.NumTexPerRow, id % Globals.NumTexPerRow);
				}
			}
		}

		private void AddBlock(VisibleFaces vfaces, int x, int y, int z, int texRow, int texCol)
		{
			// Texcoord berechnen
			TexCoordRect tcr = new TexCoordRect(Globals.TexCoordFactor * texCol, Globals.TexCoordFactor * (texCol + 1), Globals.TexCoordFactor * texRow, Globals.TexCoordFactor * (texRow + 1));

			AddBlock(vfaces, x, y, z, tcr);
		}

		private void AddBlock(VisibleFaces vfaces, int x, int y, int z, TexCoordRect tcr)
		{
			// Neue Vertices pro Block
			float[] verts = CubeVertices.GenTranslatedPosTexNormalColVertices(x, y, z, tcr);

			int[] nums = new int[4];
			int[] adjNums = new int[8];

			// For each of the eight cube corners, counts its three adjoining faces that are
			// hidden, giving 0 to 3. Corners 0 to 3 are the front ones (left top, left bottom,
			// right bottom, right top) and 4 to 7 the back ones (right top, right bottom, left
			// bottom, left top). Each face below picks its four corners in its own vertex order.
			adjNums[0] = Utils.BoolSum(!vfaces.Front, !vfaces.Left, !vfaces.Top);
			adjNums[1] = Utils.BoolSum(!vfaces.Front, !vfaces.Left, !vfaces.Bottom);
			adjNums[2] = Utils.BoolSum(!vfaces.Front, !vfaces.Right, !vfaces.Bottom);
			adjNums[3] = Utils.BoolSum(!vfaces.Front, !vfaces.Right, !vfaces.Top);
			adjNums[4] = Utils.BoolSum(!vfaces.Back, !vfaces.Right, !vfaces.Top);
			adjNums[5] = Utils.BoolSum(!vfaces.Back, !vfaces.Right, !vfaces.Bottom);
			adjNums[6] = Utils.BoolSum(!vfaces.Back, !vfaces.Left, !vfaces.Bottom);
			adjNums[7] = Utils.BoolSum(!vfaces.Back, !vfaces.Left, !vfaces.Top);

			float brightness;

			// Each face samples brightness at the neighbouring cell it faces and reads its four
			// vertices starting at vertex 0 for front, 4 for back, 8 for left, 12 for right, 16
			// for bottom and 20 for top.
			if (vfaces.Front) // Vordere Fläche
			{
				SetBrightnessMacro(x, y, z + 1, out brightness);
				FrontBackMacro(ref brightness);

				nums[0] = adjNums[0];
				nums[1] = adjNums[1];
				nums[2] = adjNums[2];
				nums[3] = adjNums[3];

				GenVx(verts, 0, brightness, nums);
				// Side faces pass whether the top is exposed, which GenFace uses to choose the
				// grass texture.
				GenFace(false, true, vfaces.Top);
			}

			if (vfaces.Back) // Hintere Fläche
			{
				SetBrightnessMacro(x, y, z - 1, out brightness);
				FrontBackMacro(ref brightness);

				nums[0] = adjNums[4];
				nums[1] = adjNums[5];
				nums[2] = adjNums[6];
				nums[3] = adjNums[7];

				GenVx(verts, 4 * Comps.NumCoordsPerVx(), brightness, nums);
				GenFace(false, true, vfaces.Top);
			}

			if (vfaces.Left) // Linke Fläche
			{
				SetBrightnessMacro(x - 1, y, z, out brightness);

				nums[0] = adjNums[7];
				nums[1] = adjNums[6];
				nums[2] = adjNums[1];
				nums[3] = adjNums[0];

				GenVx(verts, 8 * Comps.NumCoordsPerVx(), brightness, nums);
				GenFace(false, true, vfaces.Top);
			}

			if (vfaces.Right) // Rechte Fläche
			{
				SetBrightnessMacro(x + 1, y, z, out brightness);

				nums[0] = adjNums[3];
				nums[1] = adjNums[2];
				nums[2] = adjNums[5];
				nums[3] = adjNums[4];

				GenVx(verts, 12 * Comps.NumCoordsPerVx(), brightness, nums);
				GenFace(false, true, vfaces.Top);
			}

			if (vfaces.Bottom) // Untere Fläche
			{
				SetBrightnessMacro(x, y - 1, z, out brightness);

				nums[0] = adjNums[1];
				nums[1] = adjNums[6];
				nums[2] = adjNums[5];
				nums[3] = adjNums[2];

				GenVx(verts, 16 * Comps.NumCoordsPerVx(), brightness, nums);
				GenFace(true, false, vfaces.Top);
			}

			if (vfaces.Top) // Obere Fläche
			{
				SetBrightnessMacro(x, y + 1, z, out brightness);

				nums[0] = adjNums[3];
				nums[1] = adjNums[4];
				nums[2] = adjNums[7];
				nums[3] = adjNums[0];

				GenVx(verts, 20 * Comps.NumCoordsPerVx(), brightness, nums);
				GenFace(false, false, true);
			}
		}

		private void GenFace(bool bottom, bool side, bool onTop)
		{
			int i;

			// A face whose first corner has texture coordinates (0, 0) is treated as grass.
			bool grassBlock = curVertices[0].U == 0.0f && curVertices[0].V == 0.0f;

			if (grassBlock)
			{
				// Sides under an exposed top take U 0 to 0.0625, V 0.0625 to 0.125. Bottoms, and
				// sides under a covered top, take U 0.0625 to 0.125, V 0 to 0.0625. Top faces keep
				// their own coordinates.
				if (side || bottom)
				{
					if (onTop && side)
					{
						curVertices[0].U = 0.0f;
						curVertices[0].V = 0.0625f;

						curVertices[1].U = 0.0f;
						curVertices[1].V = 0.125f;

						curVertices[2].U = 0.0625f;
						curVertices[2].V = 0.125f;

						curVertices[3].U = 0.0625f;
						curVertices[3].V = 0.0625f;
					}
					else
					{
						curVertices[0].U = 0.0625f;
						curVertices[0].V = 0.0f;

						curVertices[1].U = 0.0625f;
						curVertices[1].V = 0.0625f;

						curVertices[2].U = 0.125f;
						curVertices[2].V = 0.0625f;

						curVertices[3].U = 0.125f;
						curVertices[3].V = 0.0f;
					}
				}
			}

			// Two triangles, 0-1-2 and 2-3-0, give six list entries per face.
			vertices.Add(curVertices[0]);
			vertices.Add(curVertices[1]);
			vertices.Add(curVertices[2]);
			vertices.Add(curVertices[2]);
			vertices.Add(curVertices[3]);
			vertices.Add(curVertices[0]);

			for (i = 0; i < 4; ++i)
			{
				// Emptying the slots lets the next face fill them from slot 0.
				curVertices[i] = null;
			}
		}

		private void GenVx(float x, float y, float z, float u, float v, float r, float g, float b)
		{
			// Once all four slots are full, further calls add nothing until GenFace runs.
			for (int i = 0; i < 4; ++i)
			{
				if (curVertices[i] == null)
				{
					curVertices[i] = new PosTexVertexCol(x, y, z, u, v, r, g, b);
					return;
				}
			}
		}

		private void GenVx(float[] verts, int offset, float brightness, int[] adjNums)
		{
			for (int i = offset; i < offset + (4 * Comps.NumCoordsPerVx()); i += Comps.NumCoordsPerVx())
			{
				// Each hidden adjoining face darkens the corner by 1/5.04. A front face at
				// brightness 0.7 with two hidden faces ends at 0.7*(1-2/5.04), about 0.42.
				float curBrightness = brightness * (1.0f - adjNums[(i - offset) / Comps.NumCoordsPerVx()] / 5.04f);
				curBrightness = curBrightness >= 0.0f ? curBrightness : 0.0f;

				float x = verts[i];
				float y = verts[i + 1];
				float z = verts[i + 2];

				if (terrain.HasEntities())
				{
					// Near a light this value replaces all other shading: 1.0 at the light,
					// falling to 0.75 at MaxLightDist.
					float distToNearest = terrain.DistToNearestLight(x, y, z);

					if (distToNearest <= MaxLightDist)
					{
						curBrightness = 1.0f - (distToNearest / MaxLightDist) * 0.25f;
					}
				}

				// Offsets 3 and 4 are the texture coordinates and 5 to 7 the colour, which is
				// multiplied by the brightness.
				GenVx(x, y, z, verts[i + 3], verts[i + 4], verts[i + 5] * curBrightness, verts[i + 6] * curBrightness, verts[i + 7] * curBrightness);
			}
		}

		private void SetBrightnessMacro(int x, int y, int z, out float brightness)
		{
			// Half brightness when a block lies above the neighbouring cell, full otherwise.
			brightness = terrain.IsBlockAbove(x, y, z) ? 0.5f : 1.0f;
		}

		private static void FrontBackMacro(ref float brightness)
		{
			// With the values SetBrightnessMacro produces, 1.0 becomes 0.7 and 0.5 becomes 0.35.
			brightness = (brightness - FrontBackDim >= 0.0f ? brightness * (1.0f - FrontBackDim) : brightness);
		}
	}
}
