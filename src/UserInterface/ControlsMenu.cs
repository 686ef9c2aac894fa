/*
 * Provides on-screen touch controls: fixed hit regions, icon buttons, two virtual joysticks, a
 * zoom strip and a tappable score, all laid out once from the viewport size and pixelScale.
 * RegisterPress hit-tests a new touch and records which region it began in under the touch
 * identifier. RegisterDrag turns that touch's movement from its press point into the public
 * joystick, zoom and free-flight outputs. RegisterRelease either returns a one-shot button
 * response or resets the matching output. Each call re-checks the visibility rules from
 * replayActive, cameraMode and the hide flag, so a button hidden by the time of release gives no
 * response; Draw shows the current quadrant and octant.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PeriluneCore.Utility.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using Enums = PeriluneCore.UserInterface.Enums;

namespace PeriluneCore.UserInterface
{
    public class ControlsMenu
    {
        /// <summary>
        /// Records the region a touch began in; RegisterDrag and RegisterRelease switch on it,
        /// whatever the touch later moves over.
        /// </summary>
        private enum InteractionContext
        {
            // The Pause button.
            Pause,

            // The toggle HUD mode button.
            ToggleHudMode,

            // The change camera button.
            ChangeCamera,

            // The reset camera button.
            ResetCamera,

            // The replay back button.
            ReplayBack,

            // The replay forward button.
            ReplayForward,

            // The rudder/throttle joystick.
            RudderThrottle,

            // The main joystick.
            Stick,

            // The score.
            Score,

            // The zoom pad.
            ZoomPad,

            // The left half of the screen during a freeflight camera.
            FreeFlightCameraLeftStick,

            // The right half of the screen during a freeflight camera.
            FreeFlightCameraRightStick
        }

        // The score.
        private string _score;

        /// <summary>
        /// Tint for the button icons and the score text; the joysticks are drawn in
        /// half-transparent white instead.
        /// </summary>
        public Color TextColour { get; set; }

        /// <summary>
        /// Multiplies every layout distance and sprite scale, e.g. at 2 a 48-unit button is 96
        /// pixels square.
        /// </summary>
        private readonly float _pixelScale;

        /// <summary>
        /// One entry per touch that began in a region, found by identifier with FirstOrDefault;
        /// RegisterPress does not check for duplicates, so a repeated identifier adds a second
        /// entry and lookups see the first.
        /// </summary>
        private readonly List<Interaction<InteractionContext>> _activeInteractions;

        /// <summary>
        /// Used both to measure the score for its rectangle and to draw it, so the two stay
        /// consistent.
        /// </summary>
        private readonly SpriteFont _font;

        /// <summary>
        /// Sprite sheet: 32x32 button icons are taken from rows at y 0 and 32, the 128x128 joystick
        /// images from the row at y 384.
        /// </summary>
        public Texture2D IconsTexture { get; set; }

        /// <summary>
        /// Null while centred or inside the dead zone, else 0 to 3 clockwise from up: 0 up, 1
        /// right, 2 down, 3 left on screen.
        /// </summary>
        public int? RudderThrottleQuadrant { get; set; }

        /// <summary>
        /// Null while centred, else 0 to 7 clockwise from up in 45-degree steps.
        /// </summary>
        public int? StickOctant { get; set; }

        /// <summary>
        /// Setting a value recomputes the centred hit rectangle; setting null keeps the old
        /// rectangle, but Draw and RegisterPress skip the score while it is null.
        /// </summary>
        public string Score
        {
            get => _score;

            set
            {
                // Update the score rectangle.
                if (value != null)
                {
                    // Scaled because the text is drawn at pixelScale, so the hit box matches what
                    // is seen.
                    var scoreDimensions = _font.MeasureString(value) * _pixelScale;
                    // Centres the text on screen, e.g. an 800x480 view with 100x20 text gives a
                    // rectangle at (350, 230), 100 by 20.
                    _scoreRectangle = new Rectangle((int)((_screenDimensions.X - scoreDimensions.X) / 2), (int)((_screenDimensions.Y - scoreDimensions.Y) / 2), (int)scoreDimensions.X, (int)scoreDimensions.Y);
                }

                _score = value;
            }
        }

        /// <summary>
        /// Vertical drag distance in pixels from the press point, positive downward; 0 when no zoom
        /// drag is active.
        /// </summary>
        public float ZoomPadDelta { get; set; }

        /// <summary>
        /// Drag vector from the press point with no dead zone; null when no left-half free-flight
        /// drag is active.
        /// </summary>
        public Vector2? FreeFlightCameraLeftStickOffset { get; set; }

        public Vector2? FreeFlightCameraRightStickOffset { get; set; }

        /// <summary>
        /// Captured once in the constructor; none of the layout below is recomputed if the viewport
        /// later changes.
        /// </summary>
        private readonly Vector2 _screenDimensions;

        /// <summary>
        /// Buttons are 48-unit squares: pause over toggle HUD at top left, change camera over reset
        /// camera at top right, replay back and forward side by side at the bottom, meeting at the
        /// horizontal centre.
        /// </summary>
        private readonly Rectangle _pauseRectangle;

        private readonly Rectangle _toggleHudModeRectangle;

        private readonly Rectangle _changeCameraRectangle;

        private readonly Rectangle _resetCameraRectangle;

        private readonly Rectangle _replayBackRectangle;

        private readonly Rectangle _replayForwardRectangle;

        /// <summary>
        /// Centre of the drawn left joystick and of its 64-unit press circle, 80 units in from the
        /// left and bottom edges.
        /// </summary>
        private readonly Vector2 _rudderThrottleNeutralPosition;

        /// <summary>
        /// Mirror of the left joystick at the bottom right.
        /// </summary>
        private readonly Vector2 _stickNeutralPosition;

        /// <summary>
        /// Right-edge strip starting below the two right-hand buttons at 96 units and stopping 160
        /// units above the bottom, so it stays clear of the stick circle (top at 144 units up);
        /// e.g. scale 1 and height 480 gives y 96, height 224.
        /// </summary>
        private readonly Rectangle _zoomPadRectangleWithStick;

        /// <summary>
        /// Same strip running down to the bottom edge, used whenever the shorter one is not.
        /// </summary>
        private readonly Rectangle _zoomPadRectangleWithoutStick;

        /// <summary>
        /// Left and right halves of the screen, only hit-tested in free-flight replay.
        /// </summary>
        private readonly Rectangle _freeFlightCameraLeftStickRectangle;

        private readonly Rectangle _freeFlightCameraRightStickRectangle;

        /// <summary>
        /// Empty until a non-null Score is first set.
        /// </summary>
        private Rectangle _scoreRectangle;

        public ControlsMenu(Color textColour, SpriteFont font, Texture2D iconsTexture, GraphicsDevice graphicsDevice, float pixelScale)
        {
            _pixelScale = pixelScale;
            _activeInteractions = new List<Interaction<InteractionContext>>();

            _font = font;

            // Every rectangle and centre below derives from this size and pixelScale.
            _screenDimensions = new Vector2(graphicsDevice.Viewport.Bounds.Width, graphicsDevice.Viewport.Bounds.Height);
            _pauseRectangle = new Rectangle(0, 0, (int)(48 * _pixelScale), (int)(48 * _pixelScale));
            _toggleHudModeRectangle = new Rectangle(0, (int)(48 * _pixelScale), (int)(48 * _pixelScale), (int)(48 * _pixelScale));
            _changeCameraRectangle = new Rectangle((int)(graphicsDevice.Viewport.Bounds.Width - 48 * _pixelScale), 0, (int)(48 * _pixelScale), (int)(48 * _pixelScale));
            _resetCameraRectangle = new Rectangle((int)(graphicsDevice.Viewport.Bounds.Width - 48 * _pixelScale), (int)(48 * _pixelScale), (int)(48 * _pixelScale), (int)(48 * _pixelScale));
            _replayBackRectangle = new Rectangle((int)(graphicsDevice.Viewport.Bounds.Width / 2f - 48 * _pixelScale), (int)(graphicsDevice.Viewport.Bounds.Height - 48 * _pixelScale), (int)(48 * _pixelScale), (int)(48 * _pixelScale));
            _replayForwardRectangle = new Rectangle(graphicsDevice.Viewport.Bounds.Width / 2, (int)(graphicsDevice.Viewport.Bounds.Height - 48 * _pixelScale), (int)(48 * _pixelScale), (int)(48 * _pixelScale));
            _rudderThrottleNeutralPosition = new Vector2(80 * _pixelScale, graphicsDevice.Viewport.Bounds.Height - 80 * _pixelScale);
            _stickNeutralPosition = new Vector2(graphicsDevice.Viewport.Bounds.Width - 80 * _pixelScale, graphicsDevice.Viewport.Bounds.Height - 80 * _pixelScale);
            _zoomPadRectangleWithStick = new Rectangle((int)(graphicsDevice.Viewport.Bounds.Width - 48 * _pixelScale), (int)(96 * _pixelScale), (int)(48 * _pixelScale), (int)(graphicsDevice.Viewport.Bounds.Height - 96 * _pixelScale - 160 * _pixelScale));
            _zoomPadRectangleWithoutStick = new Rectangle((int)(graphicsDevice.Viewport.Bounds.Width - 48 * _pixelScale), (int)(96 * _pixelScale), (int)(48 * _pixelScale), (int)(graphicsDevice.Viewport.Bounds.Height - 96 * _pixelScale));
            _freeFlightCameraLeftStickRectangle = new Rectangle(0, 0, graphicsDevice.Viewport.Bounds.Width / 2, graphicsDevice.Viewport.Bounds.Height);
            _freeFlightCameraRightStickRectangle = new Rectangle(graphicsDevice.Viewport.Bounds.Width / 2, 0, graphicsDevice.Viewport.Bounds.Width / 2, graphicsDevice.Viewport.Bounds.Height);

            TextColour = textColour;
            IconsTexture = iconsTexture;
        }

        /// <summary>
        /// Drops every tracked touch and returns all outputs to neutral, leaving Score alone; after
        /// it, releases of touches held before the call find no entry and return null.
        /// </summary>
        private void CleanState()
        {
            _activeInteractions.Clear();

            RudderThrottleQuadrant = null;
            StickOctant = null;

            ZoomPadDelta = 0.0f;

            FreeFlightCameraLeftStickOffset = null;
            FreeFlightCameraRightStickOffset = null;
        }

        /// <summary>
        /// Each icon is placed 8 units into its 48-unit square and drawn from a 32-pixel source at
        /// pixelScale, so 8 + 32 + 8 centres it; the visibility tests match those in RegisterPress.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, bool replayActive, CameraMode cameraMode, bool forceHideResetCameraButton)
        {
            // Interface icons.
            spriteBatch.Draw(IconsTexture, new Vector2(_pauseRectangle.X + 8 * _pixelScale, _pauseRectangle.Y + 8 * _pixelScale), new Rectangle(0, 32, 32, 32), TextColour, 0.0f, Vector2.Zero, _pixelScale, SpriteEffects.None, 0.0f);
            // Toggle HUD appears only in these three camera modes; press and release use the same
            // test.
            if (cameraMode == CameraMode.Onboard || cameraMode == CameraMode.Spot || cameraMode == CameraMode.FixedExternal)
            {
                spriteBatch.Draw(IconsTexture, new Vector2(_toggleHudModeRectangle.X + 8 * _pixelScale, _toggleHudModeRectangle.Y + 8 * _pixelScale), new Rectangle(128, 32, 32, 32), TextColour, 0.0f, Vector2.Zero, _pixelScale, SpriteEffects.None, 0.0f);
            }
            spriteBatch.Draw(IconsTexture, new Vector2(_changeCameraRectangle.X + 8 * _pixelScale, _changeCameraRectangle.Y + 8 * _pixelScale), new Rectangle(32, 32, 32, 32), TextColour, 0.0f, Vector2.Zero, _pixelScale, SpriteEffects.None, 0.0f);
            if (!forceHideResetCameraButton && (cameraMode != CameraMode.FixedExternal))
            {
                spriteBatch.Draw(IconsTexture, new Vector2(_resetCameraRectangle.X + 8 * _pixelScale, _resetCameraRectangle.Y + 8 * _pixelScale), new Rectangle(64, 32, 32, 32), TextColour, 0.0f, Vector2.Zero, _pixelScale, SpriteEffects.None, 0.0f);
            }
            // During replay only the buttons and replay arrows are drawn, and the early return
            // skips the joysticks and score, matching RegisterPress, which ignores those regions
            // in replay.
            if (replayActive)
            {
                spriteBatch.Draw(IconsTexture, new Vector2(_replayBackRectangle.X + 8 * _pixelScale, _replayBackRectangle.Y + 8 * _pixelScale), new Rectangle(64, 0, 32, 32), TextColour, 0.0f, Vector2.Zero, _pixelScale, SpriteEffects.None, 0.0f);
                spriteBatch.Draw(IconsTexture, new Vector2(_replayForwardRectangle.X + 8 * _pixelScale, _replayForwardRectangle.Y + 8 * _pixelScale), new Rectangle(96, 0, 32, 32), TextColour, 0.0f, Vector2.Zero, _pixelScale, SpriteEffects.None, 0.0f);

                return;
            }

            // Rudder/throttle joystick.
            var rudderThrottleOffset = Vector2.Zero;
            if (RudderThrottleQuadrant is int rudderThrottleQuadrant)
            {
                // E.g. quadrant 1 gives pi/2, so the offset is (1, 0) times 20 units and the knob
                // shifts right.
                var rudderThrottleAngle = rudderThrottleQuadrant * Math.PI / 2.0d;
                rudderThrottleOffset = new Vector2((float)Math.Sin(rudderThrottleAngle), -(float)Math.Cos(rudderThrottleAngle)) * 20 * _pixelScale;
            }
            // The origin of (64, 64) centres the 128-pixel sprite on the neutral point.
            spriteBatch.Draw(IconsTexture, _rudderThrottleNeutralPosition + rudderThrottleOffset, new Rectangle(128, 384, 128, 128), Color.White * 0.5f, 0.0f, new Vector2(64.0f, 64.0f), _pixelScale, SpriteEffects.None, 0.0f);

            // Main joystick.
            if (cameraMode != CameraMode.Eva)
            {
                var joystickOffset = Vector2.Zero;
                if (StickOctant is int stickOctant)
                {
                    // E.g. octant 3 gives 135 degrees, an offset of about (0.71, 0.71) times 20
                    // units, down and right.
                    var joystickAngle = stickOctant * Math.PI / 4.0d;
                    joystickOffset = new Vector2((float)Math.Sin(joystickAngle), -(float)Math.Cos(joystickAngle)) * 20 * _pixelScale;
                }
                spriteBatch.Draw(IconsTexture, _stickNeutralPosition + joystickOffset, new Rectangle(0, 384, 128, 128), Color.White * 0.5f, 0.0f, new Vector2(64.0f, 64.0f), _pixelScale, SpriteEffects.None, 0.0f);
            }

            // Score.
            if (Score != null)
            {
                spriteBatch.DrawString(_font, Score, new Vector2(_scoreRectangle.X, _scoreRectangle.Y), TextColour, 0.0f, Vector2.Zero, _pixelScale, SpriteEffects.None, 0.0f);
            }
        }

        /// <summary>
        /// The first matching branch wins, so order settles overlaps: buttons come before the
        /// joysticks, and in free-flight outside replay the full-height zoom strip overlaps the
        /// stick circle, but presses inside the circle go to the stick. Buttons and the zoom strip
        /// also precede the screen halves.
        /// </summary>
        public void RegisterPress(int interactionIdentifier, Vector2 pressPosition, bool replayActive, CameraMode cameraMode, bool forceHideResetCameraButton)
        {
            // The shorter strip is chosen only in Spot mode outside replay; every other case uses
            // the full-height one.
            var zoomPadRectangle = (!replayActive && (cameraMode == CameraMode.Spot)) ? _zoomPadRectangleWithStick : _zoomPadRectangleWithoutStick;
            InteractionContext? context = null;
            if (_pauseRectangle.Contains(pressPosition.X, pressPosition.Y))
            {
                context = InteractionContext.Pause;
            }
            else if ((cameraMode == CameraMode.Onboard || cameraMode == CameraMode.Spot || cameraMode == CameraMode.FixedExternal) && _toggleHudModeRectangle.Contains(pressPosition.X, pressPosition.Y))
            {
                context = InteractionContext.ToggleHudMode;
            }
            else if (_changeCameraRectangle.Contains(pressPosition.X, pressPosition.Y))
            {
                context = InteractionContext.ChangeCamera;
            }
            else if (!forceHideResetCameraButton && (cameraMode != CameraMode.FixedExternal) && _resetCameraRectangle.Contains(pressPosition.X, pressPosition.Y))
            {
                context = InteractionContext.ResetCamera;
            }
            else if (replayActive && _replayBackRectangle.Contains(pressPosition.X, pressPosition.Y))
            {
                context = InteractionContext.ReplayBack;
            }
            else if (replayActive && _replayForwardRectangle.Contains(pressPosition.X, pressPosition.Y))
            {
                context = InteractionContext.ReplayForward;
            }
            else if (!replayActive && (pressPosition - _rudderThrottleNeutralPosition).Length() <= 64 * _pixelScale)
            {
                context = InteractionContext.RudderThrottle;
            }
            else if (!replayActive && cameraMode != CameraMode.Eva && ((pressPosition - _stickNeutralPosition).Length() <= 64 * _pixelScale))
            {
                context = InteractionContext.Stick;
            }
            else if (!replayActive && (Score != null) && _scoreRectangle.Contains(pressPosition.X, pressPosition.Y))
            {
                context = InteractionContext.Score;
            }
            else if ((cameraMode == CameraMode.Spot || cameraMode == CameraMode.FreeFlight) && zoomPadRectangle.Contains(pressPosition.X, pressPosition.Y))
            {
                context = InteractionContext.ZoomPad;
            }
            else if (replayActive && cameraMode == CameraMode.FreeFlight && _freeFlightCameraLeftStickRectangle.Contains(pressPosition.X, pressPosition.Y))
            {
                context = InteractionContext.FreeFlightCameraLeftStick;
            }
            else if (replayActive && cameraMode == CameraMode.FreeFlight && _freeFlightCameraRightStickRectangle.Contains(pressPosition.X, pressPosition.Y))
            {
                context = InteractionContext.FreeFlightCameraRightStick;
            }
            // A press outside every region records nothing, so later drags of that identifier
            // return false. A press alone sets no output.
            if (context != null)
            {
                _activeInteractions.Add(new Interaction<InteractionContext>(interactionIdentifier, pressPosition, context.Value));
            }
        }

        /// <summary>
        /// A button response is returned only when the release lands inside the same button and
        /// that button is still visible under the current flags, so sliding off cancels it.
        /// Joystick, zoom and free-flight releases reset their outputs and return null.
        /// </summary>
        public Enums.ControlsMenuResponse? RegisterRelease(int interactionIdentifier, Vector2 releasePosition, bool replayActive, CameraMode cameraMode, bool forceHideResetCameraButton)
        {
            Enums.ControlsMenuResponse? response = null;
            var interaction = _activeInteractions.FirstOrDefault(i => i.Identifier == interactionIdentifier);
            // An unknown identifier, including one dropped by CleanState or a change of camera,
            // changes nothing and returns null.
            if (interaction != null)
            {
                switch (interaction.Context)
                {
                    case InteractionContext.Pause:
                        if (_pauseRectangle.Contains(releasePosition.X, releasePosition.Y))
                        {
                            response = Enums.ControlsMenuResponse.Pause;

                            // Clears all touches and outputs; the Remove below then has nothing
                            // left to remove.
                            CleanState();
                        }
                        break;
                    case InteractionContext.ToggleHudMode:
                        if ((cameraMode == CameraMode.Onboard || cameraMode == CameraMode.Spot || cameraMode == CameraMode.FixedExternal) && _toggleHudModeRectangle.Contains(releasePosition.X, releasePosition.Y))
                        {
                            response = Enums.ControlsMenuResponse.ToggleHudMode;
                        }
                        break;

                    case InteractionContext.ChangeCamera:
                        if (_changeCameraRectangle.Contains(releasePosition.X, releasePosition.Y))
                        {
                            response = Enums.ControlsMenuResponse.ChangeCamera;

                            // Resets zoom and free-flight outputs and stops tracking those
                            // touches, so their later drags return false; joystick touches are
                            // kept.
                            ZoomPadDelta = 0.0f;
                            FreeFlightCameraLeftStickOffset = null;
                            FreeFlightCameraRightStickOffset = null;

                            _activeInteractions.RemoveAll(i => i.Context == InteractionContext.ZoomPad || i.Context == InteractionContext.FreeFlightCameraLeftStick || i.Context == InteractionContext.FreeFlightCameraRightStick);
                        }
                        break;
                    case InteractionContext.ResetCamera:
                        if (!forceHideResetCameraButton && (cameraMode != CameraMode.FixedExternal) && _resetCameraRectangle.Contains(releasePosition.X, releasePosition.Y))
                        {
                            response = Enums.ControlsMenuResponse.ResetCamera;
                        }
                        break;
                    case InteractionContext.ReplayBack:
                        if (replayActive && _replayBackRectangle.Contains(releasePosition.X, releasePosition.Y))
                        {
                            response = Enums.ControlsMenuResponse.ReplayBack;
                        }
                        break;
                    case InteractionContext.ReplayForward:
                        if (replayActive && _replayForwardRectangle.Contains(releasePosition.X, releasePosition.Y))
                        {
                            response = Enums.ControlsMenuResponse.ReplayForward;
                        }
                        break;
                    case InteractionContext.RudderThrottle:
                        // If replay became active while held, the quadrant is left set, though the
                        // entry is still removed below.
                        if (!replayActive)
                        {
                            RudderThrottleQuadrant = null;
                        }
                        break;
                    case InteractionContext.Stick:
                        if (!replayActive)
                        {
                            StickOctant = null;
                        }
                        break;
                    case InteractionContext.Score:
                        if (!replayActive && _scoreRectangle.Contains(releasePosition.X, releasePosition.Y))
                        {
                            // Tapping the score hides it and turns off its hit test until a new
                            // score is set.
                            Score = null;
                        }
                        break;
                    case InteractionContext.ZoomPad:
                        // The delta is only reset when the camera mode still allows zooming; the
                        // entry is removed either way.
                        if (cameraMode == CameraMode.Spot || cameraMode == CameraMode.FreeFlight)
                        {
                            ZoomPadDelta = 0.0f;
                        }
                        break;
                    case InteractionContext.FreeFlightCameraLeftStick:
                        if ((cameraMode == CameraMode.FreeFlight) && replayActive)
                        {
                            FreeFlightCameraLeftStickOffset = null;
                        }

                        break;
                    case InteractionContext.FreeFlightCameraRightStick:
                        if ((cameraMode == CameraMode.FreeFlight) && replayActive)
                        {
                            FreeFlightCameraRightStickOffset = null;
                        }

                        break;
                    default:
                        break;
                }

                // Removed whether or not a response was produced, ending tracking of this touch.
                _activeInteractions.Remove(interaction);
            }

            return response;
        }

        // The return value indicates whether the interaction was handled by this menu.
        public bool RegisterDrag(int interactionIdentifier, Vector2 dragPosition, bool replayActive, CameraMode cameraMode)
        {
            var eventHandled = false;
            var interaction = _activeInteractions.FirstOrDefault(i => i.Identifier == interactionIdentifier);
            if (interaction != null)
            {
                switch (interaction.Context)
                {
                    case InteractionContext.RudderThrottle:
                        if (!replayActive)
                        {
                            // Measured from where the touch began, not from the joystick centre,
                            // so a press anywhere in the circle starts at neutral.
                            var offset = dragPosition - interaction.StartPosition;
                            if (cameraMode == CameraMode.Eva)
                            {
                                // In Eva only vertical movement counts, so the quadrant can only
                                // be 0, 2 or null.
                                offset = new Vector2(0.0f, offset.Y);
                            }
                            // Dead zone of 10 units; inside it the output is null.
                            if (offset.Length() > 10 * _pixelScale)
                            {
                                // Turns the y-down offset into a clockwise angle from up: (0, -20)
                                // gives pi/2 - pi/2 = 0, (20, 0) gives pi/2, and (-20, 0) gives
                                // -pi/2, which wraps to 3pi/2.
                                var rudderThrottleAngle = Math.PI / 2.0 - Math.Atan2(-offset.Y, offset.X);
                                if (rudderThrottleAngle < 0)
                                {
                                    rudderThrottleAngle += Math.PI * 2;
                                }
                                // Adding a half quadrant before flooring rounds to the nearest
                                // quadrant: 3pi/2 gives 3.5, so 3; 1.9pi gives 4.3, so 4, and the
                                // modulo wraps it to 0.
                                RudderThrottleQuadrant = (int)Math.Floor((rudderThrottleAngle + Math.PI / 4.0) / (Math.PI / 2.0)) % 4;
                            }
                            else
                            {
                                RudderThrottleQuadrant = null;
                            }
                        }
                        break;

                    case InteractionContext.Stick:
                        if (!replayActive)
                        {
                            var offset = dragPosition - interaction.StartPosition;
                            if (offset.Length() > 10 * _pixelScale)
                            {
                                var stickAngle = Math.PI / 2.0 - Math.Atan2(-offset.Y, offset.X);
                                if (stickAngle < 0)
                                {
                                    stickAngle += Math.PI * 2;
                                }
                                // Same rounding with a half-width of pi/8; e.g. (20, -20) gives
                                // pi/4, so 1.5, giving octant 1.
                                StickOctant = (int)Math.Floor((stickAngle + Math.PI / 8.0) / (Math.PI / 4.0)) % 8;
                            }
                            else
                            {
                                StickOctant = null;
                            }
                        }
                        break;

                    case InteractionContext.ZoomPad:
                        if (cameraMode == CameraMode.Spot || cameraMode == CameraMode.FreeFlight)
                        {
                            // Absolute distance from the press, not per-event change, e.g.
                            // pressing at y 200 and dragging to 260 gives 60.
                            ZoomPadDelta = dragPosition.Y - interaction.StartPosition.Y;
                        }
                        break;

                    case InteractionContext.FreeFlightCameraLeftStick:
                        if ((cameraMode == CameraMode.FreeFlight) && replayActive)
                        {
                            // Replaced whole on each drag, with no dead zone, unlike the
                            // joysticks.
                            FreeFlightCameraLeftStickOffset = dragPosition - interaction.StartPosition;
                        }

                        break;

                    case InteractionContext.FreeFlightCameraRightStick:
                        if ((cameraMode == CameraMode.FreeFlight) && replayActive)
                        {
                            FreeFlightCameraRightStickOffset = dragPosition - interaction.StartPosition;
                        }

                        break;

                    default:
                        break;
                }

                // Set for every tracked touch, even when a context's mode checks skipped the
                // update.
                eventHandled = true;
            }

            return eventHandled;
        }
    }
}
