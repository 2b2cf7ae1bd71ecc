using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using SteinkraftXNA;
using SteinkraftXNA.Framework;
using SteinkraftXNA.States;
using Xunit;

namespace PetraVis.Tests
{
    // One MainGame for all tests, on one thread of its own: its OpenGL context belongs to that thread.
    public sealed class GameFixture : IDisposable
    {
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
            Run(() =>
            {
                Game = new MainGame();
                Game.RunOneFrame();
                StartState = Game.State;
            });
        }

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
            error?.Throw();
        }

        public void Dispose()
        {
            Run(() => Game.Dispose());
            work.CompleteAdding();
            thread.Join();
        }

        // a new world of the given kind, made the game's state as MenuState does
        public LandscapeScene NewWorld(TerrainSource source, InputMethodType im = InputMethodType.Pc)
        {
            Globals.ActiveInputMethod = im;
            Globals.VisualDetail = VisualDetailType.VeryLow;
            var scene = new LandscapeScene(Game, 42, source);
            Game.State = scene;
            return scene;
        }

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
