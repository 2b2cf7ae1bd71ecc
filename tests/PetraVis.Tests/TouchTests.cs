/*
 * Sends touches to flat worlds set up for each input method, and checks moving, looking, jumping,
 * flying, putting and digging. Touch ends any earlier touch first, so each call starts a new
 * press, while ProcessTouch alone keeps a press going.
 */
using System.Threading;
using Microsoft.Xna.Framework;
using SteinkraftXNA;
using SteinkraftXNA.Framework;
using SteinkraftXNA.States;
using Xunit;

namespace PetraVis.Tests
{
    // touches as MainGame hands them on: y counted from the bottom of the 800 x 480 screen
    [Collection("Game")]
    public class TouchTests
    {
        private readonly GameFixture f;

        public TouchTests(GameFixture f)
        {
            this.f = f;
        }

        private static void Touch(LandscapeScene scene, int x, int y)
        {
            scene.ProcessNoTouch();
            scene.ProcessTouch(x, y, 16);
        }

        [Fact]
        public void DefaultAndOpposedJoysticksMoveAndLookAndTheJumpButtonJumpsOrFlies()
        {
            f.Run(() =>
            {
                var scene = f.NewWorld(TerrainSource.Flat, InputMethodType.Default);
                PerspectiveCamera cam = scene.GetCamera();
                GameFixture.Keys(scene, 300);
                float ground = cam.Pos.Y;

                // A touch on the left pad moves the camera along +Z past 128.54, and one at the
                // lower right turns it toward +X.
                Touch(scene, 72, 140);
                Assert.True(cam.Pos.Z > 128.54f);
                Touch(scene, 700, 72);
                Assert.True(cam.Normal.X > 0.01f);

                // The button at (764, 372) jumps; after landing and a 250 ms pause, two touches on
                // it in a row start flying, so y stays at 10.
                Touch(scene, 764, 372);
                GameFixture.Keys(scene, 5);
                Assert.True(cam.Pos.Y > ground + 0.1f);
                GameFixture.Keys(scene, 300);
                Thread.Sleep(250);
                Touch(scene, 764, 372);
                Touch(scene, 764, 372);
                cam.Pos.Y = 10f;
                GameFixture.Keys(scene, 50);
                Assert.Equal(10f, cam.Pos.Y);

                scene = f.NewWorld(TerrainSource.Flat, InputMethodType.Opposed);
                // With Opposed, the look touch lies elsewhere, at (600, 408).
                Touch(scene, 600, 408);
                Assert.True(scene.GetCamera().Normal.X > 0.01f);
            });
        }

        [Fact]
        public void AltTapPutsALongPressDigsAndAltPadMoves()
        {
            f.Run(() =>
            {
                var scene = f.NewWorld(TerrainSource.Flat, InputMethodType.Ripoff);
                Terrain t = GameFixture.TerrainOf(scene);
                t.Set(128, 2, 131, 5);
                PerspectiveCamera cam = scene.GetCamera();
                cam.Pos = new Vector3(128.5f, 2.5f, 128.5f);

                // A short press in the screen's centre, held over one frame and released, puts a
                // block in front of the wall.
                Touch(scene, 400, 240);
                scene.ProcessTouch(400, 240, 16);
                scene.Draw(16);
                scene.ProcessNoTouch();
                Assert.Equal(1, t.Get(128, 2, 130));

                Thread.Sleep(350);
                scene.Draw(16);
                // After a 350 ms pause, a press held for over 650 ms digs that block out and
                // leaves the wall.
                Touch(scene, 400, 240);
                scene.ProcessTouch(400, 240, 16);
                scene.Draw(16);
                Thread.Sleep(650);
                scene.ProcessTouch(400, 240, 16);
                scene.ProcessNoTouch();
                Assert.Equal(0, t.Get(128, 2, 130));
                Assert.Equal(5, t.Get(128, 2, 131));

                scene = f.NewWorld(TerrainSource.Flat, InputMethodType.RipoffDPAD);
                // RipoffDPAD moves forward with a pad touch at (135, 225).
                Touch(scene, 135, 225);
                Assert.True(scene.GetCamera().Pos.Z > 128.54f);
            });
        }
    }
}
