/*
 * Manages a 32x32 grid of 8x8 chunks, each holding a ChunkMesh, SkyMesh and EntityBatch created
 * together. As a camera observer, Update(Vector3) allocates the camera's chunk at once. It then
 * queues chunks within GAdjChunkDist rings into toAllocate and the next ring out into toFree.
 * Update(BlockPos) queues the edited chunk and any neighbour sharing the edited border into
 * dirtyChunks. Render rebuilds those chunks and calls UpdateChunks. It then draws the sea plane,
 * visible nearby chunks, pigs and sky, and the entity batches last with alpha test. In VeryLow
 * detail with dense surroundings, only the camera chunk and its near-edge neighbours are drawn.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SteinkraftXNA.Framework;
using SteinkraftXNA.Framework.Rendering;
using SteinkraftXNA.Managers;
using SteinkraftXNA.Rendering.Meshes;

namespace SteinkraftXNA.Rendering.Voxelrenderer
{
	/// <summary>
	/// Grid coordinates of a chunk, plus whether the pending work is an entity rebuild rather than
	/// a mesh rebuild. Equals compares only X and Z.
	/// </summary>
	public class ScheduledChunk
	{
		public bool EntityUpdate;
		public int X, Z;

		public ScheduledChunk(int x, int z, bool entityUpdate)
		{
			X = x;
			Z = z;
			EntityUpdate = entityUpdate;
		}

		public bool Equals(ScheduledChunk other)
		{
			return X == other.X && Z == other.Z;
		}
	}

	public class DirtyChunk : ScheduledChunk
	{
		public int Dmx, Dmz;

		public DirtyChunk(int x, int z, int dmx, int dmz, bool entityUpdate) : base(x, z, entityUpdate)
		{
			Dmx = dmx;
			Dmz = dmz;
		}
	}

	public partial class ChunkMeshRenderer : Observer<Vector3>, IVoxelRenderer, IDisposable
	{
		#region Chunk Rendering user defined variables

		public const bool DrawClouds = true;

		#endregion

		#region Variables

		// chunks are statically-sized here
		public const int ChunkXSize = 8;
		public const int ChunkZSize = 8;
		/// <summary>
		/// The world covers 32*8 = 256 blocks along X and Z; chunk indexes outside 0..31 are
		/// skipped by the managing code.
		/// </summary>
		public const int NumChunksXz = 32;
		private const int MaxChunkUpdates = 1;
		/// <summary>
		/// Used as the radius of the density test and as the block distance to a chunk edge in the
		/// reduced render path.
		/// </summary>
		private const int EdgeDist = 2; // distance from the camera that is still not LOD'ed
		private readonly ChunkMesh[,] chunkMeshes = new ChunkMesh[NumChunksXz, NumChunksXz];
		private readonly PerspectiveCamera cam;
		private readonly IList<ScheduledChunk> dirtyChunks = new List<ScheduledChunk>();
		private readonly EntityBatch[,] entityBatches = new EntityBatch[NumChunksXz, NumChunksXz];
		private readonly PigManager pigManager;
		private readonly long startTicks;
		private readonly SkyMesh[,] skyMeshes = new SkyMesh[NumChunksXz, NumChunksXz];
		private readonly Terrain t;
		private readonly long ticksBetweenChunkUpdates;
		private readonly IList<ScheduledChunk> toAllocate = new List<ScheduledChunk>();
		private readonly IList<ScheduledChunk> toFree = new List<ScheduledChunk>();
		private BoundingFrustum frustum;
		private long lastSceneUpdate;
		private int numChangedChunks;
		private Mesh seaPlane;

		#endregion

		public ChunkMeshRenderer(Terrain t, PerspectiveCamera cam, PigManager pigManager)
		{
			this.t = t;
			this.cam = cam;
			this.pigManager = pigManager;
			startTicks = Utils.GetTicks();

			// Detail sets the chunk radius and the interval between chunk updates. For example,
			// Medium gives radius 3, a 7x7 square of chunks, and 500. Any other value throws.
			switch (Globals.VisualDetail)
			{
				case VisualDetailType.VeryLow:
					Globals.GAdjChunkDist = 1;
					ticksBetweenChunkUpdates = 1000;
					break;
				case VisualDetailType.Low:
					Globals.GAdjChunkDist = 2;
					ticksBetweenChunkUpdates = 800;
					break;
				case VisualDetailType.Medium:
					Globals.GAdjChunkDist = 3;
					ticksBetweenChunkUpdates = 500;
					break;
				case VisualDetailType.High:
					Globals.GAdjChunkDist = 5;
					ticksBetweenChunkUpdates = 300;
					break;
				case VisualDetailType.VeryHigh:
					Globals.GAdjChunkDist = 10;
					ticksBetweenChunkUpdates = 50;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}


			// Reset calls Update(cam.Pos), which allocates the camera chunk and queues its
			// surroundings right away.
			cam.AddObserver(this);
			Reset();
			SetupSeaPlane();
		}

		public void Update(BlockPos bposChanged)
		{
			// chunk updates must overlap all neighbour chunks because of how the current vertex lightning looks
			if (bposChanged == null)
			{
				Reset();
				return;
			}
			// Integer division maps a block to its chunk. For example, X=16 gives chunk 2 and,
			// because 16%8 is 0, chunk 1 too. X=23 gives 23%8 = 7, so chunk 3 is added. X=20 marks
			// only chunk 2. A corner block marks up to three chunks, never the diagonal one.
			int cmx = bposChanged.X/ChunkXSize;
			int cmz = bposChanged.Z/ChunkZSize;

			AddDirtyChkNoDups(cmx, cmz);

			if (bposChanged.X%ChunkXSize == 0 && cmx > 0)
				AddDirtyChkNoDups(cmx - 1, cmz);
			else if (bposChanged.X%ChunkXSize == 7 && cmx + 1 < NumChunksXz)
				AddDirtyChkNoDups(cmx + 1, cmz);
			if (bposChanged.Z%ChunkZSize == 0 && cmz > 0)
				AddDirtyChkNoDups(cmx, cmz - 1);
			else if (bposChanged.Z%ChunkZSize == 7 && cmz + 1 < NumChunksXz)
				AddDirtyChkNoDups(cmx, cmz + 1);
		}

		private bool CamInBox(BoundingBox bbox)
		{
			// Inclusive on every face, so a camera exactly on a chunk boundary counts as inside
			// both chunks.
			return cam.Pos.X >= bbox.Min.X && cam.Pos.Y >= bbox.Min.Y && cam.Pos.Z >= bbox.Min.Z &&
			       cam.Pos.X <= bbox.Max.X && cam.Pos.Y <= bbox.Max.Y && cam.Pos.Z <= bbox.Max.Z;
		}

		// this is in 8x8 chunks
		private static bool ChunkIsAdjacent(int chunkX, int chunkZ, int camX, int camZ)
		{
			// A square neighbourhood: with radius 3 and camera chunk (10,10), chunks 7 to 13 on
			// both axes count.
			return chunkX >= camX - Globals.GAdjChunkDist && chunkX <= camX + Globals.GAdjChunkDist
			       && chunkZ >= camZ - Globals.GAdjChunkDist && chunkZ <= camZ + Globals.GAdjChunkDist;
		}

		// cleanup
		private void Reset()
		{
			// Frees every chunk and sets lastSceneUpdate to 0, then rebuilds the camera chunk and
			// re-queues its neighbours through Update(cam.Pos).
			FreeAllChunks();

			lastSceneUpdate = 0;

			Update(cam.Pos);
		}

		private void SetupSeaPlane()
		{
			// Two triangles forming a 768x768 square at y=0, centred on the origin. Texture
			// coordinates come from Utils.Txcrd.
			const int s = 384;
			float[] verts =
			{
				s, 0, s, Utils.Txcrd(112f), Utils.Txcrd(80f),
				s, 0, -s, Utils.Txcrd(112f), Utils.Txcrd(64f),
				-s, 0, -s, Utils.Txcrd(96f), Utils.Txcrd(64f),
				-s, 0, -s, Utils.Txcrd(96f), Utils.Txcrd(64f),
				-s, 0, s, Utils.Txcrd(96f), Utils.Txcrd(80f),
				s, 0, s, Utils.Txcrd(112f), Utils.Txcrd(80f)
			};

			seaPlane = new Mesh(new VertexComponents(true, true, false));
			seaPlane.SetData(verts);
		}

		private bool ChunkAlreadyDirty(int cmx, int cmz, bool entityUpdate)
		{
			// Matching includes the update kind, so one chunk can be queued once for a mesh
			// rebuild and once for an entity rebuild.
			return dirtyChunks.Any(chk => chk.X == cmx && chk.Z == cmz && chk.EntityUpdate == entityUpdate);
		}

		private void FlushChunkUpdates()
		{
			foreach (ScheduledChunk chk in dirtyChunks)
			{
				int x = chk.X;
				int z = chk.Z;
				// Skips entries whose chunk is no longer allocated. The list is still cleared
				// afterwards, so those updates are dropped.
				if (chunkMeshes[x, z] == null || entityBatches[x, z] == null)
					continue;
				if (chk.EntityUpdate)
					entityBatches[x, z].Update();
				else
					chunkMeshes[x, z].Update();
			}
			dirtyChunks.Clear();
		}


		public void Render()
		{
			// Pending rebuilds are flushed first so this frame already shows the edited blocks.
			FlushChunkUpdates();

			Vector3 camPos = cam.Pos;
			int x = (int) camPos.X;
			int y = (int) camPos.Y;
			int z = (int) camPos.Z;

			// For example, a camera at x=37.9 is in block 37 and chunk 4.
			int camChunkMx = x/ChunkXSize;
			int camChunkMz = z/ChunkZSize;

			UpdateChunks(camChunkMx, camChunkMz);

			frustum = cam.CalcFrustum();

			// The full path is skipped only when detail is VeryLow, density within EdgeDist is at
			// least 0.8, and the camera chunk is allocated.
			if (t.CalcDensityAroundPos(x, y, z, EdgeDist) < 0.8f || Globals.VisualDetail != VisualDetailType.VeryLow
			    || chunkMeshes[camChunkMx, camChunkMz] == null)
			{
				// Fog is off only while the sea plane is drawn.
				Utils.DisableFog();
				seaPlane.Render();
				Utils.EnableFog();

				var alphaChunks = new List<ScheduledChunk>();
				alphaChunks.Clear();
				for (int i = 0; i < NumChunksXz; i++)
					for (int j = 0; j < NumChunksXz; j++)
						if (chunkMeshes[i, j] != null && ChunkIsAdjacent(i, j, camChunkMx, camChunkMz))
						{
							BoundingBox chunkBBox = chunkMeshes[i, j].GetBoundingBox();
							BoundingBox skyBBox = skyMeshes[i, j].GetBoundingBox();

							// A chunk is drawn if the camera is inside its box or the box touches
							// the frustum. Its sky mesh, created together with it, gets its own
							// frustum test and is skipped at VeryLow.
							if (CamInBox(chunkBBox) || frustum.Contains(chunkBBox) != ContainmentType.Disjoint)
							{
								if (CamInBox(chunkBBox))
								{
									chunkMeshes[i, j].Render();
									// Drawn chunks are recorded so their entity batches are drawn
									// after all opaque meshes, with alpha test and blending turned
									// on only if at least one chunk was drawn.
									alphaChunks.Add(new ScheduledChunk(i, j, true));

									pigManager.RenderPigsInChk(i, j);
								}
								else
								{
									chunkMeshes[i, j].Render();
									alphaChunks.Add(new ScheduledChunk(i, j, true));

									pigManager.RenderPigsInChk(i, j);
								}

								if (Globals.VisualDetail != VisualDetailType.VeryLow)
									if (frustum.Contains(skyBBox) != ContainmentType.Disjoint)
										skyMeshes[i, j].Render();
							}
						}

				if (alphaChunks.Count != 0)
				{
					Utils.EnableAlphaTest();
					Utils.EnableBlending(); // enable it until all alpha-cutouts are rendered
				}
				foreach (ScheduledChunk coords in alphaChunks)
					entityBatches[coords.X, coords.Z].Render();
				if (alphaChunks.Count != 0)
				{
					Utils.DisableAlphaTest();
					Utils.DisableBlending();
				}
			}
			else
			{
				// walk player so that at the map edges chunks are still loaded; at the map edges case, we want only lods to be rendered
				int chunkMx = x/ChunkXSize;
				int chunkMz = z/ChunkZSize;
				// The condition guarantees this chunk exists. For example, if it spans 32 to 40
				// and x=33, then 33-32 ≤ 2, so chunk 3's mesh is drawn too. Only the camera
				// chunk's entity batch is drawn.
				ChunkMesh chunk = chunkMeshes[chunkMx, chunkMz];
				if (x - chunk.GetMinX() <= EdgeDist)
					TryToRenderChunk(chunkMx - 1, chunkMz);
				if (chunk.GetMaxX() - x <= EdgeDist)
					TryToRenderChunk(chunkMx + 1, chunkMz);
				if (z - chunk.GetMinZ() <= EdgeDist)
					TryToRenderChunk(chunkMx, chunkMz - 1);
				if (chunk.GetMaxZ() - z <= EdgeDist)
					TryToRenderChunk(chunkMx, chunkMz + 1);

				chunk.Render();
				entityBatches[chunkMx, chunkMz].Render();
			}
		}

		#region Chunk management

		public override void Update(Vector3 newCamPos)
		{
			// A camera outside the grid changes nothing, including any allocation.
			int mx = (int) newCamPos.X/ChunkXSize;
			int mz = (int) newCamPos.Z/ChunkZSize;

			if (mx < 0 || mz < 0 || mx >= NumChunksXz || mz >= NumChunksXz)
			{
				return;
			}

			if (chunkMeshes[mx, mz] == null)
				AllocateChunk(mx, mz);

			// For ring k, the first loop covers columns mx-k and mx+k over the full z range. The
			// second covers rows mz-k and mz+k over the inner x range, so each of the ring's 8k
			// cells is visited once. For example, with radius 2, rings 1 and 2 (the 5x5 square)
			// allocate and ring 3's 24 cells are freed.
			for (int k = 1; k <= Globals.GAdjChunkDist + 1; k++)
			{
				for (int i = mx - k; i <= mx + k; i += 2*k)
					for (int j = mz - k; j <= mz + k; j++)
						ManageChunk(i, j, k);
				for (int i = mz - k; i <= mz + k; i += 2*k)
					for (int j = mx - (k - 1); j <= mx + (k - 1); j++)
						ManageChunk(j, i, k);
			}
		}

		private void AllocateChunk(int x, int z)
		{
			// Chunk 3, for example, gets bounds 24 to 32. All three per-chunk objects share these
			// bounds.
			int minX = x*ChunkXSize;
			int maxX = (x + 1)*ChunkXSize;
			int minZ = z*ChunkZSize;
			int maxZ = (z + 1)*ChunkZSize;

			chunkMeshes[x, z] = new ChunkMesh(t, minX, maxX, minZ, maxZ);

			skyMeshes[x, z] = new SkyMesh(minX, maxX, minZ, maxZ);

			entityBatches[x, z] = new EntityBatch(t, minX, maxX, minZ, maxZ);
		}

		private void TryToRenderChunk(int x, int z)
		{
			// to reduce the amount of code
			if (x >= 0 && z >= 0 && x < NumChunksXz && z < NumChunksXz && chunkMeshes[x, z] != null)
				chunkMeshes[x, z].Render();
		}

		private void AllocateIfNeeded(int x, int z)
		{
			// This only queues the chunk; chunkMeshes is unchanged here, so calls made before the
			// queue is handled can queue the same chunk again.
			if (chunkMeshes[x, z] == null)
				toAllocate.Add(new ScheduledChunk(x, z, false)); // false because chunk is not going to be overwritten
		}

		private void FreeIfNeeded(int x, int z)
		{
			if (chunkMeshes[x, z] != null)
				toFree.Add(new ScheduledChunk(x, z, false));
		}

		// this is called to determine if a chunk should be freed or allocated for a given camera movement
		private void ManageChunk(int x, int z, int k)
		{
			if (x < 0 || z < 0 || x >= NumChunksXz || z >= NumChunksXz)
				return; // dont manage chunks that are outside the world

			if (k <= Globals.GAdjChunkDist)
				AllocateIfNeeded(x, z);
			else
				FreeIfNeeded(x, z);
		}

		private void AddDirtyChkNoDups(int cmx, int cmz)
		{
			// The update kind is read from the terrain when the call is made, not stored with the
			// edit.
			bool isEntityUpdate = t.IsEntityUpdate();
			if (!ChunkAlreadyDirty(cmx, cmz, isEntityUpdate))
				dirtyChunks.Add(new ScheduledChunk(cmx, cmz, isEntityUpdate));
		}

		#endregion
	}
}
