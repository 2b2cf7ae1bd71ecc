/*
 * Defines a disposable renderer contract: Update receives the position of a changed block, Render
 * draws.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using SteinkraftXNA.Framework;
using SteinkraftXNA.Framework.Rendering;

namespace SteinkraftXNA.Rendering.Voxelrenderer
{
	public interface IVoxelRenderer : IDisposable
	{
		void Update(BlockPos bposChanged);
		void Render();
	}
}
