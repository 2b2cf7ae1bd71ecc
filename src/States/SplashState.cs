/*
 * Shows a two-stage splash screen, a line of text first, then, after a delay, a tiled background,
 * a large title and a start prompt. All of it is held in one FontSpriteCache. Enter, a left click
 * or any touch plays a sound and replaces the game state with a MenuState.
 */
using Microsoft.Xna.Framework.Input;
using SteinkraftXNA.Framework;
using SteinkraftXNA.Framework.Rendering;

namespace SteinkraftXNA.States
{
	internal class SplashState : State
	{
		private readonly OrthoCamera cam = new OrthoCamera();
		private readonly FontSpriteCache sb = new FontSpriteCache();
		public bool showingSpl;
		private long startTicks;

		public SplashState(MainGame g) : base(g)
		{
			sb.AddText(0, 0, "Jonas Feldmark proudly presents", 1f, true);

			Utils.PlaySound(SoundsType.Dig);
		}

		public override void ProcessKeyboardInput(KeyboardState keyState, long delta)
		{
			if (keyState.IsKeyDown(Keys.Enter))
				ToMenu();
		}

		public override void ProcessMouseInput(int dX, int dY, MouseBtns mb, long delta)
		{
			if (mb.Lmb)
				ToMenu();
		}

		public override void ProcessTouch(int tX, int tY, long delta)
		{
			// A coordinate of -1 marks that there is no touch.
			if (tX != -1 && tY != -1)
				ToMenu();
		}

		public override void ProcessNoTouch()
		{}

		public override void Draw(long delta)
		{
			Utils.Clear();
			cam.Apply(G.BasicEffect);
			// The timer starts on the first drawn frame, not at construction.
			if (startTicks == 0)
				startTicks = Utils.GetTicks();
			// showingSpl makes the rebuild happen once; later frames only render the cached
			// sprites.
			if (Utils.GetTicks() - startTicks > 2000 && !showingSpl)
			{
				sb.Clear();
				for (int x = 0; x < Globals.ScrW; x += 32)
					for (int y = 0; y < Globals.ScrH; y += 32)
						sb.AddSpr(new Sprite(x, y, 32, 32, 0.1875f, 0.24960938f, 0.125f, 0.18710938f));

				sb.AddText(0, 0, "PetraVis", 4f, true);

				sb.AddText(Globals.ScrW/2-80, Globals.ScrH/2-50, "Tap to start");
				showingSpl = true;
			}
			sb.Render();
		}

		public override bool ProcessBackButton()
		{ return true; }

		public override void Dispose()
		{
			sb.Dispose();
		}

		private void ToMenu()
		{
			Utils.PlaySound(SoundsType.Dig);
			G.State = new MenuState(G, false);
		}
	}
}
