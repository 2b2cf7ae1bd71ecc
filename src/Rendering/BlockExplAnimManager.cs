/*
 * Keeps the active block explosion animations and gives each new one its position-plus-texture
 * vertex layout. Render advances and draws every animation, then disposes and removes those whose
 * Render returns false.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using SteinkraftXNA.Framework;
using SteinkraftXNA.Framework.Rendering;

namespace SteinkraftXNA.Rendering
{
	public class BlockExplAnimManager : Mesh
	{
		public const long BlockExplDur = 2000;
		public const int NumParticles = 400;
		public const float PointSize = 24.0f;

		private readonly List<BlockExplAnim> anims = new List<BlockExplAnim>();

		public BlockExplAnimManager() : base (new VertexComponents(true, true, false))
		{
		}

		public void AddBlockExplAnim(int x, int y, int z, int texId, int blockBelowY)
		{
			var anim = new BlockExplAnim(x, y, z, texId, blockBelowY, Comps);
			anims.Add(anim);
		}

		public override void Render()
		{
			// Iterates backwards so RemoveAt does not skip the next animation.
			for (int i = anims.Count - 1; i >= 0; i--)
			{
				BlockExplAnim anim = anims[i];
				anim.Update();
				if (!anim.Render())
				{
					anim.Dispose();
					anims.RemoveAt(i);
				}
			}
		}
	}
}
