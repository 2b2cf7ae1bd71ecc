/*
 * Checks mouse control in a flat world. A right click puts a block in front of the wall at z 131,
 * a left click after a new frame digs it out again, and sideways mouse movement turns the camera.
 */
using Microsoft.Xna.Framework;
using SteinkraftXNA;
using SteinkraftXNA.Framework;
using Xunit;

namespace PetraVis.Tests
{
    [Collection("Game")]
    public class MouseTests
    {
        private readonly GameFixture f;

        public MouseTests(GameFixture f)
        {
            this.f = f;
        }

        [Fact]
        public void MouseTurnsTheViewAndItsButtonsDigAndPut()
        {
            f.Run(() =>
            {
                var scene = f.NewWorld(TerrainSource.Flat);
                Terrain t = GameFixture.TerrainOf(scene);
                t.Set(128, 2, 131, 5);

                GameFixture.Aim(scene, new Vector3(128.5f, 2.5f, 128.5f), Vector3.Backward);
                GameFixture.Click(scene, false);
                Assert.Equal(1, t.Get(128, 2, 130));

                // A frame is drawn so the pick is taken again and now hits the block just put.
                scene.Draw(16);
                GameFixture.Click(scene, true);
                Assert.Equal(0, t.Get(128, 2, 130));
                Assert.Equal(5, t.Get(128, 2, 131));

                PerspectiveCamera cam = scene.GetCamera();
                scene.ProcessMouseInput(40, 0, new MouseBtns(), 16);
                Assert.True(cam.Normal.X < -0.1f);
            });
        }
    }
}
