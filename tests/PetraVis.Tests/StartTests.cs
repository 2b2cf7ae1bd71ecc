/*
 * Checks the start of the game. The fixture's first frame shows the splash state, and the texture
 * map is 256 pixels wide. A drawn splash leaves a black top-left pixel and some white pixels, and
 * Enter opens the menu.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using SteinkraftXNA.States;
using Xunit;

namespace PetraVis.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        private readonly GameFixture f;

        public StartTests(GameFixture f)
        {
            this.f = f;
        }

        [Fact]
        public void GameStartsWithTheSplashAndEnterOpensTheMenu()
        {
            f.Run(() =>
            {
                Assert.IsType<SplashState>(f.StartState);
                var texmap = (Texture2D) f.Game.BasicEffect.Texture;
                Assert.Equal(256, texmap.Width);

                var splash = new SplashState(f.Game);
                f.Game.State = splash;
                splash.Draw(16);
                // The array holds one Color per pixel of the viewport, read back from the frame
                // just drawn.
                var pixels = new Color[f.Game.GraphicsDevice.Viewport.Width * f.Game.GraphicsDevice.Viewport.Height];
                f.Game.GraphicsDevice.GetBackBufferData(pixels);
                Assert.Equal(Color.Black, pixels[0]);
                Assert.Contains(Color.White, pixels);

                splash.ProcessKeyboardInput(new KeyboardState(Keys.Enter), 16);
                Assert.IsType<MenuState>(f.Game.State);
            });
        }
    }
}
