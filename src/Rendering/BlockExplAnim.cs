/*
 * Draws a particle burst for a destroyed block. The constructor builds a mesh of NumParticles
 * short line segments at random points in the unit cube, textured from the block's cell in the
 * texture map, and starts the timer. Render places the burst at the block centre, scales it up to
 * 1.3 and moves it on a Counter-driven parabola. It returns false once the burst drops below
 * blockBelowY.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using SteinkraftXNA.Framework;
using SteinkraftXNA.Framework.Rendering;

namespace SteinkraftXNA.Rendering
{
	public class BlockExplAnim : Animation, IDisposable
	{
		private readonly int blockBelowY;
		private readonly int x;
		private readonly int y;
		private readonly int z;
		private Mesh mesh;
		private float yAnim;

		public BlockExplAnim(int x, int y, int z, int texId, int blockBelowY, VertexComponents compInf) : base (BlockExplAnimManager.BlockExplDur)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			mesh = new Mesh(compInf);
			this.blockBelowY = blockBelowY;
			
			int numComps = compInf.NumCoordsPerVx();
			int xyzSize = numComps*BlockExplAnimManager.NumParticles;
			// Two vertices per particle, one line segment each for LineList.
			var xyzVals = new float[xyzSize*2];

			// Row and column of texId in the texture map, by division and remainder.
			int row = texId/Globals.NumTexPerRow;
			int col = texId%Globals.NumTexPerRow;

			int currfArray = 0;

			for (int j = 0; j < BlockExplAnimManager.NumParticles; j++)
			{
				// For non-negative Rand values this is 0.01 to 0.98, keeping each particle inside
				// the block.
				float xp = (Utils.Rand()%98+1)*0.01f;
				float yp = (Utils.Rand()%98+1)*0.01f;
				float zp = (Utils.Rand()%98+1)*0.01f;

				float u = (xp + col)*Globals.TexCoordFactor;
				float v = (zp + row)*Globals.TexCoordFactor;

				// Each vertex is three position floats, centred on the origin by the -0.5 shift,
				// plus u and v; the write then advances by numComps.
				xyzVals[currfArray] = xp - 0.5f;
				xyzVals[currfArray + 1] = yp - 0.5f;
				xyzVals[currfArray + 2] = zp - 0.5f;
				xyzVals[currfArray + 3] = u;
				xyzVals[currfArray + 4] = v;
				currfArray += numComps;
				// The second vertex is offset by (+0.01, +0.1, +0.01), making each segment a
				// short, mostly vertical line.
				xyzVals[currfArray] = xp - 0.49f;
				xyzVals[currfArray + 1] = yp - 0.4f;
				xyzVals[currfArray + 2] = zp - 0.49f;
				xyzVals[currfArray + 3] = u;
				xyzVals[currfArray + 4] = v;
				currfArray += numComps;
			}

			mesh.SetData(xyzVals);

			Start();
		}

		public void Dispose()
		{
			Utils.SafeDispose(ref mesh);
		}

		public bool Render()
		{
			// setup particle transformations
			Utils.GlPushMatrix();
			// Counter 0 gives scale 1.0; from Counter 0.75 onward it stays capped at 1.3.
			float currentScale = 1.0f + Counter*0.4f;
			currentScale = currentScale >= 1.3f ? 1.3f : currentScale;
			// Counter 0 gives 0.25, and the curve passes zero near Counter 1.12. With y=10 and
			// blockBelowY=8, yTrans stays at or above 8 until Counter is about 3.7, roughly 620
			// ms.
			yAnim = -(Counter*Counter)*0.2f + 0.25f; // a simple parabola
			var yTrans = yAnim + y + 0.5f;

			Utils.GlTranslatef(x + 0.5f, yTrans, z + 0.5f);
			Utils.GlScalef(currentScale, currentScale, currentScale);

			mesh.Render(PrimitiveType.LineList);
			Utils.GlPopMatrix();

			return yTrans >= blockBelowY; // terminate the animation if block has fallen down to blockBelowY level or beyond
		}
	}
}
