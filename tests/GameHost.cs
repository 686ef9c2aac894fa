/*
 * Hosts one running game for a whole test collection: the constructor starts the launcher on a
 * thread of its own, waits for the game instance to appear and adds a component that counts
 * updates. Every other member goes through OnGameThread, which passes an action to the framework's
 * non-public BlockOnUIThread, so tests read and write the game between frames. Touches go in
 * through the non-public TouchPanel.AddEvent, and WaitFrames and WaitUntil pace the test by the
 * Frames counter. Dispose asks the game to exit and deletes the data folder.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using PeriluneCore;
using Xunit;

namespace Perilune.Tests;

/// <summary>
/// Starts the program as its launcher does (ActivitySplash, then ActivityMain creating and
/// running PeriluneGame) on a thread of its own, with the preferences in a fresh data folder, and
/// lets a test act on the game thread between frames: touches in, the game's own state out.
/// </summary>
public sealed class GameHost : IDisposable
{
    /// <summary>
    /// These internal framework members are found once by reflection and invoked on every call
    /// below.
    /// </summary>
    private static readonly Type ThreadingType = typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Threading");
    private static readonly MethodInfo BlockOnUIThread = ThreadingType.GetMethod("BlockOnUIThread",
        BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(Action) }, null);
    private static readonly MethodInfo AddTouchEvent = typeof(TouchPanel).GetMethod("AddEvent",
        BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) }, null);

    private readonly Thread _thread;
    private Exception _failure;
    /// <summary>
    /// Incremented on each press, so every touch gets an id not used before.
    /// </summary>
    private int _nextTouchId = 100;

    /// <summary>
    /// A new folder name on each run; the game saves its preferences under it in
    /// Perilune/preferences.
    /// </summary>
    public string DataFolder { get; } = Path.Combine(Path.GetTempPath(), "perilune-tests-" + Guid.NewGuid().ToString("N"));

    public PeriluneGame Game { get; private set; }

    public long Frames { get; private set; }

    public GameHost()
    {
        // Pointing XDG_DATA_HOME at the fresh folder before the launcher starts makes the game
        // read and write its data there.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
        _thread = new Thread(() =>
        {
            try
            {
                // Forces the threading type's static initialisation to run on this thread, before
                // the launcher starts the game.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(ThreadingType.TypeHandle);
                Android.App.Launcher.Main();
            }
            catch (Exception e)
            {
                // Kept so that later failures can report why the game thread ended.
                _failure = e;
            }
        });
        _thread.Start();

        var deadline = DateTime.UtcNow.AddSeconds(60);
        // Polls every 100 ms for the game's non-public static Instance, and fails if 60 s pass or
        // the thread has died.
        while (Game == null)
        {
            Assert.True(DateTime.UtcNow < deadline && _thread.IsAlive, "the game did not start: " + _failure);
            Thread.Sleep(100);
            Game = (PeriluneGame)typeof(Game).GetProperty("Instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        // The counter is added on the game thread; then two frames are awaited so Frames is known
        // to be counting.
        OnGameThread(() => Game.Components.Add(new FrameCounter(this)));
        WaitFrames(2);
    }

    private class FrameCounter : GameComponent
    {
        private readonly GameHost _host;

        public FrameCounter(GameHost host) : base(host.Game)
        {
            _host = host;
        }

        public override void Update(GameTime gameTime)
        {
            // Runs once per game update, so Frames counts updates, the unit every wait in the
            // tests uses.
            _host.Frames++;
        }
    }

    public void OnGameThread(Action action)
    {
        Assert.True(_thread.IsAlive, "the game stopped: " + _failure);
        // Blocks the test thread until the action has run on the game thread.
        BlockOnUIThread.Invoke(null, new object[] { action });
    }

    public T OnGameThread<T>(Func<T> read)
    {
        T value = default;
        // The value is captured by the closure because the action itself returns nothing.
        OnGameThread(() => { value = read(); });
        return value;
    }

    public void WaitFrames(int count)
    {
        var target = Frames + count;
        // The timeout grows with the count in whole seconds: 5 frames allow 60 s and 120 frames
        // allow 72 s.
        var deadline = DateTime.UtcNow.AddSeconds(60 + count / 10);
        while (Frames < target)
        {
            Assert.True(_thread.IsAlive, "the game stopped: " + _failure);
            Assert.True(DateTime.UtcNow < deadline, "the game stopped drawing frames");
            Thread.Sleep(5);
        }
    }

    /// <summary>Waits until the condition holds on the game thread, checking once a frame.</summary>
    public void WaitUntil(Func<bool> condition, int maxFrames = 2000)
    {
        // Checks up to maxFrames times, waiting one frame after each failed check.
        for (var i = 0; i < maxFrames; i++)
        {
            if (OnGameThread(condition))
            {
                return;
            }
            WaitFrames(1);
        }
        Assert.Fail("the condition did not come about");
    }

    public int Press(Vector2 position)
    {
        var id = _nextTouchId++;
        Touch(id, TouchLocationState.Pressed, position);
        return id;
    }

    public void Drag(int id, Vector2 position) => Touch(id, TouchLocationState.Moved, position);

    public void Release(int id, Vector2 position) => Touch(id, TouchLocationState.Released, position);

    public void Tap(Vector2 position) => Release(Press(position), position);

    public void Tap(Rectangle rectangle) => Tap(rectangle.Center.ToVector2());

    private void Touch(int id, TouchLocationState state, Vector2 position)
    {
        // Each touch is followed by two frames, so the game has handled it before the next step.
        OnGameThread(() => AddTouchEvent.Invoke(null, new object[] { id, state, position }));
        WaitFrames(2);
    }

    /// <summary>Draws a frame and reads it back: whether the colour shows inside the rectangle.</summary>
    public bool Shows(Color colour, Rectangle area)
    {
        return OnGameThread(() =>
        {
            // A fresh frame is drawn first, so the pixels read show the current state; the area
            // must lie inside the back buffer.
            Game.RunOneFrame();
            var width = Game.GraphicsDevice.PresentationParameters.BackBufferWidth;
            var pixels = new Color[width * Game.GraphicsDevice.PresentationParameters.BackBufferHeight];
            Game.GraphicsDevice.GetBackBufferData(pixels);
            for (var y = area.Top; y < area.Bottom; y++)
            {
                for (var x = area.Left; x < area.Right; x++)
                {
                    // The buffer is row-major, and a pixel only counts when it matches the colour
                    // exactly.
                    if (pixels[y * width + x] == colour)
                    {
                        return true;
                    }
                }
            }
            return false;
        });
    }

    /// <summary>A private field of the game or of one of its parts.</summary>
    public static T Field<T>(object owner, string name)
    {
        // Looks up a non-public instance field by name on the owner's runtime type.
        return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    public T Field<T>(string name) => OnGameThread(() => Field<T>(Game, name));

    /// <summary>A hit rectangle of one of the game's menus, e.g. ("_mainMenu", "_flyRectangle").</summary>
    public Rectangle Button(string menu, string rectangle) =>
        OnGameThread(() => Field<Rectangle>(Field<object>(Game, menu), rectangle));

    public void Dispose()
    {
        if (_thread.IsAlive)
        {
            OnGameThread(() => Game.Exit());
            // Waits up to 30 s for the game thread to end after Exit is asked for.
            _thread.Join(TimeSpan.FromSeconds(30));
        }
        if (Directory.Exists(DataFolder))
        {
            Directory.Delete(DataFolder, true);
        }
    }
}

/// <summary>
/// Puts one GameHost in the "Game" collection, so every test class in it shares the same game and
/// xUnit runs them one at a time.
/// </summary>
[CollectionDefinition("Game")]
public class GameCollection : ICollectionFixture<GameHost>
{
}
