/*
 * Manages the per-chunk meshes. Chunks queued for freeing are disposed unless they are adjacent to
 * the camera's chunk again. The allocation queue is then filtered and cleared of duplicates, and
 * only a limited number of chunks are allocated per time interval, so building new meshes is
 * spread over several frames.
 */
using System;
using System.Collections.Generic;
using SteinkraftXNA.Framework;

namespace SteinkraftXNA.Rendering.Voxelrenderer
{
	public partial class ChunkMeshRenderer
	{
		public void Dispose()
		{
			FreeAllChunks();
			Utils.SafeDispose(ref seaPlane);
		}

		#region Chunk management

		// frees the chunks left behind and allocates the queued ones, a few at a time
		private void UpdateChunks(int camChunkMx, int camChunkMz)
		{
			foreach (ScheduledChunk chk in toFree)
				if (!ChunkIsAdjacent(chk.X, chk.Z, camChunkMx, camChunkMz))
					FreeChunk(chk.X, chk.Z);
			toFree.Clear();

			KeepApplying(toAllocate, chk => ChunkIsAdjacent(chk.X, chk.Z, camChunkMx, camChunkMz)
			                                && chunkMeshes[chk.X, chk.Z] == null);

			long ticks = Utils.GetTicks();
			// numChangedChunks counts allocations since the last reset and keeps its value across
			// calls, so the MaxChunkUpdates budget applies to each interval of
			// ticksBetweenChunkUpdates, not to each call.
			if (ticks - lastSceneUpdate >= ticksBetweenChunkUpdates)
			{
				lastSceneUpdate = ticks;
				numChangedChunks = 0;
			}
			while (numChangedChunks < MaxChunkUpdates && toAllocate.Count != 0)
			{
				ScheduledChunk chk = toAllocate[0];
				toAllocate.RemoveAt(0);
				AllocateChunk(chk.X, chk.Z);
				numChangedChunks++;
			}
		}

		private void FreeChunk(int x, int z)
		{
			Utils.SafeDispose(ref chunkMeshes[x, z]);
			Utils.SafeDispose(ref skyMeshes[x, z]);
			Utils.SafeDispose(ref entityBatches[x, z]);
		}

		private void FreeAllChunks()
		{
			for (int i = 0; i < NumChunksXz; i++)
				for (int j = 0; j < NumChunksXz; j++)
					FreeChunk(i, j);
		}

		// drops the entries that no longer apply and keeps each chunk once, in the order queued
		private static void KeepApplying(IList<ScheduledChunk> queue, Func<ScheduledChunk, bool> applies)
		{
			if (queue.Count == 0)
				return;
			var queued = new bool[NumChunksXz, NumChunksXz];
			var kept = new List<ScheduledChunk>();
			foreach (ScheduledChunk chk in queue)
			{
				// The duplicate check comes first, so applies is not called again for a chunk
				// already kept; for the queue A, B, A where B is no longer adjacent, only the
				// first A stays.
				if (queued[chk.X, chk.Z] || !applies(chk))
					continue;
				queued[chk.X, chk.Z] = true;
				kept.Add(chk);
			}
			queue.Clear();
			foreach (ScheduledChunk chk in kept)
				queue.Add(chk);
		}

		#endregion
	}
}
