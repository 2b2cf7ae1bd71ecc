/*
 * Draws the voxel landscape, block-break animations and a translucent highlight on the picked
 * block face, and sets the fog for the chosen detail level. As a terrain observer, it forwards
 * each changed block position to a ChunkMeshRenderer. UpdateSelectedBlock casts a pick ray through
 * a screen point against triangles built from the visible faces of nearby blocks. It stores the
 * hit point and derives the selected block and face from it. GetSelectedBlock, GetSelectedFace and
 * the highlight all read that stored state, so the selection has to be updated before it is drawn
 * or queried.
 */
namespace SteinkraftXNA.Rendering
{
	using System;
	using System.Collections.Generic;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using SteinkraftXNA.Framework;
	using SteinkraftXNA.Framework.Math;
	using SteinkraftXNA.Managers;
	using SteinkraftXNA.Rendering.Meshes;
	using SteinkraftXNA.Rendering.Voxelrenderer;
	using SteinkraftXNA.Framework.Rendering;

	public class LandscapeRenderer : Observer<BlockPos>, IDisposable
	{
		public const bool UseChunks = true;
		const float HlightFaceOffset = 0.01f;
		readonly PerspectiveCamera cam;
		readonly Terrain terrain;
		BlockExplAnimManager explAnimMgr;
		BlockMesh highlightBlock;
		/// <summary>
		/// This is the last ray hit point: its integer parts give the selected block and its
		/// fractional parts give the face. It is kept after a miss, but the highlight checks
		/// selectedBlock first.
		/// </summary>
		Vector3 isect;
		BlockPos selectedBlock;
		CubeFace selectedFace;
		IVoxelRenderer voxelRenderer;

		public LandscapeRenderer(Terrain terrain, PerspectiveCamera cam, PigManager pigManager)
		{
			this.cam = cam;
			this.terrain = terrain;
			voxelRenderer = new ChunkMeshRenderer(terrain, cam, pigManager);
			highlightBlock = new BlockMesh(0.25f);
			explAnimMgr = new BlockExplAnimManager();
			SetupFog();
		}

		public void Dispose()
		{
			Utils.SafeDispose(ref voxelRenderer);
			Utils.SafeDispose(ref highlightBlock);
			Utils.SafeDispose(ref explAnimMgr);
		}

		public override void Update(BlockPos bposChanged)
		{
			voxelRenderer.Update(bposChanged);
		}

		public void Render(bool highlightSelBlock)
		{
			voxelRenderer.Render();
			explAnimMgr.Render();
			if (highlightSelBlock)
			{
				HighlightSelectedBlock();
			}
		}

		public BlockPos GetSelectedBlock()
		{
			return selectedBlock;
		}

		public CubeFace GetSelectedFace()
		{
			return selectedFace;
		}

		public void AddExplAt(int x, int y, int z, int texId, int blockBelowY)
		{
			explAnimMgr.AddBlockExplAnim(x, y, z, texId, blockBelowY);
		}

		public void UpdateSelectedBlock(List<BlockPos> blocksNearCam, int x, int y)
		{
			Ray ray = cam.GetPickRay(x, y);
			List<float[]> triangles = GenTrianglesOfBlocksAtPositions(blocksNearCam);
			// Only faces reported visible contribute triangles, so faces hidden between solid
			// neighbours cannot be hit.
			if (Intersector.IntersectRayTriangles(ray, triangles, ref isect))
			{
				selectedFace = DetermineSelectedFace();
				// Casting truncates each coordinate, e.g. a hit at (5.03, 7.4, 2.6) selects block
				// (5, 7, 2).
				selectedBlock = new BlockPos((int)isect.X, (int)isect.Y, (int)isect.Z);
			}
			else
			{
				// A miss clears the selection, which turns off the highlight and makes dig or put
				// do nothing.
				selectedBlock = null;
			}
		}

		void HighlightSelectedBlock()
		{
			if (selectedBlock != null)
			{
				Utils.GlPushMatrix();
				Utils.GlTranslatef((int)isect.X, (int)isect.Y, (int)isect.Z);
				HighlightFace(selectedFace);
				Utils.GlPopMatrix();
			}
		}
		
		List<float[]> GenTrianglesOfBlocksAtPositions(IEnumerable<BlockPos> blocksNearCam)
		{
			var triangles = new List<float[]>();
			foreach (var blockPos in blocksNearCam)
			{
				int x = blockPos.X, y = blockPos.Y, z = blockPos.Z;
				VisibleFaces vizFaces = terrain.DetermineVisibleFaces(x, y, z);
				float[] tris = CubeVertices.GenTrianglesOfBlockAtPos(x, y, z, vizFaces);
				triangles.Add(tris);
			}
			return triangles;
		}

		void HighlightFace(CubeFace visFace)
		{
			Utils.DisableTexturing();
			Utils.EnableBlending();
			// Alpha is set on the shared BasicEffect, so it is restored to 1 afterwards.
			MainGame.GetInstance().BasicEffect.Alpha = 0.5f;
			switch (visFace)
			{
					// Each face is drawn as six vertices of the highlight mesh, starting at the
					// offset in its case. It is shifted 0.01 outward so it does not share a plane
					// with the block face it covers.
					case CubeFace.Back:
						Utils.GlTranslatef(0f, 0f, -HlightFaceOffset);
						highlightBlock.Render(6, 6);
						break;
					case CubeFace.Bottom:
						Utils.GlTranslatef(0f, -HlightFaceOffset, 0f);
						highlightBlock.Render(24, 6);
						break;
					case CubeFace.Front:
						Utils.GlTranslatef(0f, 0f, HlightFaceOffset);
						highlightBlock.Render(0, 6);
						break;
					case CubeFace.Left:
						Utils.GlTranslatef(-HlightFaceOffset, 0f, 0f);
						highlightBlock.Render(12, 6);
						break;
					case CubeFace.Right:
						Utils.GlTranslatef(HlightFaceOffset, 0f, 0f);
						highlightBlock.Render(18, 6);
						break;
					case CubeFace.Top:
						Utils.GlTranslatef(0f, HlightFaceOffset, 0f);
						highlightBlock.Render(30, 6);
						break;
			}
			MainGame.GetInstance().BasicEffect.Alpha = 1f;
			Utils.DisableBlending();
			Utils.EnableTexturing();
		}

		CubeFace DetermineSelectedFace()
		{
			float fracX = isect.X - (int) isect.X;
			float fracY = isect.Y - (int) isect.Y;
			float fracZ = isect.Z - (int) isect.Z;
			// Faces are tested in X, Y, Z order, so near an edge the X face wins. For example, a
			// hit at (5.03, 7.95, 2.5) gives Left, not Top. A point with no fraction within 0.1 of
			// a boundary yields None.
			if (fracX < 0.1f)
			{
				return CubeFace.Left;
			}
			if (fracX >= 0.9f)
			{
				return CubeFace.Right;
			}
			if (fracY < 0.1f)
			{
				return CubeFace.Bottom;
			}
			if (fracY >= 0.9f)
			{
				return CubeFace.Top;
			}
			if (fracZ < 0.1f)
			{
				return CubeFace.Back;
			}
			return fracZ >= 0.9f ? CubeFace.Front : CubeFace.None;
		}

		static void SetupFog()
		{
			float[] background = { 0.8f, 0.8f, 0.9f };
			float fogStart;
			float fogEnd;
			// The fog range grows with detail, e.g. Medium fades between 10 and 20 units. Any
			// level above High uses 60 to 80.
			if (Globals.VisualDetail == VisualDetailType.VeryLow)
			{
				fogStart = 2f;
				fogEnd = 10f;
			}
			else if (Globals.VisualDetail == VisualDetailType.Low)
			{
				fogStart = 5f;
				fogEnd = 15f;
			}
			else if (Globals.VisualDetail == VisualDetailType.Medium)
			{
				fogStart = 10f;
				fogEnd = 20f;
			}
			else if (Globals.VisualDetail == VisualDetailType.High)
			{
				fogStart = 20f;
				fogEnd = 40f;
			}
			else
			{
				fogStart = 60f;
				fogEnd = 80f;
			}
			var effect = MainGame.GetInstance().BasicEffect;
			effect.FogColor = new Vector3(background[0], background[1], background[2]);
			effect.FogStart = fogStart;
			effect.FogEnd = fogEnd;
			Utils.EnableFog();
		}
	}
}
