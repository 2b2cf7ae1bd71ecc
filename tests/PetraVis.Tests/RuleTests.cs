/*
 * Tests terrain rules, value equality and ray picking directly on Terrain, Sprite, TexCoordRect
 * and Intersector, without driving the fixture's game. VisualDetail is set before each Terrain is
 * built.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using SteinkraftXNA;
using SteinkraftXNA.Framework.Math;
using SteinkraftXNA.Framework.Rendering;
using SteinkraftXNA.Rendering.Meshes;
using Xunit;

namespace PetraVis.Tests
{
    [Collection("Game")]
    public class RuleTests
    {
        [Fact]
        public void DoorsAndInvisibleBlocksDecideWhatIsEmpty()
        {
            Globals.VisualDetail = VisualDetailType.Medium;
            var t = new Terrain(TerrainSource.Empty, 1);
            Assert.True(t.IsEmptyPos(-1, 0, 0));
            Assert.True(t.IsEmptyPos(0, Terrain.MaxY, 0));

            t.QSet(6, 1, 6, Terrain.InvisSolid);
            Assert.False(t.IsEmptyPos(6, 1, 6));

            t.QSet(5, 1, 5, Terrain.InvisDoor);
            t.QSet(5, 2, 5, Terrain.InvisDoor);
            t.AddEntity(new Entity(5, 1, 5, EntityType.DoorX, CubeFace.Top));
            // The InvisDoor block above a closed DoorX is not empty; once the entity at the bottom
            // is an open door, both blocks are empty.
            Assert.False(t.IsEmptyPos(5, 2, 5));
            t.RemoveEntityAt(5, 1, 5);
            t.AddEntity(new Entity(5, 1, 5, EntityType.DoorXOpen, CubeFace.Top));
            Assert.True(t.IsEmptyPos(5, 1, 5));
            Assert.True(t.IsEmptyPos(5, 2, 5));
        }

        [Fact]
        public void EachBlockFaceHoldsOneEntityAndRemovalTakesTheFaceOrAny()
        {
            Globals.VisualDetail = VisualDetailType.Medium;
            var t = new Terrain(TerrainSource.Empty, 1);
            Assert.True(t.AddEntity(new Entity(8, 1, 8, EntityType.Ladder, CubeFace.Left)));
            // A second entity on the same face is refused, while a different face of the same
            // block is free.
            Assert.False(t.AddEntity(new Entity(8, 1, 8, EntityType.Torch, CubeFace.Left)));
            Assert.True(t.AddEntity(new Entity(8, 1, 8, EntityType.Torch, CubeFace.Right)));
            Assert.Equal(2, t.GetEntitiesAtPos(8, 1, 8).Count);
            Assert.Equal(CubeFace.Right, t.GetEntitiesAtPos(8, 1, 8, EntityType.Torch).Single().Cface);

            // Removing by face leaves the other entity; CubeFace.Any removes what remains.
            t.RemoveEntityAt(8, 1, 8, CubeFace.Left);
            Assert.Equal(EntityType.Torch, t.GetEntitiesAtPos(8, 1, 8).Single().Type);
            t.RemoveEntityAt(8, 1, 8, CubeFace.Any);
            Assert.False(t.HasEntities());
        }

        [Fact]
        public void ATorchLightsOnlyTheSideOfTheBlockItHangsOn()
        {
            Globals.VisualDetail = VisualDetailType.Medium;
            var t = new Terrain(TerrainSource.Empty, 1);
            t.AddEntity(new Entity(20, 1, 20, EntityType.Torch, CubeFace.Left));
            // Light from the torch on the Left face of block x 20 reaches x 19.5 at distance 0.5,
            // but x 21, only 1 from x 20 on the other side, gets 256.
            Assert.Equal(0.5f, t.DistToNearestLight(19.5f, 1f, 20f));
            Assert.Equal(256f, t.DistToNearestLight(21f, 1f, 20f));
        }

        [Fact]
        public void SpritesAndTexCoordRectsCompareByValueAndWithNull()
        {
            Assert.True(new Sprite(1, 2, 3, 4, 0f, 0.25f, 0.5f, 1f) == new Sprite(1, 2, 3, 4, 0f, 0.25f, 0.5f, 1f));
            Assert.True(new Sprite() != new Sprite(1, 2, 3, 4, 0f, 0.25f, 0.5f, 1f));
            // Comparing with null gives false for == and true for !=, and throws no exception.
            Assert.False(new Sprite() == null);
            Assert.True(new TexCoordRect(0f, 1f, 0f, 1f) == new TexCoordRect(0f, 1f, 0f, 1f));
            Assert.True(new TexCoordRect() != null);
        }

        [Fact]
        public void PickingFindsTheNearestFaceAlongTheRay()
        {
            var all = new VisibleFaces(true, true, true, true, true, true);
            var blocks = new List<float[]>
            {
                CubeVertices.GenTrianglesOfBlockAtPos(0, 0, 3, all),
                CubeVertices.GenTrianglesOfBlockAtPos(0, 0, 0, all)
            };
            var isect = new Vector3();

            // The blocks lie at z 0 and z 3; from z -5 along +Z the ray first meets the block at z
            // 0, at its face z 0.
            Assert.True(Intersector.IntersectRayTriangles(new Ray(new Vector3(0.5f, 0.5f, -5f), Vector3.Backward), blocks, ref isect));
            Assert.Equal(0f, isect.Z, 3);
            Assert.True(Intersector.IntersectRayTriangles(new Ray(new Vector3(0.5f, 0.5f, 9f), Vector3.Forward), blocks, ref isect));
            // From z 9 along -Z the nearer block is the one at z 3, and the hit is expected at z
            // 3.99, to 3 decimals.
            Assert.Equal(3.99f, isect.Z, 3);
            // At x 5, y 5 the ray passes both blocks.
            Assert.False(Intersector.IntersectRayTriangles(new Ray(new Vector3(5f, 5f, -5f), Vector3.Backward), blocks, ref isect));
        }
    }
}
