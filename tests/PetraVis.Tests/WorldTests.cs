/*
 * xUnit tests that check three things: chunk meshes are built and freed as the camera moves,
 * edited blocks are remeshed, and each terrain generator produces the expected blocks. They read
 * private renderer state by field name through GameFixture.Field, so renaming those fields breaks
 * the tests rather than the build. The world tests run their bodies inside f.Run on a world from
 * f.NewWorld.
 */
using System.Collections.Generic;
using System.Linq;
using SteinkraftXNA;
using SteinkraftXNA.Framework;
using SteinkraftXNA.Framework.Math;
using SteinkraftXNA.Rendering.Meshes;
using SteinkraftXNA.Rendering.Voxelrenderer;
using Xunit;

namespace PetraVis.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection share one GameFixture instance and never run in parallel
    /// with each other.
    /// </summary>
    [Collection("Game")]
    public class WorldTests
    {
        private readonly GameFixture f;

        public WorldTests(GameFixture f)
        {
            this.f = f;
        }

        /// <summary>
        /// Returns the grid indices of every non-null mesh, scanning i in the outer loop, so the
        /// order is row-major and exact-sequence asserts depend on it.
        /// </summary>
        private static List<int[]> Allocated(ChunkMesh[,] chunks)
        {
            var list = new List<int[]>();
            for (int i = 0; i < ChunkMeshRenderer.NumChunksXz; i++)
                for (int j = 0; j < ChunkMeshRenderer.NumChunksXz; j++)
                    if (chunks[i, j] != null)
                        list.Add(new[] { i, j });
            return list;
        }

        [Fact]
        public void ChunksAroundThePlayerAreBuiltNearestFirstAndFreedWhenLeftBehind()
        {
            f.Run(() =>
            {
                // very low detail: the chunks next to the player's, one built a second
                var scene = f.NewWorld(TerrainSource.Flat);
                object renderer = GameFixture.Field<object>(scene.GetRenderer(), "voxelRenderer");
                var chunks = GameFixture.Field<ChunkMesh[,]>(renderer, "chunkMeshes");
                var toAllocate = GameFixture.Field<IList<ScheduledChunk>>(renderer, "toAllocate");
                Assert.Single(Allocated(chunks));
                Assert.NotNull(chunks[16, 16]);

                // One draw adds a single neighbour within one chunk of (16, 16), and the second
                // draw adds none.
                scene.Draw(16);
                List<int[]> built = Allocated(chunks);
                Assert.Equal(2, built.Count);
                Assert.All(built, c => Assert.True(System.Math.Abs(c[0] - 16) <= 1 && System.Math.Abs(c[1] - 16) <= 1));
                scene.Draw(16);
                Assert.Equal(2, Allocated(chunks).Count);

                // flying east a chunk at a time leaves the first chunks behind
                PerspectiveCamera cam = scene.GetCamera();
                // The player's chunk index goes from 16 to 19 over three 8-unit moves along X, so
                // X maps to the first grid index.
                for (int i = 0; i < 3; i++)
                {
                    cam.Pos.X += 8;
                    scene.Draw(16);
                    scene.Draw(16);
                }
                Assert.Equal(new[] { new[] { 18, 16 }, new[] { 19, 16 } }, Allocated(chunks));
                // the neighbours not yet built, each queued once
                Assert.Equal(7, toAllocate.Count);

                // the clouds lie inside the box their chunk is culled by
                SkyMesh sky = GameFixture.Field<SkyMesh[,]>(renderer, "skyMeshes")[19, 16];
                // Each cloud height plus 32 must fall inside the Y range of the sky mesh's
                // bounding box, or the clouds would be culled while visible.
                foreach (int h in GameFixture.Field<int[]>(sky, "cloudHeights"))
                    Assert.InRange(32f + h, sky.GetBoundingBox().Min.Y, sky.GetBoundingBox().Max.Y);

                // a full reset of the terrain builds the player's chunk anew and frees the others
                ChunkMesh old = chunks[19, 16];
                ((ChunkMeshRenderer) renderer).Update((BlockPos) null);
                Assert.Equal(new[] { new[] { 19, 16 } }, Allocated(chunks));
                Assert.NotSame(old, chunks[19, 16]);
            });
        }

        [Fact]
        public void ChangedBlocksAreRebuiltWhileAChunkBesideThemIsNotBuilt()
        {
            f.Run(() =>
            {
                var scene = f.NewWorld(TerrainSource.Flat);
                Terrain t = GameFixture.TerrainOf(scene);
                var chunks = GameFixture.Field<ChunkMesh[,]>(
                    GameFixture.Field<object>(scene.GetRenderer(), "voxelRenderer"), "chunkMeshes");
                scene.Draw(16);
                Assert.NotNull(chunks[15, 15]);
                Assert.Null(chunks[15, 16]);
                // The vertex count is read before the edits so that growth can be measured
                // afterwards.
                int before = GameFixture.Field<int>(chunks[15, 15], "VertexCount");

                // the first block is on the edge to the chunk (15, 16), which is not built yet
                t.Set(128, 1, 130, 1);
                // This second block lies fully inside chunk (15, 15).
                t.Set(122, 1, 122, 1);
                scene.Draw(16);
                // The mesh must be rebuilt even though its neighbour (15, 16) is still null.
                Assert.True(GameFixture.Field<int>(chunks[15, 15], "VertexCount") > before);
            });
        }

        [Fact]
        public void EachTerrainKindBuildsWhatItsGeneratorDescribes()
        {
            // VisualDetail is global state, so it is set before any terrain is built here.
            Globals.VisualDetail = VisualDetailType.Medium;

            var flat = new Terrain(TerrainSource.Flat, 1);
            // The odd strides of 17 and 13 sample the map sparsely, without a full scan.
            for (int x = 0; x < Terrain.MaxX; x += 17)
                for (int z = 0; z < Terrain.MaxZ; z += 13)
                {
                    Assert.Equal(1, flat.Get(x, 0, z));
                    Assert.Equal(0, flat.Get(x, 1, z));
                }

            // The same seed must give identical bytes and a different seed different bytes, and
            // the data must hold both solid and empty blocks.
            byte[] perlin = new Terrain(TerrainSource.Perlin, 7).GetDataPtr();
            Assert.Equal(perlin, new Terrain(TerrainSource.Perlin, 7).GetDataPtr());
            Assert.NotEqual(perlin, new Terrain(TerrainSource.Perlin, 8).GetDataPtr());
            Assert.Contains(perlin, b => b != 0);
            Assert.Contains((byte) 0, perlin);

            var sphere = new Terrain(TerrainSource.Sphere, 1);
            Assert.NotEqual(0, sphere.Get(128, 8, 135));
            Assert.Equal(0, sphere.Get(128, 8, 128));
            Assert.Equal(1, sphere.Get(0, 0, 0));

            var pyramid = new Terrain(TerrainSource.Pyramid, 1);
            Assert.Equal(1, pyramid.Get(135, 7, 135));
            Assert.Equal(0, pyramid.Get(135, 8, 135));
            Assert.Equal(0, pyramid.Get(100, 1, 100));

            // the file source reads the default terrain file
            flat.QSet(3, 5, 3, 9);
            flat.SaveTerrainToFile();
            Assert.Equal(9, new Terrain(TerrainSource.File, 1).Get(3, 5, 3));

            // the noise runs on across the lattice lines left of the origin
            Assert.Equal(Noise.CalcNoise(-1.001f, 0.5f, 7), Noise.CalcNoise(-0.999f, 0.5f, 7), 2);

            var random = new Terrain(TerrainSource.Random, 1);
            for (int x = 0; x < Terrain.MaxX; x += 31)
            {
                // At height 7 the random terrain holds a block between 1 and 64, and at height 12
                // it is always empty.
                Assert.InRange(random.Get(x, 7, x), 1, 64);
                Assert.Equal(0, random.Get(x, 12, x));
            }
        }
    }
}
