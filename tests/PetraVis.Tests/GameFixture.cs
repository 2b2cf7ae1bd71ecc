using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using SteinkraftXNA;
using SteinkraftXNA.Framework;
using SteinkraftXNA.States;
using Xunit;

namespace PetraVis.Tests
{
    // One MainGame for all tests, on one thread of its own: its OpenGL context belongs to that thread.
    public sealed class GameFixture : IDisposable
    {
        /// <summary>
        /// Actions run one at a time, in the order they were added.
        /// </summary>
        private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        private readonly Thread thread;

        public MainGame Game;
        public State StartState;

        public GameFixture()
        {
            // saved worlds and settings of the tests go to a folder of their own
            Environment.SetEnvironmentVariable("XDG_DATA_HOME",
                Path.Combine(Path.GetTempPath(), "petravis-tests-" + Guid.NewGuid().ToString("N")));
            thread = new Thread(() =>
            {
                foreach (Action action in work.GetConsumingEnumerable())
                    action();
            });
            thread.Start();
            // One frame has to run before the start state exists.
            Run(() =>
            {
                Game = new MainGame();
                Game.RunOneFrame();
                StartState = Game.State;
            });
        }

        /// <summary>
        /// Runs the action on the game thread and blocks until it ends.
        /// </summary>
        public void Run(Action action)
        {
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            // Rethrows here with the original stack, so the test fails on the caller's thread.
            error?.Throw();
        }

        public void Dispose()
        {
            // The game is disposed on its own thread before the queue ends and the thread is
            // joined.
            Run(() => Game.Dispose());
            work.CompleteAdding();
            thread.Join();
        }

        // a new world of the given kind, made the game's state as MenuState does
        public LandscapeScene NewWorld(TerrainSource source, InputMethodType im = InputMethodType.Pc)
        {
            Globals.ActiveInputMethod = im;
            // VeryLow gives Terrain a near radius of 8.
            Globals.VisualDetail = VisualDetailType.VeryLow;
            var scene = new LandscapeScene(Game, 42, source);
            Game.State = scene;
            return scene;
        }

        public static Terrain TerrainOf(LandscapeScene scene)
        {
            return Field<Terrain>(scene, "terrain");
        }

        // points the camera from pos along dir and lets a frame pick the block under the crosshair
        public static void Aim(LandscapeScene scene, Vector3 pos, Vector3 dir)
        {
            PerspectiveCamera cam = scene.GetCamera();
            cam.Pos = pos;
            dir.Normalize();
            cam.Normal = dir;
            scene.ProcessMouseInput(0, 0, new MouseBtns(), 16);
            scene.Draw(16);
        }

        // frames of keyboard input with the given keys held
        public static void Keys(LandscapeScene scene, int frames, params Microsoft.Xna.Framework.Input.Keys[] keys)
        {
            for (int i = 0; i < frames; i++)
                scene.ProcessKeyboardInput(new Microsoft.Xna.Framework.Input.KeyboardState(keys), 16);
        }

        // a click of the left (dig) or right (put) mouse button
        public static void Click(LandscapeScene scene, bool left)
        {
            scene.ProcessMouseInput(0, 0, new MouseBtns(left, false, !left), 16);
            scene.ProcessMouseInput(0, 0, new MouseBtns(), 16);
        }

        // a press on the menu at (x, y), y counted from the bottom as MenuState takes it
        public static void Press(MenuState menu, int x, int y)
        {
            menu.ProcessNoTouch();
            menu.ProcessTouch(x, y, 16);
        }

        /// <summary>
        /// Walks up the base types because GetField does not return private fields declared in a
        /// base class. An unknown name ends in a NullReferenceException once the walk passes
        /// object.
        /// </summary>
        public static T Field<T>(object o, string name)
        {
            Type type = o.GetType();
            FieldInfo field = null;
            while (field == null)
            {
                field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                type = type.BaseType;
            }
            return (T) field.GetValue(o);
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
