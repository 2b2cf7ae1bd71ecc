/*
 * Plays in flat worlds through the scene calls the game uses: overlay touches, aimed clicks that
 * put blocks and entities, TNT blasts, a pig's movement and pausing. Put selects a texture, aims
 * from Eye and right-clicks, so each placement goes through picking. The TNT test sleeps in real
 * time between frames, because the blasts it expects come after about a second.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SteinkraftXNA;
using SteinkraftXNA.Managers;
using SteinkraftXNA.States;
using Xunit;

namespace PetraVis.Tests
{
    [Collection("Game")]
    public class PlayTests
    {
        // looking straight ahead at the wall at z = 131, or down at the floor's top at z = 130
        private static readonly Vector3 Eye = new Vector3(128.5f, 2.5f, 128.5f);
        private static readonly Vector3 Ahead = Vector3.Backward;
        /// <summary>
        /// From Eye at y 2.5, Down drops 1 for every 1.5 along z, so it reaches the floor's top at
        /// y 1 at z 128.5 + 2.25 = 130.75, inside block z 130.
        /// </summary>
        private static readonly Vector3 Down = new Vector3(0f, -1f, 1.5f);
        /// <summary>
        /// Up rises 0.5 to y 3 by z 129.25, so it meets the underside of a block at (128, 3, 129).
        /// </summary>
        private static readonly Vector3 Up = new Vector3(0f, 1f, 1.5f);
        private readonly GameFixture f;

        public PlayTests(GameFixture f)
        {
            this.f = f;
        }

        private static void Put(LandscapeScene scene, int texture, Vector3 dir)
        {
            scene.SelectedTexture = (byte) texture;
            GameFixture.Aim(scene, Eye, dir);
            GameFixture.Click(scene, false);
        }

        [Fact]
        public void OverlayPicksABlockOrAnEntity()
        {
            f.Run(() =>
            {
                var scene = f.NewWorld(TerrainSource.Flat);
                scene.ProcessKeyboardInput(new KeyboardState(Keys.Enter), 16);
                Assert.True(scene.TexSelOverlayActive);

                // row 5, column 6 of the 8 x 8 blocks in the middle of the screen (y from the bottom)
                scene.ProcessNoTouch();
                // This is x 550, y 150, and the expected texture is 5 * 8 + 6 = 46.
                scene.ProcessTouch(160 + 6 * 60 + 30, 480 - (5 * 60 + 30), 16);
                Assert.Equal(46, scene.SelectedTexture);
                scene.ProcessNoTouch();
                Assert.False(scene.TexSelOverlayActive);

                // the third cell of the entity bar on the right is the ladder
                scene.ProcessKeyboardInput(new KeyboardState(Keys.Enter), 16);
                scene.ProcessNoTouch();
                scene.ProcessTouch(790, 480 - 135, 16);
                Assert.Equal((int) EntityTexIndices.Ladder, scene.SelectedTexture);
            });
        }

        [Fact]
        public void EntitiesArePutWhereTheirRulesAllowAndADoorOpensAndCloses()
        {
            f.Run(() =>
            {
                var scene = f.NewWorld(TerrainSource.Flat);
                Terrain t = GameFixture.TerrainOf(scene);
                t.Set(128, 2, 131, 1);
                t.Set(128, 3, 129, 1);

                // A ladder on a floor top, a flower on a wall side and a torch on a ceiling
                // underside are all refused.
                Put(scene, (int) EntityTexIndices.Ladder, Down);
                Put(scene, (int) EntityTexIndices.Flower, Ahead);
                Put(scene, (int) EntityTexIndices.Torch, Up);
                Assert.False(t.HasEntities());

                Put(scene, (int) EntityTexIndices.Ladder, Ahead);
                // A ladder goes on the wall face and is stored at the wall block's own position,
                // without filling z 130.
                Assert.Equal(EntityType.Ladder, t.GetEntitiesAtPos(128, 2, 131).Single().Type);
                Assert.Equal(0, t.Get(128, 2, 130));

                Put(scene, (int) EntityTexIndices.Mushroom, Down);
                Assert.Equal(EntityType.Mushroom, t.GetEntitiesAtPos(128, 1, 130).Single().Type);
                // A mushroom on the floor top fills its block with InvisSolid, and digging it
                // clears both.
                Assert.Equal(Terrain.InvisSolid, t.Get(128, 1, 130));
                GameFixture.Aim(scene, Eye, Down);
                GameFixture.Click(scene, true);
                Assert.Equal(0, t.Get(128, 1, 130));
                Assert.Empty(t.GetEntitiesAtPos(128, 1, 130));

                Put(scene, (int) EntityTexIndices.Glass, Down);
                Assert.Equal(EntityType.Glass, t.GetEntitiesAtPos(128, 1, 130).Single().Type);
                t.RemoveEntityAt(128, 1, 130);
                t.Set(128, 1, 130, 0);

                Put(scene, (int) EntityTexIndices.Door, Down);
                Assert.Equal(EntityType.DoorZ, t.GetEntitiesAtPos(128, 1, 130).Single().Type);
                // A door on the floor takes the block above with InvisDoor, which is not empty
                // while the door is closed.
                Assert.Equal(Terrain.InvisDoor, t.Get(128, 2, 130));
                Assert.False(t.IsEmptyPos(128, 2, 130));

                // Putting a door aimed straight ahead at the closed door opens it instead of
                // adding another door; doing so again closes it.
                Put(scene, (int) EntityTexIndices.Door, Ahead);
                Assert.Equal(EntityType.DoorZOpen, t.GetEntitiesAtPos(128, 1, 130).Single().Type);
                Assert.True(t.IsEmptyPos(128, 2, 130));
                Put(scene, (int) EntityTexIndices.Door, Ahead);
                Assert.Equal(EntityType.DoorZ, t.GetEntitiesAtPos(128, 1, 130).Single().Type);
            });
        }

        [Fact]
        public void FireBesideTntBlowsItUpAfterASecondAndSetsOffTheTntInReach()
        {
            f.Run(() =>
            {
                var scene = f.NewWorld(TerrainSource.Flat);
                Terrain t = GameFixture.TerrainOf(scene);
                // One TNT block sits at z 133, and a wall of ten, x 126 to 130 by y 1 to 2, stands
                // at z 135.
                t.Set(128, 1, 133, TntManager.TntTexIndex + 1);
                for (int x = 126; x <= 130; x++)
                    for (int y = 1; y <= 2; y++)
                        t.Set(x, y, 135, TntManager.TntTexIndex + 1);

                scene.SelectedTexture = TntManager.FireTexIndex;
                // Aimed from z 129.5 along +Z at height 1.5, the ray meets the TNT at z 133 first,
                // so the fire goes beside it.
                GameFixture.Aim(scene, new Vector3(128.5f, 1.5f, 129.5f), Ahead);
                GameFixture.Click(scene, false);
                scene.Draw(16);
                Assert.Equal(TntManager.TntTexIndex + 1, t.Get(128, 1, 133));

                Thread.Sleep(1100);
                scene.Draw(16);
                // After the first second the TNT at z 133 is gone, while the floor under it and
                // all ten wall blocks remain.
                Assert.Equal(0, t.Get(128, 1, 133));
                Assert.Equal(1, t.Get(128, 0, 133));
                Assert.Equal(10, CountTnt(t));

                Thread.Sleep(1100);
                scene.Draw(16);
                // After one more second, one wall block has gone off as well.
                Assert.Equal(9, CountTnt(t));
            });
        }

        private static int CountTnt(Terrain t)
        {
            int n = 0;
            for (int x = 126; x <= 130; x++)
                for (int y = 1; y <= 2; y++)
                    if (t.Get(x, y, 135) == TntManager.TntTexIndex + 1)
                        n++;
            return n;
        }

        [Fact]
        public void APigPutInTheWorldFallsToTheGroundAndWalks()
        {
            f.Run(() =>
            {
                var scene = f.NewWorld(TerrainSource.Flat);
                Terrain t = GameFixture.TerrainOf(scene);
                for (int y = 1; y <= 4; y++)
                    t.Set(128, y, 131, 1);
                scene.SelectedTexture = PigManager.PigTexIndex;
                GameFixture.Aim(scene, new Vector3(128.5f, 4.5f, 128.5f), Ahead);
                GameFixture.Click(scene, false);
                // The pig is read through the fields pigManager and pigs by reflection, and the
                // test expects it to be the only one.
                Pig pig = GameFixture.Field<List<Pig>>(GameFixture.Field<PigManager>(scene, "pigManager"), "pigs").Single();
                Assert.Equal(4.5f, pig.Y);

                for (int i = 0; i < 100; i++)
                    scene.Draw(16);
                // A hundred frames bring it down from 4.5 to between 1.5 and 2.5; fifty more
                // should move it more than 0.1 across the ground.
                Assert.InRange(pig.Y, 1.5f, 2.5f);
                var landed = new Vector2(pig.X, pig.Z);
                for (int i = 0; i < 50; i++)
                    scene.Draw(16);
                Assert.True(Vector2.Distance(landed, new Vector2(pig.X, pig.Z)) > 0.1f);
            });
        }

        [Fact]
        public void BackButtonPausesAndResumesTheWorld()
        {
            f.Run(() =>
            {
                var scene = f.NewWorld(TerrainSource.Flat);
                float y = scene.GetCamera().Pos.Y;
                // The first Back returns false and pauses, so the camera does not fall during 20
                // frames; the second Back resumes and the camera falls.
                Assert.False(scene.ProcessBackButton());
                GameFixture.Keys(scene, 20);
                Assert.Equal(y, scene.GetCamera().Pos.Y);

                scene.ProcessBackButton();
                GameFixture.Keys(scene, 20);
                Assert.True(scene.GetCamera().Pos.Y < y);
            });
        }
    }
}
