/*
 * Runs the title menu as a game state. Each Init*Screen method rebuilds the sprite caches for one
 * screen, and a touch or left click is mapped to an action name by sb.NameOfPointed, then
 * dispatched by CurScreen to a Process*Screen handler. SetupScreen pushes the screen being left
 * onto menuScreenStack so the back button can rebuild it; handlers that only redraw the current
 * screen pop that push straight away. Starting, loading or joining a world sets a scheduled flag
 * that Draw advances over two frames: one shows a status message, the next replaces G.State with a
 * LandscapeScene. Settings are read from a Key:Value file on construction and written by
 * SaveSettings, and saved worlds are files World1.dump to World64.dump.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using SteinkraftXNA.Framework;
using SteinkraftXNA.Framework.Rendering;

namespace SteinkraftXNA.States
{
    public class MenuState : State
    {
        /// <summary>
        /// Scale relative to a 240-pixel-high screen; at ScrH 480 it is 2, giving 300 by 76 pixel
        /// buttons.
        /// </summary>
        private static readonly float SclFac = Globals.ScrH / 240.0f;
        private static readonly float ButtonWidth = 150.0f * SclFac;
        private static readonly float ButtonHeight = 38.0f * SclFac;
        /// <summary>
        /// Worlds live in slots 1 to 64, named WorldN.dump; every slot search and count in this
        /// class stops here.
        /// </summary>
        private const int MaxNumWorlds = 64;
        /// <summary>
        /// Read in the constructor and written by SaveSettings, one Key:Value line per setting.
        /// </summary>
        private const string SettingsFilename = "general.settings";
        /// <summary>
        /// Holds the pulsing tagline on the main screen and the selected world label on the load
        /// screen; it is rendered apart from sb so the main screen can transform it alone.
        /// </summary>
        private readonly FontSpriteCache asb = new FontSpriteCache();
        private readonly OrthoCamera cam = new OrthoCamera();
        /// <summary>
        /// Background tiles, titles, buttons and labels of the current screen; its named button
        /// sprites are what touches hit.
        /// </summary>
        private readonly FontSpriteCache sb = new FontSpriteCache();
        /// <summary>
        /// Phase of the tagline pulse, advanced once per Draw call on the main screen, so the pulse
        /// speed follows the frame rate.
        /// </summary>
        private float alpha;
        /// <summary>
        /// 0 is idle, 1 draws a status message on the next Draw, 2 switches state on the Draw
        /// after; loadWorldScheduled and newWorldScheduled use the same steps.
        /// </summary>
        private int connectScheduled;
        public MenuScreenType CurScreen;
        private int loadWorldScheduled;
        /// <summary>
        /// Screens to return to on back; SetupScreen pushes the screen being left.
        /// </summary>
        private readonly Stack<MenuScreenType> menuScreenStack = new Stack<MenuScreenType>();
        private int newWorldScheduled;
        /// <summary>
        /// Slot number of the world offered on the load screen, starting at 1.
        /// </summary>
        private int selectedWorld;
        /// <summary>
        /// Makes touches edge-triggered: set while the finger or button is up, cleared by the first
        /// touch handled.
        /// </summary>
        private bool touchWasReleased;
        /// <summary>
        /// Terrain chosen on the new world screen, used when newWorldScheduled reaches 2.
        /// </summary>
        private TerrainSource tsource;
        private string worldFilename;

        public MenuState(MainGame g, bool forceShowLoadBtn)
            : base(g)
        {
            if (Globals.Lite)
            {
                // The lite build never shows Load World when no world file exists.
                forceShowLoadBtn = false;
            }
            CurScreen = MenuScreenType.Main;
            selectedWorld = 1;
            InitMainScreen(forceShowLoadBtn);
            // InitMainScreen pushed the initial CurScreen (Main); popping it leaves the stack
            // empty, so back from here goes to the splash state.
            menuScreenStack.Pop();
            Utils.EnableBlending();
            Utils.StartMouseMode();
            if (Utils.FileExists(SettingsFilename))
            {
                using (var sr = Utils.CreateStreamReader(SettingsFilename))
                {
                    if (sr == null)
                    {
                        return;
                    }
                    while (true)
                    {
                        string s = sr.ReadLine();
                        if (s == null)
                        {
                            break;
                        }
                        // Lines without exactly one colon are skipped; an unknown enum name makes
                        // Enum.Parse throw out of the constructor.
                        string[] x = s.Split(':');
                        if (x.Length != 2)
                        {
                            continue;
                        }
                        if (x[0].Equals("Detail"))
                        {
                            Globals.VisualDetail = (VisualDetailType)Enum.Parse(typeof(VisualDetailType), x[1]);
                        }
                        else if (x[0].Equals("InputMethod"))
                        {
                            Globals.ActiveInputMethod = (InputMethodType)Enum.Parse(typeof(InputMethodType), x[1]);
                        }
                    }
                    sr.Close();
                }
            }
        }

        public override void ProcessKeyboardInput(KeyboardState keyState, long delta)
        {
            // Space skips the menus and starts a Perlin world seeded with the current time.
            if (keyState.IsKeyDown(Keys.Space))
            {
                Utils.DisableBlending();
                Utils.StopMouseMode();
                G.State = new LandscapeScene(G, (int)Utils.Time(), TerrainSource.Perlin);
            }
        }

        public override void ProcessMouseInput(int dX, int dY, MouseBtns mb, long delta)
        {
            if (mb.Lmb)
            {
                int tX = Mouse.GetState().X;
                int tY = Mouse.GetState().Y;
                // Mouse Y grows downward while menu sprites use a bottom-up origin, so it is
                // flipped: at ScrH 480 a click at Y 100 becomes 380.
                tY = Globals.ScrH - tY;
                ProcessTouch(tX, tY, delta);
            }
            else
            {
                touchWasReleased = true;
            }
        }

        public override void ProcessTouch(int tX, int tY, long delta)
        {
            // Ignored while still held since the last handled touch, and for -1 coordinates.
            if (!touchWasReleased || tX == -1 || tY == -1)
            {
                return;
            }
            touchWasReleased = false;
            string s = sb.NameOfPointed(tX, tY);
            // An empty name from NameOfPointed is ignored, with no sound played.
            if (s == "")
            {
                return;
            }
            // Every handled hit plays the Fall sound before dispatch.
            Utils.PlaySound(SoundsType.Fall);
            switch (CurScreen)
            {
                case MenuScreenType.Main:
                    ProcessMainScreen(s);
                    break;
                case MenuScreenType.NewWorld:
                    ProcessNewWorldScreen(s);
                    break;
                case MenuScreenType.NewWorldMode:
                    // Any name other than survival clears Survival, and generation is scheduled
                    // whichever sprite was hit.
                    Globals.Survival = (s == "survival");
                    newWorldScheduled = 1;
                    break;
                case MenuScreenType.Settings:
                    ProcessSettingsScreen(s);
                    break;
                case MenuScreenType.Connect:
                    ProcessConnectScreen(tX, tY, s);
                    break;
                case MenuScreenType.LoadWorld:
                    ProcessLoadWorldScreen(s);
                    break;
            }
        }

        public override void ProcessNoTouch()
        {
            touchWasReleased = true;
        }

        public override void Draw(long delta)
        {
            Utils.Clear();
            cam.Apply(G.BasicEffect);
            // Each scheduled action takes two Draw calls: the first clears sb to one status
            // message and renders it, the second replaces G.State, so the message is on screen
            // before the new scene is built. New world is checked before load, then connect.
            if (newWorldScheduled == 1)
            {
                Utils.Clear();
                sb.Clear();
                AddConnectToSvMsg("Generating new world");
                sb.Render();
                newWorldScheduled = 2;
            }
            else if (newWorldScheduled == 2)
            {
                Utils.StopMouseMode();
                Utils.DisableBlending();
                G.State = new LandscapeScene(G, (int)Utils.Time(), tsource);
            }
            else if (loadWorldScheduled == 1)
            {
                Utils.Clear();
                sb.Clear();
                AddConnectToSvMsg("Loading world");
                sb.Render();
                loadWorldScheduled = 2;
            }
            else if (loadWorldScheduled == 2)
            {
                Utils.DisableBlending();
                Utils.StopMouseMode();
                ConstructWorldFilename();
                G.State = new LandscapeScene(G, worldFilename);
            }
            else if (connectScheduled == 1)
            {
                Utils.Clear();
                sb.Clear();
                sb.AddText(0, 0, "Connecting to server", 1.0f, true);
                sb.Render();
                connectScheduled = 2;
            }
            else if (connectScheduled == 2)
            {
                Utils.DisableBlending();
                Utils.StopMouseMode();
                // Connecting always starts an empty terrain with Survival off.
                Globals.Survival = false;
                G.State = new LandscapeScene(G, 0, TerrainSource.Empty);
            }
            else
            {
                Utils.Clear();
                sb.Render();
                switch (CurScreen)
                {
                    case MenuScreenType.Main:
                        Utils.GlPushMatrix();
                        // Places the tagline near the top-left and tilts it 15 degrees; the push
                        // and pop keep this transform out of later drawing.
                        Utils.GlTranslatef(10.0f, Globals.ScrH - 70, 0.0f);
                        Utils.GlRotatef(15.0f, 0.0f, 0.0f, 1.0f);
                        alpha += 0.07853982f;
                        // sin(alpha) * 0.125 + 0.75 swings the scale between 0.625 and 0.875.
                        float scl = Utils.Sinf(alpha) * 0.125f + 0.75f;
                        Utils.GlScalef(scl, scl, scl);
                        asb.Render();
                        Utils.GlPopMatrix();
                        break;
                    case MenuScreenType.LoadWorld:
                        // The load screen draws the world label without any transform.
                        asb.Render();
                        break;
                }
            }
        }

        public override bool ProcessBackButton()
        {
            // With no history, back leaves the menu for the splash state.
            if (menuScreenStack.Count == 0)
            {
                G.State = new SplashState(G);
            }
            else
            {
                // Rebuilds the popped screen; its SetupScreen pushes the current one, which the
                // second Pop discards so the history only shrinks. A popped screen type with no
                // case here is not rebuilt.
                switch (menuScreenStack.Pop())
                {
                    case MenuScreenType.Main:
                        InitMainScreen();
                        break;
                    case MenuScreenType.NewWorld:
                        InitNewWorldScreen();
                        break;
                    case MenuScreenType.LoadWorld:
                        InitLoadWorldScreen();
                        break;
                    case MenuScreenType.Settings:
                        InitSettingsScreen();
                        break;
                }
                menuScreenStack.Pop();
            }
            return false;
        }

        public override void Dispose()
        {
            asb.Dispose();
            sb.Dispose();
        }

        private void AddButton(int x, int y, string text, string action)
        {
            AddButton(x, y, text, action, (int)ButtonWidth, (int)ButtonHeight);
        }

        private void AddButton(int x, int y, string text, string action, int w)
        {
            AddButton(x, y, text, action, w, (int)ButtonHeight);
        }

        private void AddButton(int x, int y, string text, string action, int w, int h)
        {
            // Draws the button sprite with the action name as its hit name, and the label inset by
            // 10 * (int)SclFac; the cast truncates first, so at SclFac 1.5 the inset is 10, not
            // 15.
            sb.AddSpr(new Sprite(x, y, w, h, Utils.Txcrds(0.0f, 64.0f), Utils.Txcrds(160.0f, 176.0f)), action);
            sb.AddText(x + 10 * (int)SclFac, y + 10 * (int)SclFac, text);
        }

        public void InitMainScreen()
        {
            InitMainScreen(false);
        }

        private void InitMainScreen(bool forceShowLoadBtn)
        {
            SetupScreen("Menu", 0, 1);
            sb.AddText(0, 60, "Copyright");
            sb.AddText(0, 40, "2012");
            sb.AddText(0, 20, "Jordan");
            sb.AddText(0, 0, "Sample");
            sb.AddText(Globals.ScrW - 40, 0, "V05");
            // Load World is left out when no world file exists, unless forced; buttons keep their
            // index, so its row stays empty.
            bool wNonEx = DetermineNumWorlds() == 0;
            var id = new[] { "newWorld", "loadWorld", "settings", "quit" };
            var text = new[] { "New World", "Load World", "Settings", "Quit" };
            for (int i = 0; i < 4; i++)
            {
                if (!wNonEx || i != 1 || forceShowLoadBtn)
                {
                    if (i == 0)
                    {
                        // Rows run down from ScrH - 2 * ButtonHeight; at ScrH 480 with
                        // ButtonHeight 76 the four y values are 328, 252, 176 and 100.
                        AddButton((int)((Globals.ScrW - ButtonWidth) / 2.0f),
                                  (int)(Globals.ScrH - ButtonHeight * 2.0f - i * ButtonHeight), text[i], id[i]);
                    }
                    else
                    {
                        AddButton((int)((Globals.ScrW - ButtonWidth) / 2.0f),
                                  (int)(Globals.ScrH - ButtonHeight * 2.0f - i * ButtonHeight), text[i], id[i]);
                    }
                }
            }
            // Reseeds with the time before picking the tagline, so a later visit can show a
            // different one.
            Utils.Srand((int)Utils.Time());
            asb.AddText(0, 0, RandomTexts.GetRandomText());


            CurScreen = MenuScreenType.Main;
        }

        public void InitNewWorldScreen()
        {
            // Background uses atlas tile row 6, column 4; tapping any button here leads straight
            // to generation in ProcessNewWorldScreen.
            SetupScreen("New world", 6, 4);
            var id = new[] { "perlinNoise", "random", "flat", "sphere", "pyramid" };
            var text = new[] { "Terrain", "Random", "Flat", "Sphere", "Pyramid" };
            for (int i = 0; i < 5; i++)
            {
                AddButton((int)((Globals.ScrW - ButtonWidth) / 2.0f), (int)(Globals.ScrH - ButtonHeight * 2.0f - i * ButtonHeight), text[i], id[i]);
            }
            CurScreen = MenuScreenType.NewWorld;
        }

        public void InitSettingsScreen()
        {
            SetupScreen("Settings", 0, 2);
            var vdif = new[] { "veryLow", "low", "medium", "high", "veryHigh" };
            var vdif_text = new[] { "Very Low", "Low", "Medium", "High", "Very High" };
            // Very High is offered only when the screen is at least 320 pixels high.
            for (int i = 0; i < (Globals.ScrH >= 320 ? 5 : 4); i++)
            {
                int x = (int)((Globals.ScrW - ButtonWidth) / 2.0f);
                int y = (int)(Globals.ScrH - ButtonHeight * 2.0f - i * ButtonHeight);
                string text = vdif_text[i];
                // The current detail level gets a wider highlight sprite behind its button and an
                // (X) suffix.
                if ((Globals.VisualDetail == VisualDetailType.VeryLow && i == 0) ||
                    (Globals.VisualDetail == VisualDetailType.Low && i == 1) ||
                    (Globals.VisualDetail == VisualDetailType.Medium && i == 2) ||
                    (Globals.VisualDetail == VisualDetailType.High && i == 3) ||
                    (Globals.VisualDetail == VisualDetailType.VeryHigh && i == 4))
                {
                    sb.AddSpr(new Sprite(x - 10, y, (int)ButtonWidth + 20, (int)ButtonHeight, 0.0f, 0.25f, 0.625f,
                                         0.6875f));
                    text += " (X)";
                }
                AddButton(x, y, text, vdif[i]);
            }
            sb.AddText(32, Globals.ScrH - 32, "Input Method");
            var im = new[] { "defaultIM", "opposedIM", "ripoffIM", "pcIM" };
            var im_text = new[] { "Def", "Opp", "Alt", "PC" };
            for (int i = 0; i < 4; i++)
            {
                // Input methods form a half-width column at the left, starting one row below the
                // Input Method label.
                int x = 10 * (int)Globals.ScaleFactor;
                int y = (int)(Globals.ScrH - ButtonHeight * (i + 2));
                string text = im_text[i];
                // Ripoff and RipoffDPAD share the Alt button; the DPAD variant reads Alt xPAD.
                if ((Globals.ActiveInputMethod == InputMethodType.Default && i == 0) ||
                    (Globals.ActiveInputMethod == InputMethodType.Opposed && i == 1) ||
                    (Globals.ActiveInputMethod == InputMethodType.Ripoff && i == 2) ||
                    (Globals.ActiveInputMethod == InputMethodType.RipoffDPAD && i == 2) ||
                    (Globals.ActiveInputMethod == InputMethodType.Pc && i == 3))
                {
                    sb.AddSpr(new Sprite(x - 10, y, (int)(ButtonWidth / 2.0f + 20.0f), (int)ButtonHeight, 0.0f, 0.25f, 0.625f,
                                         0.6875f));
                    text += " x";
                    if (Globals.ActiveInputMethod == InputMethodType.RipoffDPAD)
                    {
                        text += "PAD";
                    }
                }
                AddButton(x, y, text, im[i], (int)(ButtonWidth / 2.0f));
            }
            // Back sits at the top right, 80 * SclFac from the right edge.
            AddButton((int)(Globals.ScrW - 80.0f * SclFac), (int)(Globals.ScrH - ButtonHeight), "Back", "back",
                      (int)(ButtonWidth / 2.0f));
            CurScreen = MenuScreenType.Settings;
        }

        public void InitLoadWorldScreen()
        {
            SetupScreen("Load world", 3, 1);
            var id = new[] { "previousWorld", "nextWorld", "loadSelWorld", "delSelWorld", "backToMain" };
            var text = new[] { "Previous World", "Next World", "Load World", "Delete World", "Back" };
            for (int i = 0; i < 5; i++)
            {
                int x = (int)((Globals.ScrW - ButtonWidth) / 2.0f);
                // Rows start 40 pixels lower than on other screens, leaving room for the world
                // label drawn at ScrH - 38.
                int y = (int)(Globals.ScrH - ButtonHeight - 40.0f - i * ButtonHeight);
                switch (i)
                {
                    // Previous and Next appear only if a world exists in that direction: the
                    // selection is moved to probe and, on success, moved back; a failed probe
                    // restores it itself, and continue omits the button, leaving its row empty.
                    case 0:
                        int sw = selectedWorld;
                        SelectPrevWorld();
                        if (selectedWorld == sw)
                        {
                            continue;
                        }
                        SelectNextWorld();
                        break;

                    case 1:
                        int sw1 = selectedWorld;
                        SelectNextWorld();
                        if (selectedWorld == sw1)
                        {
                            continue;
                        }
                        SelectPrevWorld();
                        break;
                }
                AddButton(x, y, text[i], id[i]);
            }
            // Refreshes the world label in asb after the probes leave selectedWorld as it was.
            UpdateSelectedWorldDisp();
            CurScreen = MenuScreenType.LoadWorld;
        }

        private void InitConnectScreen()
        {
        }

        private void ProcessMainScreen(string action)
        {
            switch (action)
            {
                case "connect":
                    InitConnectScreen();
                    break;

                case "newWorldServer":
                case "newWorld":
                    InitNewWorldScreen();
                    break;

                case "loadWorld":
                    InitLoadWorldScreen();
                    break;

                case "settings":
                    InitSettingsScreen();
                    break;

                case "quit":
                    Utils.QuitGame();
                    break;
            }
        }

        private void ProcessNewWorldScreen(string action)
        {
            switch (action)
            {
                case "perlinNoise":
                    tsource = TerrainSource.Perlin;
                    break;

                case "random":
                    tsource = TerrainSource.Random;
                    break;

                case "flat":
                    tsource = TerrainSource.Flat;
                    break;

                case "sphere":
                    tsource = TerrainSource.Sphere;
                    break;

                case "pyramid":
                    tsource = TerrainSource.Pyramid;
                    break;
            }
            // Any action name, including an unmatched one, schedules generation with the current
            // tsource and Survival off.
            newWorldScheduled = 1;
            Globals.Survival = false;
        }

        private void ProcessSettingsScreen(string action)
        {
            switch (action)
            {
                case "veryLow":
                    Globals.VisualDetail = VisualDetailType.VeryLow;
                    break;

                case "low":
                    Globals.VisualDetail = VisualDetailType.Low;
                    break;

                case "medium":
                    Globals.VisualDetail = VisualDetailType.Medium;
                    break;

                case "high":
                    Globals.VisualDetail = VisualDetailType.High;
                    break;

                case "veryHigh":
                    Globals.VisualDetail = VisualDetailType.VeryHigh;
                    break;
                
                case "defaultIM":
                    Globals.ActiveInputMethod = InputMethodType.Default;
                    break;

                case "opposedIM":
                    Globals.ActiveInputMethod = InputMethodType.Opposed;
                    break;

                case "ripoffIM":
                    // Tapping Alt again toggles between Ripoff and RipoffDPAD; from any other
                    // method it selects Ripoff.
                    Globals.ActiveInputMethod = Globals.ActiveInputMethod != InputMethodType.Ripoff
                                                    ? InputMethodType.Ripoff
                                                    : InputMethodType.RipoffDPAD;
                    break;
                    
                case "pcIM":
                    Globals.ActiveInputMethod = InputMethodType.Pc;
                    break;

                case "back":
                    // Settings are written to disk only on this path.
                    SaveSettings();
                    InitMainScreen();
                    return;
            }
            // Rebuilds the screen to move the highlight markers; the Pop removes the Settings
            // entry SetupScreen just pushed onto its own history.
            InitSettingsScreen();
            menuScreenStack.Pop();
        }

        public static void SaveSettings()
        {
            // Writes enum names so the constructor's Enum.Parse can read them back; a null writer
            // saves nothing.
            using (var sw = Utils.CreateStreamWriter(SettingsFilename))
            {
                if (sw == null)
                {
                    return;
                }
                sw.WriteLine("Detail:" + Globals.VisualDetail);
                sw.WriteLine("InputMethod:" + Globals.ActiveInputMethod);
                sw.Close();
            }
        }

        private void ProcessConnectScreen(int tX, int tY, string action)
        {
        }

        private void ProcessLoadWorldScreen(string action)
        {
            switch (action)
            {
                case "previousWorld":
                    // Rebuilds and pops as the settings handler does, refreshing the label and the
                    // Previous and Next buttons.
                    SelectPrevWorld();
                    InitLoadWorldScreen();
                    menuScreenStack.Pop();
                    break;

                case "nextWorld":
                    SelectNextWorld();
                    InitLoadWorldScreen();
                    menuScreenStack.Pop();
                    break;

                case "loadSelWorldServer":
                    // Loading is refused while no world file exists.
                    if (DetermineNumWorlds() == 0)
                    {
                        return;
                    }
                    loadWorldScheduled = 1;
                    break;

                case "loadSelWorld":
                    if (DetermineNumWorlds() == 0)
                    {
                        return;
                    }
                    loadWorldScheduled = 1;
                    break;

                case "delSelWorld":
                    // Removes the dump and any .spawnpos, .entities and .edescr files named after
                    // it.
                    ConstructWorldFilename();
                    Utils.DeleteFile(worldFilename);
                    string sp = string.Format("{0}.spawnpos", worldFilename);
                    if (Utils.FileExists(sp))
                    {
                        Utils.DeleteFile(sp);
                    }
                    sp = string.Format("{0}.entities", worldFilename);
                    if (Utils.FileExists(sp))
                    {
                        Utils.DeleteFile(sp);
                    }
                    sp = string.Format("{0}.edescr", worldFilename);
                    if (Utils.FileExists(sp))
                    {
                        Utils.DeleteFile(sp);
                    }
                    // With no worlds left the main screen is rebuilt, which hides Load World.
                    if (DetermineNumWorlds() == 0)
                    {
                        InitMainScreen();
                        break;
                    }
                    // Searches down from the deleted slot for a remaining world, then up from slot
                    // 0 if the bottom is reached. With worlds 1 and 3, deleting 1 reaches 0, then
                    // climbs through 1 and 2 to 3; deleting 3 stops at 1.
                    do
                    {
                        selectedWorld--;
                        worldFilename = string.Format("World{0}.dump", selectedWorld);
                    } while (!Utils.FileExists(worldFilename) && selectedWorld > 0);
                    if (selectedWorld == 0)
                    {
                        do
                        {
                            selectedWorld++;
                            worldFilename = string.Format("World{0}.dump", selectedWorld);
                        } while (!Utils.FileExists(worldFilename) && selectedWorld <= MaxNumWorlds);
                    }
                    InitLoadWorldScreen();
                    menuScreenStack.Pop();
                    break;

                case "backToMain":
                    InitMainScreen();
                    break;
            }
        }

        private void SetupScreen(string title, int row, int col)
        {
            // Starts every screen: clears both caches and records the screen being left.
            sb.Clear();
            asb.Clear();
            menuScreenStack.Push(CurScreen);
            // Tiles the background with 32-pixel squares of one 16-pixel atlas tile at (col, row),
            // in coordinates divided by 256; the far edges are scaled by 0.999 to stay just inside
            // the tile. For col 1, row 0, u runs from 0.0625 to about 0.1249 and v from 0 to about
            // 0.0624.
            for (int x = 0; x < Globals.ScrW; x += 32)
            {
                for (int y = 0; y < Globals.ScrH; y += 32)
                {
                    sb.AddSpr(new Sprite(x, y, 32, 32, col * 16 / 256f,
                        (col + 1) * 16 * 0.999f / 256f,
                        (row * 16) / 256f, ((row + 1) * 16) * 0.999f / 256f));
                }
            }
            // Centres the title on the assumption of about 12 pixels per character.
            sb.AddText(Globals.ScrW / 2 - 6 * title.Length, Globals.ScrH - 20, title);
        }

        private void UpdateSelectedWorldDisp()
        {
            // Shows Empty when no world file exists, otherwise the selected slot name without the
            // .dump suffix.
            string swd = DetermineNumWorlds() == 0
                             ? "Empty"
                             : string.Format("World{0}", selectedWorld);
            asb.Clear();
            asb.AddText((int)(Globals.ScrW / 2.0f - 80.0f), Globals.ScrH - 38, swd);
        }

        /// <summary>
        /// Moves selectedWorld down to the nearest existing slot; if none exists above 0, the
        /// original value is restored and worldFilename keeps the last name probed. With worlds 2
        /// and 5, starting from 5 it probes 4 and 3 and stops at 2.
        /// </summary>
        private void SelectPrevWorld()
        {
            int orgVal = selectedWorld;
            selectedWorld--;
            ConstructWorldFilename();
            while (!Utils.FileExists(worldFilename))
            {
                worldFilename = string.Format("World{0}.dump", --selectedWorld);
                if (selectedWorld < 1)
                {
                    selectedWorld = orgVal;
                    return;
                }
            }
        }

        /// <summary>
        /// Mirror of SelectPrevWorld, going upward and giving up once past MaxNumWorlds.
        /// </summary>
        private void SelectNextWorld()
        {
            int orgVal = selectedWorld;
            selectedWorld++;
            ConstructWorldFilename();
            while (!Utils.FileExists(worldFilename))
            {
                worldFilename = string.Format("World{0}.dump", ++selectedWorld);
                if (selectedWorld > MaxNumWorlds)
                {
                    selectedWorld = orgVal;
                    return;
                }
            }
        }

        private void AddConnectToSvMsg(string norStr)
        {
            sb.AddText(0, 0, norStr, 1.0f, true);
        }

        private void ConstructWorldFilename()
        {
            // Every save file name comes from the slot number here; slot 3 gives World3.dump.
            worldFilename = string.Format("World{0}.dump", selectedWorld);
        }

        /// <summary>
        /// Counts existing files in slots 1 to 64, so gaps between slots are allowed; each call
        /// makes one existence check per slot.
        /// </summary>
        public static int DetermineNumWorlds()
        {
            int x = 0;
            int ret = 0;
            for (; x < MaxNumWorlds; x++)
            {
                if (Utils.FileExists("World" + (x + 1) + ".dump"))
                {
                    ret++;
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the lowest slot with no file, or MaxNumWorlds when all 64 slots exist.
        /// </summary>
        public static int DetermineNextFreeSlot()
        {
            for (int x = 0; x < MaxNumWorlds; x++)
            {
                if (!Utils.FileExists("World" + (x + 1) + ".dump"))
                {
                    return x + 1;
                }
            }
            return MaxNumWorlds;
        }
    }
}
