// Stand-in for MonoGame's Android activity. The game's view is the content view: MonoGame's
// desktop flavour registers no View service and draws in its own window, so the game running in
// this activity is the one shown. The touchscreen is the mouse: the left button going down,
// dragging and coming up become TouchPanel Pressed, Moved and Released for one touch, once a
// frame while the game runs.

using System.Reflection;
using Android.Views;
using Microsoft.Xna.Framework.Input.Touch;

namespace Microsoft.Xna.Framework
{
    public class AndroidGameActivity : Android.App.Activity
    {
        private const int TouchId = 1;
        private const int LeftButton = 1;

        // DesktopGL does not feed TouchPanel; this is its own way in.
        private static readonly MethodInfo AddTouchEvent = typeof(TouchPanel).GetMethod("AddEvent",
            BindingFlags.NonPublic | BindingFlags.Static, null,
            new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) }, null);

        // SDL's mouse state of the game window (MonoGame's Mouse.GetState reads the global pointer,
        // which does not follow a drag with the button held).
        private static readonly System.Delegate GetWindowMouseState = (System.Delegate)typeof(Game).Assembly
            .GetType("Sdl+Mouse").GetField("GetState").GetValue(null);

        public override void SetContentView(View view)
        {
            base.SetContentView(view);
            var game = (Game)typeof(Game).GetProperty("Instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            game.Components.Add(new Touchscreen(game));
        }

        private class Touchscreen : GameComponent
        {
            private bool _down;
            private Vector2 _position;

            public Touchscreen(Game game) : base(game)
            {
            }

            public override void Update(GameTime gameTime)
            {
                var coordinates = new object[] { 0, 0 };
                var pressed = (System.Convert.ToInt32(GetWindowMouseState.DynamicInvoke(coordinates)) & LeftButton) != 0;
                var position = new Vector2((int)coordinates[0], (int)coordinates[1]);
                if (pressed != _down)
                {
                    AddTouchEvent.Invoke(null, new object[] { TouchId, pressed ? TouchLocationState.Pressed : TouchLocationState.Released, position });
                }
                else if (pressed && position != _position)
                {
                    AddTouchEvent.Invoke(null, new object[] { TouchId, TouchLocationState.Moved, position });
                }

                _down = pressed;
                _position = position;
            }
        }
    }
}
