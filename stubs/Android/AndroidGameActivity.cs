// Stand-in for MonoGame's Android activity. The game's view is the content view: MonoGame's
// desktop flavour registers no View service and draws in its own window, so the game running in
// this activity is the one shown. The touchscreen is the mouse: the left button going down,
// dragging and coming up become TouchPanel Pressed, Moved and Released for one touch, once a
// frame while the game runs.

using System.Reflection;
using Android.Views;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace Microsoft.Xna.Framework
{
    public class AndroidGameActivity : Android.App.Activity
    {
        private const int TouchId = 1;

        // DesktopGL does not feed TouchPanel; this is its own way in.
        private static readonly MethodInfo AddTouchEvent = typeof(TouchPanel).GetMethod("AddEvent",
            BindingFlags.NonPublic | BindingFlags.Static, null,
            new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) }, null);

        public override void SetContentView(View view)
        {
            base.SetContentView(view);
            var game = (Game)typeof(Game).GetProperty("Instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            game.Components.Add(new Touchscreen(game));
        }

        private class Touchscreen : GameComponent
        {
            private bool _down;
            private Point _position;

            public Touchscreen(Game game) : base(game)
            {
            }

            public override void Update(GameTime gameTime)
            {
                var mouse = Mouse.GetState();
                var pressed = mouse.LeftButton == ButtonState.Pressed;
                if (pressed != _down)
                {
                    AddTouchEvent.Invoke(null, new object[] { TouchId, pressed ? TouchLocationState.Pressed : TouchLocationState.Released, mouse.Position.ToVector2() });
                }
                else if (pressed && mouse.Position != _position)
                {
                    AddTouchEvent.Invoke(null, new object[] { TouchId, TouchLocationState.Moved, mouse.Position.ToVector2() });
                }

                _down = pressed;
                _position = mouse.Position;
            }
        }
    }
}
