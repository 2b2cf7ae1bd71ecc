/*
 * Runs the game loop and hands input and frame time to whichever State is current. The constructor
 * configures the graphics device manager from Globals and records the static instance. Initialize
 * prepares device state, the shared BasicEffect and Mesh before creating the splash state. Update
 * sends keyboard, mouse and touch input to the state, and Draw calls the state's Draw. Assigning
 * State disposes the previous state, so the game owns each state it holds.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using SteinkraftXNA.Framework;
using SteinkraftXNA.Framework.Rendering;
using SteinkraftXNA.States;

namespace SteinkraftXNA
{
	public class MainGame : Game
	{
		/// <summary>
		/// Assigned in the constructor and returned by GetInstance, so it is null until a MainGame
		/// has been constructed.
		/// </summary>
		private static MainGame instance;
		private readonly MouseBtns mbtns = new MouseBtns();

		public BasicEffect BasicEffect;
		private Point centerPos;
		private GraphicsDeviceManager gdm;
		private State state;

		private Texture2D texMap;

		public MainGame()
		{
			Globals.Lite = false;
			gdm = new GraphicsDeviceManager(this)
			{
				IsFullScreen = Globals.Fullscreen,
				PreferredBackBufferWidth = Globals.ScrW,
				PreferredBackBufferHeight = Globals.ScrH,
				PreferMultiSampling = false,
				SupportedOrientations = DisplayOrientation.LandscapeLeft | DisplayOrientation.LandscapeRight
			};
			Content.RootDirectory = "Content";
			instance = this;
		}


		public State State
		{
			get { return state; }
			// Disposes the outgoing state before storing the new one, so the old state must not be
			// used after a switch.
			set
			{
				if (state != null) state.Dispose();
				state = value;
			}
		}

		protected override void Initialize()
		{
			InitGraphics();
			// Assigns the field directly because there is no earlier state to dispose.
			// InitGraphics has already filled in screen size, BasicEffect and Mesh by this point.
			state = new SplashState(this);
			base.Initialize();
		}

		public static MainGame GetInstance()
		{
			return instance;
		}

		private void InitGraphics()
		{
			Viewport viewport = GraphicsDevice.Viewport;
			// Replaces the preferred size with the real viewport size, which is what centerPos and
			// the touch flip use.
			Globals.ScrW = viewport.Width;
			Globals.ScrH = viewport.Height;
			GraphicsDevice.SamplerStates[0] = SamplerState.PointClamp;
			GraphicsDevice.RasterizerState = new RasterizerState { CullMode = CullMode.CullClockwiseFace };
			GraphicsDevice.BlendState = BlendState.AlphaBlend;
			BasicEffect = new BasicEffect(GraphicsDevice)
			{
				PreferPerPixelLighting = false,
				LightingEnabled = false,
				VertexColorEnabled = true,
				TextureEnabled = true,
				FogEnabled = false
			};
			Utils.Init(this);
			Mesh.Initialize(GraphicsDevice, BasicEffect);

			// For an 800x480 viewport this gives (400, 240).
			centerPos = new Point(Globals.ScrW/2, Globals.ScrH/2);
		}

		protected override void Update(GameTime gameTime)
		{
			// Frame time in whole milliseconds, truncated: a 16.67 ms frame becomes 16.
			var elapsedTime = gameTime.ElapsedGameTime.Ticks / TimeSpan.TicksPerMillisecond;
			KeyboardState keystate = Keyboard.GetState();

			if (keystate.IsKeyDown(Keys.Escape))
				Exit();

			// Because && short-circuits, the state is asked only while Back is held, and the game
			// exits only if it returns true.
			if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed && state.ProcessBackButton())
				Exit();

			state.ProcessKeyboardInput(keystate, elapsedTime);

			// and mouse input
			MouseState ms = Mouse.GetState();
			mbtns.Lmb = ms.LeftButton == ButtonState.Pressed;
			mbtns.Mmb = ms.MiddleButton == ButtonState.Pressed;
			mbtns.Rmb = ms.RightButton == ButtonState.Pressed;
			int mouseX = ms.X;
			int mouseY = ms.Y;
			// Mouse input is passed as an offset from the centre: with the cursor at (410, 235) on
			// 800x480, the state gets (10, -5).
			state.ProcessMouseInput(mouseX - centerPos.X, mouseY - centerPos.Y, mbtns, elapsedTime);
			// Re-centring the hidden cursor makes each frame's offset the movement since the last
			// frame.
			if (!IsMouseVisible)
				Mouse.SetPosition(centerPos.X, centerPos.Y);

			// The touch panel is read only while some mouse button is held. Every touch point that
			// is not released is sent separately.
			if (mbtns.NonePressed())
				state.ProcessNoTouch();
			else
			{
				var touchState = TouchPanel.GetState();
				foreach (TouchLocation loc in touchState)
					if (loc.State != TouchLocationState.Released)
					{
						// For example, with ScrH 480 a touch at y=100 becomes y=380.
						mouseX = (int) loc.Position.X;
						mouseY = (int) loc.Position.Y;
						mouseY = Globals.ScrH - mouseY;	// so that coordinates have y = 0 at the bottom
						state.ProcessTouch(mouseX, mouseY, elapsedTime);
					}
			}

			base.Update(gameTime);
		}

		protected override void Draw(GameTime gameTime)
		{
			state.Draw (gameTime.ElapsedGameTime.Ticks / TimeSpan.TicksPerMillisecond);

			base.Draw(gameTime);
		}

		protected override void LoadContent()
		{
			// XNA calls LoadContent from base.Initialize, after InitGraphics, so BasicEffect
			// already exists when the texture map is attached.
			texMap = Content.Load<Texture2D>("texmap");
			BasicEffect.Texture = texMap;
			Utils.LoadSounds(Content);
		}
		protected override void UnloadContent()
		{
			Utils.DisposeSounds();
			texMap.Dispose();
		}
	}
}
