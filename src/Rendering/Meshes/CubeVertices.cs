using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SteinkraftXNA.Framework.Rendering;
namespace SteinkraftXNA.Rendering.Meshes
{
	/// <summary>
	/// Used to generate vertices for smoleys (or other cube characters)
	/// </summary>
	public class CubeVertices
	{
		/// <summary>
		/// Each face is stored as 4 corner vertices, in the order top-left, bottom-left,
		/// bottom-right, top-right.
		/// </summary>
		public const int UniqueVerticesPerQuad = 4;
		/// <summary>
		/// A quad drawn as two triangles repeats two corners, so it takes 6 vertices.
		/// </summary>
		public const int VerticesPerQuad = 6;
		public const int FacesPerBox = 6;

		#region Generate normal vertices
		/// <summary>
		/// 24 vertices, 3 floats each, in face order front, back, left, right, bottom, top; a face
		/// starts at a multiple of 12 floats.
		/// </summary>
		private readonly static float[] PosCoords = new float[]
		{
			0, BcMax, BcMax,
			0, 0, BcMax,
			BcMax, 0, BcMax,
			BcMax, BcMax, BcMax,
			BcMax, BcMax, 0,
			BcMax, 0, 0,
			0, 0, 0,
			0, BcMax, 0,
			0, BcMax, 0,
			0, 0, 0,
			0, 0, BcMax,
			0, BcMax, BcMax,
			BcMax, BcMax, BcMax,
			BcMax, 0, BcMax,
			BcMax, 0, 0,
			BcMax, BcMax, 0,
			0, 0, BcMax,
			0, 0, 0,
			BcMax, 0, 0,
			BcMax, 0, BcMax,
			0, BcMax, BcMax,
			BcMax, BcMax, BcMax,
			BcMax, BcMax, 0,
			0, BcMax, 0
		};
		private readonly static float[] PosCoordsRender = new float[]
		{
			BcrMin, BcrMax, BcrMax,
			BcrMin, BcrMin, BcrMax,
			BcrMax, BcrMin, BcrMax,
			BcrMax, BcrMax, BcrMax,
			BcrMax, BcrMax, BcrMin,
			BcrMax, BcrMin, BcrMin,
			BcrMin, BcrMin, BcrMin,
			BcrMin, BcrMax, BcrMin,
			BcrMin, BcrMax, BcrMin,
			BcrMin, BcrMin, BcrMin,
			BcrMin, BcrMin, BcrMax,
			BcrMin, BcrMax, BcrMax,
			BcrMax, BcrMax, BcrMax,
			BcrMax, BcrMin, BcrMax,
			BcrMax, BcrMin, BcrMin,
			BcrMax, BcrMax, BcrMin,
			BcrMin, BcrMin, BcrMax,
			BcrMin, BcrMin, BcrMin,
			BcrMax, BcrMin, BcrMin,
			BcrMax, BcrMin, BcrMax,
			BcrMin, BcrMax, BcrMax,
			BcrMax, BcrMax, BcrMax,
			BcrMax, BcrMax, BcrMin,
			BcrMin, BcrMax, BcrMin
		};

		private const float BcMin = 0f;
		private const float BcMax = 0.99f;

		private const float BcrMin = 0f;
		private const float BcrMax = 1f;

		public static void GenPosTxCoordCubeVertices(TexCell[] cells, int numCells, float[] vx, float scale, bool centeredOrigin)
		{
			// Either one cell is used for all six faces or one cell is given per face; any other
			// count throws.
			TexCell[] cs = new TexCell[6];
			if (numCells == 1)
				for (int i = 0; i < 6; i++) cs[i] = cells[0];
			else if (numCells == 6)
				Array.Copy(cells, cs, cs.Length);
			else
				throw new Exception("This should not happen bro!");

			// vx must hold 6 faces x 6 vertices x 9 floats = 324 floats from index 0.
			int index = 0;
			// for each face of the cube, build 2 triangles
			for (int i = 0; i < 6; i++)
			{
				// Each face takes 4 vertices x 3 coordinates = 12 floats in PosCoordsRender.
				int k = i * 12;

				// 0 1 2
				index = BuildTri(k, 0, 1, 2, vx, index, cs[i], scale, centeredOrigin);
				// 2 3 0
				index = BuildTri(k, 2, 3, 0, vx, index, cs[i], scale, centeredOrigin);
			}
		}

		public static float[] GenTranslatedPosTexNormalColVertices(float x, float y, float z, TexCoordRect tcr)
		{
			return GenTranslatedPosTexNormalColVertices(x, y, z, tcr, 1f, 1f, 1f, 1f);
		}

		public static float[] GenTranslatedPosTexNormalColVertices(float x, float y, float z, TexCoordRect tcr,
			float red, float green, float blue, float alpha)
		{
			bool tr = !tcr.Default();
			// Stride is 9 floats (position, UV, RGBA) with a texture rect and 7 (position, RGBA)
			// without; 24 corner vertices give 216 or 168 floats.
			int numTerrEntries = (9 - (tr ? 0 : 2)) * VerticesPerQuad * UniqueVerticesPerQuad;
			float[] terrainVertices = new float[numTerrEntries];

			// Generate tex coords for non default texture rect
			float[] texCoords = null;
			if (tr)
				texCoords = GenTexCoords(tcr);

			// Generate translated coords for smoley head
			float[] coords = TranslatedPositions(x, y, z);

			int j;
			int i = 0, t = 0;
			// One pass per corner vertex; i walks the 72 translated coordinates three at a time.
			for (j = 0; j < numTerrEntries; j += 9 - (tr ? 0 : 2))
			{
				terrainVertices[j] = coords[i];
				terrainVertices[j + 1] = coords[i + 1];
				terrainVertices[j + 2] = coords[i + 2];

				if (tr) // Add terrain tex coords
				{
					// t advances 2 per vertex, so modulo 8 gives each face's four corners the TL,
					// BL, BR, TR coordinates in turn.
					terrainVertices[j + 3] = texCoords[t % 8];
					terrainVertices[j + 4] = texCoords[(t + 1) % 8];
					terrainVertices[j + 5] = red; terrainVertices[j + 6] = green; terrainVertices[j + 7] = blue;
					terrainVertices[j + 8] = alpha;
					t += 2;
				}
				else // Add terrain colors
				{
					terrainVertices[j + 3] = red; terrainVertices[j + 4] = green; terrainVertices[j + 5] = blue;
					terrainVertices[j + 6] = alpha;
				}
				i += 3;
			}

			return terrainVertices;
		}

		/// <summary>
		/// Get the vertices for a unit cube translated by the given offset
		/// </summary>
		private static float[] TranslatedPositions(float x, float y, float z)
		{
			float[] val = new float[12 * 6];
			for (int j = 0; j < (12 * 6); j++)
				val[j] = PosCoordsRender[j] + (j % 3 == 0 ? x : j % 3 == 1 ? y : z);
			return val;
		}

		/// <summary>
		/// Generate the texture coordinates as TL, BL, BR, TR, with Min being texture top on the image and Max being texture bottom on the image
		/// </summary>
		private static float[] GenTexCoords(TexCoordRect tcr)
		{
			return new[]
			{
				tcr.MinU, tcr.MinV,
				tcr.MinU, tcr.MaxV,
				tcr.MaxU, tcr.MaxV,
				tcr.MaxU, tcr.MinV
			};
		}
		#endregion

		#region Generate world vertices

		/// <summary>
		/// Store into the given array the triangle defined by the given indices
		/// and the corresponding texture coordinates to represent it.
		/// </summary>
		/// <param name="faceOffset">Where does the definition for this face start within posCoords</param>
		/// <param name="vi1">The first vertex index</param>
		/// <param name="vi2">The second vertex index</param>
		/// <param name="vi3">The third vertex index</param>
		public static int BuildTri(int faceOffset, int vi1, int vi2, int vi3,
			float[] vx, int startIndex, TexCell cell)
		{
			return BuildTri(faceOffset, vi1, vi2, vi3, vx, startIndex, cell, 1, false, null, 1);
		}

		public static int BuildTri(int faceOffset, int vi1, int vi2, int vi3,
			float[] vx, int startIndex, TexCell cell, float scale, bool centeredOrigin)
		{
			return BuildTri(faceOffset, vi1, vi2, vi3, vx, startIndex, cell, scale, centeredOrigin, null, 1);
		}

		public static int BuildTri(int faceOffset, int vi1, int vi2, int vi3,
			float[] vx, int startIndex, TexCell cell, float scale, bool centeredOrigin, float[] offsets, float brightness)
		{
			int[] vi = new[] { vi1, vi2, vi3 };

			// texture coordinates are stored as row, col
			int row = cell.Row;
			int col = cell.Col;

			// 16px textures represent 16/256 of the texture file
			float leftU = col * 16f / 256f;
			float rightU = (col + 1) * 16f / 256f;
			float topV = row * 16f / 256f;
			float bottomV = (row + 1) * 16f / 256f;

			// Writes 3 vertices of 9 floats each and returns startIndex + 27.
			for (int i = 0; i < 3; i++)
			{
				// position coordinates first
				for (int j = 0; j < 3; j++)
				{
					// The 0.5 shift centres the unit cube on the origin before scaling; offsets
					// are added after scaling.
					vx[startIndex++] = (PosCoordsRender[vi[i] * 3 + faceOffset + j] - (centeredOrigin ? 0.5f : 0f)) * scale;
					if (offsets != null)
						vx[startIndex - 1] += offsets[j];
				}

				// map texture coordinates to the mesh
				// the vertex indices map in the following coordinate system:
				// 0 - top left
				// 1 - bottom left
				// 2 - bottom right
				// 3 - top right
				switch (vi[i])
				{
					case 0: vx[startIndex++] = leftU; vx[startIndex++] = topV; break;
					case 1: vx[startIndex++] = leftU; vx[startIndex++] = bottomV; break;
					case 2: vx[startIndex++] = rightU; vx[startIndex++] = bottomV; break;
					case 3: vx[startIndex++] = rightU; vx[startIndex++] = topV; break;
				}

				// RGBA
				vx[startIndex++] = brightness;
				vx[startIndex++] = brightness;
				vx[startIndex++] = brightness;
				vx[startIndex++] = 1;
			}

			return startIndex;
		}

		/// <summary>
		/// Store the two triangles of the face starting at faceOffset, translated by x, y, z, into tris at index i
		/// </summary>
		/// <returns>The index after the last written entry</returns>
		private static int AddCoords(float[] tris, int faceOffset, int i, int x, int y, int z)
		{
			int cfi = faceOffset;
			// Emits corners 0, 1, 2, then 2, 3, then 0 again: 6 vertices, 18 floats per face.
			for (int k = 0; k < 3; k++)
			{
				tris[i] = PosCoords[cfi] + x;
				tris[i + 1] = PosCoords[cfi + 1] + y;
				tris[i + 2] = PosCoords[cfi + 2] + z;
				cfi += 3;
				i += 3;
			}
			// Step back so the second triangle starts at corner 2.
			cfi -= 3;
			for (int k = 0; k < 2; k++)
			{
				tris[i] = PosCoords[cfi] + x;
				tris[i + 1] = PosCoords[cfi + 1] + y;
				tris[i + 2] = PosCoords[cfi + 2] + z;
				cfi += 3;
				i += 3;
			}
			cfi = faceOffset;
			tris[i] = PosCoords[cfi] + x;
			tris[i + 1] = PosCoords[cfi + 1] + y;
			tris[i + 2] = PosCoords[cfi + 2] + z;
			i += 3;
			return i;
		}

		public static float[] GenTrianglesOfBlockAtPos(int x, int y, int z, VisibleFaces vfaces)
		{
			int i = 0;
			// Each visible face adds 6 vertices x 3 floats = 18 floats, matching what AddCoords
			// writes.
			int totalElements = vfaces.NumVisibleFaces() * 3 * 6;
			float[] tris = new float[totalElements];

			if (vfaces.Left) i = AddCoords(tris, 3 * 8, i, x, y, z);
			if (vfaces.Right) i = AddCoords(tris, 3 * 12, i, x, y, z);
			if (vfaces.Front) i = AddCoords(tris, 3 * 0, i, x, y, z);
			if (vfaces.Back) i = AddCoords(tris, 3 * 4, i, x, y, z);
			if (vfaces.Bottom) i = AddCoords(tris, 3 * 16, i, x, y, z);
			if (vfaces.Top) i = AddCoords(tris, 3 * 20, i, x, y, z);

			return tris;
		}
		#endregion
	}
}
