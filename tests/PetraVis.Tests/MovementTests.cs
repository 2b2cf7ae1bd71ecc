/*
 * Checks player movement by feeding keyboard frames to flat worlds. The last test instead drives
 * Movement on a Terrain built directly, without the fixture's game. Each world starts by letting
 * the player fall to the floor, whose top lies at y 1, so the eye rests between 2 and 3.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SteinkraftXNA;
using SteinkraftXNA.Framework;
using SteinkraftXNA.States;
using Xunit;

namespace PetraVis.Tests
{
    [Collection("Game")]
    public class MovementTests
    {
        private readonly GameFixture f;

        public MovementTests(GameFixture f)
        {
            this.f = f;
        }

        [Fact]
        public void PlayerFallsWalksIntoWallsJumpsAndFlies()
        {
            f.Run(() =>
            {
                var scene = f.NewWorld(TerrainSource.Flat);
                Terrain t = GameFixture.TerrainOf(scene);
                PerspectiveCamera cam = scene.GetCamera();

                GameFixture.Keys(scene, 300);
                Assert.InRange(cam.Pos.Y, 2f, 3f);
                float ground = cam.Pos.Y;

                GameFixture.Keys(scene, 1, Keys.Space);
                GameFixture.Keys(scene, 5);
                Assert.True(cam.Pos.Y > ground + 0.1f);
                GameFixture.Keys(scene, 300);
                Assert.InRange(cam.Pos.Y, 2f, 3f);

                // A wall three blocks high at z 131 stands in the walking path along +Z.
                for (int y = 1; y <= 3; y++)
                    t.Set(128, y, 131, 1);
                GameFixture.Keys(scene, 200, Keys.W);
                // Walking forward for 200 frames must end before the wall, between 129.5 and 131.
                Assert.InRange(cam.Pos.Z, 129.5f, 131f);
                GameFixture.Keys(scene, 50, Keys.S);
                Assert.True(cam.Pos.Z < 129.5f);

                // Raised to y 10 with F pressed once, the player flies and stays at that height
                // for 100 frames.
                cam.Pos.Y = 10f;
                GameFixture.Keys(scene, 1, Keys.F);
                GameFixture.Keys(scene, 100);
                Assert.Equal(10f, cam.Pos.Y);
                // F held for two frames ends flying once
                GameFixture.Keys(scene, 2, Keys.F);
                GameFixture.Keys(scene, 100);
                Assert.True(cam.Pos.Y < 10f);
            });
        }

        [Fact]
        public void WalkingIntoALadderClimbsIt()
        {
            f.Run(() =>
            {
                var scene = f.NewWorld(TerrainSource.Flat);
                Terrain t = GameFixture.TerrainOf(scene);
                PerspectiveCamera cam = scene.GetCamera();
                // Each block of the wall carries a ladder on its Back face.
                for (int y = 1; y <= 3; y++)
                {
                    t.Set(128, y, 131, 1);
                    t.AddEntity(new Entity(128, y, 131, EntityType.Ladder, CubeFace.Back));
                }
                GameFixture.Keys(scene, 300);
                float ground = cam.Pos.Y;

                GameFixture.Keys(scene, 90, Keys.W);
                // Walking into the ladder for 90 frames should raise the eye more than 1.2 above
                // the ground without passing z 131.
                Assert.True(cam.Pos.Y > ground + 1.2f);
                Assert.True(cam.Pos.Z < 131f);
            });
        }

        [Fact]
        public void CollisionKeepsTheMovementAlongAWall()
        {
            Globals.VisualDetail = VisualDetailType.Medium;
            var t = new Terrain(TerrainSource.Flat, 1);
            for (int x = 120; x < 136; x++)
                for (int y = 1; y <= 3; y++)
                    t.QSet(x, y, 131, 1);
            var dir = new Vector3(1f, 0f, 1f);
            dir.Normalize();
            // The camera faces diagonally between +X and +Z, half a block before a wall that spans
            // x 120 to 135 at z 131.
            var cam = new PerspectiveCamera(new Vector3(128.5f, 2.4f, 130.5f), dir, Vector3.Up, 1.2f, 800f / 480f);
            var mvmt = new Movement(cam, t, false);

            for (int i = 0; i < 40; i++)
                mvmt.MoveForward(240);

            // The X part of each step is kept while the Z part is stopped at the wall, so x moves
            // past 129.5 and z stays between 130.5 and 131.
            Assert.True(cam.Pos.X > 129.5f);
            Assert.InRange(cam.Pos.Z, 130.5f, 131f);
        }
    }
}
