/*
 * Drives MenuState through presses at fixed button positions, each test running on the fixture's
 * game thread through f.Run. Saved worlds and the settings file stay in the fixture's data folder
 * from one test to the next. Tests that depend on whether a world exists therefore delete the
 * saved worlds first, and the settings test writes back a value at its end. Menu makes a new
 * MenuState the game's state; its flag forces the Load World button to be shown.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using SteinkraftXNA;
using SteinkraftXNA.Framework;
using SteinkraftXNA.States;
using Xunit;

namespace PetraVis.Tests
{
    [Collection("Game")]
    public class MenuTests
    {
        // button centres, y counted from the bottom: the main menu's column, then the load screen's
        private const int NewWorldY = 366, LoadWorldY = 290, SettingsY = 214, FlatY = 214;
        private const int LoadSelWorldY = 250, DelSelWorldY = 174;
        private readonly GameFixture f;

        public MenuTests(GameFixture f)
        {
            this.f = f;
        }

        private MenuState Menu(bool forceShowLoadBtn)
        {
            var menu = new MenuState(f.Game, forceShowLoadBtn);
            f.Game.State = menu;
            return menu;
        }

        private static void DeleteSavedWorlds()
        {
            // Covers World1 to World64, each with its main dump and its .entities and .spawnpos
            // files.
            for (int n = 1; n <= 64; n++)
                foreach (string suffix in new[] { "", ".entities", ".spawnpos" })
                    if (Utils.FileExists("World" + n + ".dump" + suffix))
                        Utils.DeleteFile("World" + n + ".dump" + suffix);
        }

        [Fact]
        public void MenuButtonsOpenTheirScreensAndLoadWorldIsShownOnlyWhenThereIsAWorld()
        {
            f.Run(() =>
            {
                Menu(false);
                DeleteSavedWorlds();
                // This menu is built after the deletion, so it sees no saved world; the one built
                // before it only replaces whatever state the previous test left.
                MenuState menu = Menu(false);
                // With no saved world and no forced flag, a press where Load World would be leaves
                // the main screen open.
                GameFixture.Press(menu, 400, LoadWorldY);
                Assert.Equal(MenuScreenType.Main, menu.CurScreen);
                GameFixture.Press(menu, 400, SettingsY);
                Assert.Equal(MenuScreenType.Settings, menu.CurScreen);

                menu = Menu(true);
                GameFixture.Press(menu, 400, LoadWorldY);
                Assert.Equal(MenuScreenType.LoadWorld, menu.CurScreen);

                menu = Menu(false);
                GameFixture.Press(menu, 400, NewWorldY);
                Assert.Equal(MenuScreenType.NewWorld, menu.CurScreen);
                // FlatY equals SettingsY; on the new world screen the same spot is the Flat
                // button.
                GameFixture.Press(menu, 400, FlatY);
                // Two frames are drawn after choosing Flat, and the test expects the game's state
                // to be a LandscapeScene by then.
                menu.Draw(16);
                menu.Draw(16);
                var scene = Assert.IsType<LandscapeScene>(f.Game.State);
                // In the flat world the block at height 0 is 1 and height 1 is empty.
                Assert.Equal(1, GameFixture.TerrainOf(scene).Get(10, 0, 10));
                Assert.Equal(0, GameFixture.TerrainOf(scene).Get(10, 1, 10));

                Assert.False(f.Game.IsMouseVisible);

                menu = Menu(false);
                // Entering a menu shows the mouse, and Space in the menu leads to a LandscapeScene
                // with the mouse hidden again.
                Assert.True(f.Game.IsMouseVisible);
                menu.ProcessKeyboardInput(new KeyboardState(Keys.Space), 16);
                Assert.IsType<LandscapeScene>(f.Game.State);
                Assert.False(f.Game.IsMouseVisible);
            });
        }

        [Fact]
        public void LeavingAWorldSavesItAndLoadWorldBringsItBackOrDeletesIt()
        {
            f.Run(() =>
            {
                Menu(false);
                DeleteSavedWorlds();
                var scene = f.NewWorld(TerrainSource.Flat);
                Terrain t = GameFixture.TerrainOf(scene);
                // A block, a torch and a camera position at half-block offsets give each of the
                // three saved files something to check.
                t.Set(100, 5, 100, 7);
                t.AddEntity(new Entity(100, 5, 101, EntityType.Torch, CubeFace.Top));
                scene.GetCamera().Pos = new Vector3(100.5f, 9f, 90.5f);

                // O leaves the world for the menu and is expected to write all three files of
                // World1.
                scene.ProcessKeyboardInput(new KeyboardState(Keys.O), 16);
                var menu = Assert.IsType<MenuState>(f.Game.State);
                Assert.True(Utils.FileExists("World1.dump"));
                Assert.True(Utils.FileExists("World1.dump.entities"));
                Assert.True(Utils.FileExists("World1.dump.spawnpos"));

                GameFixture.Press(menu, 400, LoadWorldY);
                GameFixture.Press(menu, 400, LoadSelWorldY);
                menu.Draw(16);
                menu.Draw(16);
                scene = Assert.IsType<LandscapeScene>(f.Game.State);
                t = GameFixture.TerrainOf(scene);
                Assert.Equal(7, t.Get(100, 5, 100));
                Assert.Equal(0, t.Get(100, 1, 100));
                Assert.Equal(EntityType.Torch, t.GetEntitiesAtPos(100, 5, 101).Single().Type);
                // The camera was at 100.5, 9, 90.5 and is expected back at 100, 9, 90, so the
                // loaded position drops the halves.
                Assert.Equal(new Vector3(100f, 9f, 90f), scene.GetCamera().Pos);

                menu = Menu(false);
                GameFixture.Press(menu, 400, LoadWorldY);
                // Delete Selected World removes all three files and returns to the main screen.
                GameFixture.Press(menu, 400, DelSelWorldY);
                Assert.False(Utils.FileExists("World1.dump"));
                Assert.False(Utils.FileExists("World1.dump.entities"));
                Assert.False(Utils.FileExists("World1.dump.spawnpos"));
                Assert.Equal(MenuScreenType.Main, menu.CurScreen);
            });
        }

        [Fact]
        public void SettingsBackWritesThemAndANewMenuReadsThem()
        {
            f.Run(() =>
            {
                MenuState menu = Menu(false);
                GameFixture.Press(menu, 400, SettingsY);
                GameFixture.Press(menu, 400, 62);   // Very High
                GameFixture.Press(menu, 95, 138);   // PC
                GameFixture.Press(menu, 715, 442);  // Back
                Assert.Equal(MenuScreenType.Main, menu.CurScreen);
                Assert.True(Utils.FileExists("general.settings"));

                // The globals are changed by hand so the values checked below can only come from
                // the file the new menu reads.
                Globals.VisualDetail = VisualDetailType.Low;
                Globals.ActiveInputMethod = InputMethodType.Default;
                Menu(false);
                Assert.Equal(VisualDetailType.VeryHigh, Globals.VisualDetail);
                Assert.Equal(InputMethodType.Pc, Globals.ActiveInputMethod);

                // VeryLow is saved back, so menus built by later tests read the detail level the
                // fixture's worlds use.
                Globals.VisualDetail = VisualDetailType.VeryLow;
                MenuState.SaveSettings();
            });
        }

        [Fact]
        public void BackButtonStepsBackThroughTheMenuScreens()
        {
            f.Run(() =>
            {
                MenuState menu = Menu(false);
                GameFixture.Press(menu, 400, NewWorldY);
                // Back on the new world screen is expected to return false and show the main
                // screen.
                Assert.False(menu.ProcessBackButton());
                Assert.Equal(MenuScreenType.Main, menu.CurScreen);
                // a setting changed on its screen is no step of its own
                GameFixture.Press(menu, 400, SettingsY);
                GameFixture.Press(menu, 400, 366);  // Very Low
                menu.ProcessBackButton();
                Assert.Equal(MenuScreenType.Main, menu.CurScreen);
                // Back on the main screen leaves the menu for the splash state.
                menu.ProcessBackButton();
                Assert.IsType<SplashState>(f.Game.State);
            });
        }
    }
}
