/*
 * Runs a flight setup screen with four top-bar buttons, an aerial map whose lander and sun markers
 * are dragged around its centre to set azimuth angles, a two-page options panel, and a modal
 * numeric keypad for the world seed. The constructor computes every hit rectangle once from the
 * viewport size and pixel scale. Input arrives as press, drag and release calls that share an
 * identifier: RegisterPress hit-tests and records an interaction, RegisterDrag turns drag
 * positions into angles or slider values, and RegisterRelease applies a button's action only when
 * the release lands on the control that was pressed. Draw must run before presses can hit the map
 * markers or slider handles, because Draw computes their positions. Every choice is written into
 * the public Parameters object, and RegisterRelease returns Back or BeginFlight when the caller
 * should leave the screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PeriluneCore.UserInterface.Enums;
using PeriluneCore.Utility;
using PeriluneCore.Utility.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PeriluneCore.UserInterface
{
    /// <summary>
    /// Implements IDisposable because the constructor creates two 1x1 textures that this class
    /// owns.
    /// </summary>
    public class FlightSetupMenu : IDisposable
    {
        /// <summary>
        /// The first seven contexts (Back to Sun) are hit-tested on either page. The last six
        /// belong to one page: PageForward, FuelLevel and Controls to page 0, and PageBack, Height
        /// and Speed to page 1. The page-turn code in RegisterRelease relies on this split.
        /// </summary>
        private enum InteractionContext
        {
            Back,
            LandingSite,
            Randomise,
            BeginFlight,
            TargetEnabled,
            Lander,
            Sun,
            PageBack,
            PageForward,
            FuelLevel,
            Controls,
            Height,
            Speed
        }

        /// <summary>
        /// Tints the top-bar icons, the page arrows and the labels. Map markers, option values and
        /// slider parts are drawn in white instead.
        /// </summary>
        public Color TextColour { get; set; }
        public Texture2D IconsTexture { get; set; }
        public Texture2D AerialMapTexture { get; set; }

        /// <summary>
        /// Set to fresh defaults in the constructor and then changed field by field by the input
        /// methods. This class never replaces the object afterwards.
        /// </summary>
        public LoadGameParameters Parameters { get; set; }

        /// <summary>
        /// Multiplies every layout distance, which is written in base units such as 48 for a button
        /// or 32 for an icon. With a scale of 2, a button is 96 pixels square.
        /// </summary>
        private readonly float _pixelScale;

        /// <summary>
        /// Holds one entry for each press still in progress, tagged with the caller's identifier
        /// and the control it started on. Release and drag look up the first entry whose identifier
        /// matches.
        /// </summary>
        private readonly List<Interaction<InteractionContext>> _activeInteractions;

        private readonly SpriteFont _font;

        /// <summary>
        /// A single white texel that is stretched into the slider track lines.
        /// </summary>
        private readonly Texture2D _sliderLineTexture;
        /// <summary>
        /// A single black texel at alpha 191 of 255 (about 75%). It is stretched over the whole
        /// screen to dim everything behind the keypad.
        /// </summary>
        private readonly Texture2D _onScreenKeyboardBackgroundTexture;

        /// <summary>
        /// Viewport size captured once at construction. Like every rectangle here, it is not
        /// recomputed if the viewport changes later.
        /// </summary>
        private readonly Vector2 _screenDimensions;

        private readonly Random _random;

        private readonly Rectangle _backRectangle;
        private readonly Rectangle _landingSiteRectangle;
        private readonly Rectangle _randomiseRectangle;
        private readonly Rectangle _beginFlightRectangle;

        /// <summary>
        /// Side length in screen pixels of the square map. It is the smaller of the left half's
        /// width and the height below the top bar, minus margins.
        /// </summary>
        private readonly float _aerialMapSize;
        /// <summary>
        /// Centre of the map, not its corner. Draw uses it as the drawing origin, and RegisterDrag
        /// measures angles around it.
        /// </summary>
        private readonly Vector2 _aerialMapPosition;

        /// <summary>
        /// Written by Draw from the current azimuth angle and read by RegisterPress for
        /// hit-testing. Until the first Draw it is the zero vector.
        /// </summary>
        private Vector2 _aerialMapLanderPosition;
        /// <summary>
        /// Written by Draw each frame, on a larger radius than the lander, and read by
        /// RegisterPress for hit-testing.
        /// </summary>
        private Vector2 _aerialMapSunPosition;

        private readonly Rectangle _targetEnabledRectangle;

        private readonly Rectangle _pageBackRectangle;
        private readonly Rectangle _pageForwardRectangle;

        private readonly Vector2 _fuelLevelLabelPosition;
        private readonly Vector2 _controlsLabelPosition;
        private readonly Vector2 _heightLabelPosition;
        private readonly Vector2 _speedLabelPosition;

        private readonly Rectangle _fuelLevelValueRectangle;
        private readonly Rectangle _controlsValueRectangle;
        private readonly Rectangle _heightValueRectangle;
        private readonly Rectangle _speedValueRectangle;

        /// <summary>
        /// Slider handle centres, written by Draw only while page 1 is shown. RegisterPress uses
        /// them to accept presses near a handle.
        /// </summary>
        private Vector2 _sliderHeightHandlePosition;
        private Vector2 _sliderSpeedHandlePosition;

        private readonly Rectangle _landingSiteKeyboardRectangle;
        /// <summary>
        /// Maps each of the ten digit-key rectangles to the digit it types. The delete, random and
        /// enter keys on the third row are not in this map; RegisterRelease builds them separately.
        /// </summary>
        private readonly Dictionary<Rectangle, string> _landingSiteKeyboardInputs;

        /// <summary>
        /// While true the keypad is modal: RegisterPress and RegisterDrag do nothing, and
        /// RegisterRelease handles only keypad taps.
        /// </summary>
        private bool _landingSiteKeyboardActive;
        /// <summary>
        /// Digits typed so far. It may be empty, but while the keypad is open it only ever holds
        /// text that int.TryParse accepts.
        /// </summary>
        private string _landingSiteKeyboardInputString;

        /// <summary>
        /// Index of the options page being shown and hit-tested, either 0 (fuel and controls) or 1
        /// (height and speed).
        /// </summary>
        private int _selectedPage;

        /// <summary>
        /// Computes the whole layout from the viewport and the pixel scale: the top bar, the map on
        /// the left half, and two vertically centred option blocks on the right half. It also sets
        /// random-seed defaults in Parameters. The font and the icon and map textures are stored
        /// but not owned.
        /// </summary>
        public FlightSetupMenu(Color textColour, SpriteFont font, Texture2D iconsTexture, Texture2D aerialMapTexture, GraphicsDevice graphicsDevice, float pixelScale)
        {
            _pixelScale = pixelScale;

            _activeInteractions = [];

            _font = font;

            // A white texel lets Draw stretch the texture into any rectangle and colour it by
            // tint.
            _sliderLineTexture = new Texture2D(graphicsDevice, 1, 1);
            _sliderLineTexture.SetData([Color.White]);

            _onScreenKeyboardBackgroundTexture = new Texture2D(graphicsDevice, 1, 1);
            // FromNonPremultiplied converts the straight-alpha black into the premultiplied form
            // SpriteBatch blends with by default.
            _onScreenKeyboardBackgroundTexture.SetData([Color.FromNonPremultiplied(0, 0, 0, 191)]);

            _screenDimensions = new Vector2(graphicsDevice.Viewport.Bounds.Width, graphicsDevice.Viewport.Bounds.Height);

            _random = new Random();

            // The four top-bar buttons are 48*scale squares along the top edge. Back sits at the
            // left corner and BeginFlight at the right, while LandingSite and Randomise sit either
            // side of the horizontal centre.
            _backRectangle = new Rectangle(0, 0, (int)(48 * _pixelScale), (int)(48 * _pixelScale));
            _landingSiteRectangle = new Rectangle((int)(graphicsDevice.Viewport.Bounds.Width / 2f - 48 * _pixelScale), 0, (int)(48 * _pixelScale), (int)(48 * _pixelScale));
            _randomiseRectangle = new Rectangle((int)(graphicsDevice.Viewport.Bounds.Width / 2f), 0, (int)(48 * _pixelScale), (int)(48 * _pixelScale));
            _beginFlightRectangle = new Rectangle((int)(graphicsDevice.Viewport.Bounds.Width - 48 * _pixelScale), 0, (int)(48 * _pixelScale), (int)(48 * _pixelScale));

            // The map must fit both the height below the 48-unit top bar (minus a 32-unit margin)
            // and half the screen width (minus 32 units). The smaller limit wins.
            float maxHeight = graphicsDevice.Viewport.Bounds.Height - (48 + 32) * _pixelScale;
            float maxWidth = graphicsDevice.Viewport.Bounds.Width / 2f - 32 * _pixelScale;
            _aerialMapSize = Math.Min(maxWidth, maxHeight);
            // X is the middle of the left half. Y is the middle of the space below the top bar:
            // (height + 48*scale) / 2.
            _aerialMapPosition = new Vector2(graphicsDevice.Viewport.Bounds.Width / 4f, (graphicsDevice.Viewport.Bounds.Height + 48 * _pixelScale) / 2f);

            // The target toggle is a 48*scale square centred on the map's centre.
            _targetEnabledRectangle = new Rectangle((int)(_aerialMapPosition.X - 24 * _pixelScale), (int)(_aerialMapPosition.Y - 24 * _pixelScale), (int)(48 * _pixelScale), (int)(48 * _pixelScale));

            // The page arrows sit at the bottom edge, one either side of the three-quarter-width
            // line, which is the centre of the options panel.
            _pageBackRectangle = new Rectangle((int)(3 * graphicsDevice.Viewport.Bounds.Width / 4f - 48 * _pixelScale), (int)(graphicsDevice.Viewport.Bounds.Height - 48 * _pixelScale), (int)(48 * _pixelScale), (int)(48 * _pixelScale));
            _pageForwardRectangle = new Rectangle((int)(3 * graphicsDevice.Viewport.Bounds.Width / 4f), (int)(graphicsDevice.Viewport.Bounds.Height - 48 * _pixelScale), (int)(48 * _pixelScale), (int)(48 * _pixelScale));

            // Value rectangles start 16 units right of the screen centre. Labels instead centre
            // themselves on the three-quarter line. labelRectanglesY stacks items downwards, and
            // optionRectanglesHeight totals the block so it can be centred afterwards.
            int labelRectanglesX = (int)(graphicsDevice.Viewport.Bounds.Width / 2f + 16 * _pixelScale);
            int labelRectanglesY = (int)(64 * _pixelScale);
            int optionRectanglesHeight = 0;

            // Text is drawn at 0.75 of the font size times the pixel scale, so every measurement
            // uses the same factor.
            Vector2 fuelLevelLabelSize = 0.75f * _font.MeasureString($"{Resources.fuelLevel}:") * _pixelScale;
            _fuelLevelLabelPosition = new Vector2(3 * graphicsDevice.Viewport.Bounds.Width / 4f - fuelLevelLabelSize.X / 2f, labelRectanglesY);
            labelRectanglesY += (int)(fuelLevelLabelSize.Y);
            optionRectanglesHeight += (int)(fuelLevelLabelSize.Y);

            // Measuring the three possible values joined together gives one line height that fits
            // whichever value is shown.
            int fuelLevelValueRectangleHeight = (int)(0.75f * _font.MeasureString($"{Resources.unlimited}{Resources.medium}{Resources.low}").Y * _pixelScale);
            // The value rectangle runs from the screen centre plus 16 units to the right edge
            // minus 16 units. It is both the tap target and the box the value text is centred in.
            _fuelLevelValueRectangle = new Rectangle(labelRectanglesX, labelRectanglesY, (int)(graphicsDevice.Viewport.Bounds.Width / 2f - 32 * _pixelScale), fuelLevelValueRectangleHeight);
            labelRectanglesY += (int)(fuelLevelValueRectangleHeight + 16 * _pixelScale);
            optionRectanglesHeight += (int)(fuelLevelValueRectangleHeight + 16 * _pixelScale);

            Vector2 controlsLabelSize = 0.75f * _font.MeasureString($"{Resources.controls}:") * _pixelScale;
            _controlsLabelPosition = new Vector2(3 * graphicsDevice.Viewport.Bounds.Width / 4f - controlsLabelSize.X / 2f, labelRectanglesY);
            labelRectanglesY += (int)(controlsLabelSize.Y);
            optionRectanglesHeight += (int)(controlsLabelSize.Y);

            // Same single-line height trick as for fuel, using both controls values.
            int controlsValueRectangleHeight = (int)(0.75f * _font.MeasureString($"{Resources.easy}{Resources.advanced}").Y * _pixelScale);
            _controlsValueRectangle = new Rectangle(labelRectanglesX, labelRectanglesY, (int)(graphicsDevice.Viewport.Bounds.Width / 2f - 32 * _pixelScale), controlsValueRectangleHeight);
            optionRectanglesHeight += controlsValueRectangleHeight;

            // The leftover vertical space is halved and the whole fuel/controls block is shifted
            // down by that amount, which centres it. For example, with height 1080, scale 2 and a
            // 300-pixel block, the shift is (1080 − 256 − 300) / 2 = 262.
            int pageZeroYAdjustment = (int)((graphicsDevice.Viewport.Bounds.Height - (96 + 32) * _pixelScale - optionRectanglesHeight) / 2);
            _fuelLevelLabelPosition.Y += pageZeroYAdjustment;
            _controlsLabelPosition.Y += pageZeroYAdjustment;
            _fuelLevelValueRectangle.Y += pageZeroYAdjustment;
            _controlsValueRectangle.Y += pageZeroYAdjustment;

            // Page one is laid out from the same starting Y and then centred by its own total
            // height, because only one page is visible at a time.
            labelRectanglesY = (int)(64 * _pixelScale);
            optionRectanglesHeight = 0;

            Vector2 heightLabelSize = 0.75f * _font.MeasureString($"{Resources.height}:") * _pixelScale;
            _heightLabelPosition = new Vector2(3 * graphicsDevice.Viewport.Bounds.Width / 4f - heightLabelSize.X / 2f, labelRectanglesY);
            labelRectanglesY += (int)(heightLabelSize.Y);
            optionRectanglesHeight += (int)(heightLabelSize.Y);

            // Slider tracks are 32 units tall and end 32 units short of the right edge, narrower
            // than the page 0 value boxes.
            _heightValueRectangle = new Rectangle(labelRectanglesX, labelRectanglesY, (int)(graphicsDevice.Viewport.Bounds.Width / 2f - 48 * _pixelScale), (int)(32 * _pixelScale));
            labelRectanglesY += (int)(32 * _pixelScale + 16 * _pixelScale);
            optionRectanglesHeight += (int)(32 * _pixelScale + 16 * _pixelScale);

            Vector2 speedLabelSize = 0.75f * _font.MeasureString($"{Resources.speed}:") * _pixelScale;
            _speedLabelPosition = new Vector2(3 * graphicsDevice.Viewport.Bounds.Width / 4f - speedLabelSize.X / 2f, labelRectanglesY);
            labelRectanglesY += (int)(speedLabelSize.Y);
            optionRectanglesHeight += (int)(speedLabelSize.Y);

            _speedValueRectangle = new Rectangle(labelRectanglesX, labelRectanglesY, (int)(graphicsDevice.Viewport.Bounds.Width / 2f - 48 * _pixelScale), (int)(32 * _pixelScale));
            optionRectanglesHeight += (int)(32 * _pixelScale);

            // Since the stack started at 64*scale, the block's top ends up at 64*scale + (H −
            // 128*scale − B) / 2. Its midpoint is that plus B/2, which is exactly H/2. So both
            // option blocks are centred on the screen's vertical midline, whatever their height.
            int pageOneYAdjustment = (int)((graphicsDevice.Viewport.Bounds.Height - (96 + 32) * _pixelScale - optionRectanglesHeight) / 2);
            _heightLabelPosition.Y += pageOneYAdjustment;
            _speedLabelPosition.Y += pageOneYAdjustment;
            _heightValueRectangle.Y += pageOneYAdjustment;
            _speedValueRectangle.Y += pageOneYAdjustment;

            // The keypad group is the 96-unit key image, a 16-unit gap, and one line of input
            // text. This total height is used to centre the whole group vertically.
            int keyboardHeight = (int)((32 * 3 + 16 + 0.75f * _font.MeasureString("1234567890").Y) * _pixelScale);
            // The rectangle covers only the 160x96-unit key image. It is centred horizontally and
            // placed so the image plus the text below it sit centred vertically.
            _landingSiteKeyboardRectangle = new Rectangle((int)((graphicsDevice.Viewport.Bounds.Width - 160 * _pixelScale) / 2f), (int)((graphicsDevice.Viewport.Bounds.Height - keyboardHeight) / 2f), (int)(160 * _pixelScale), (int)(96 * _pixelScale));
            // Keys form a grid of 32-unit cells, five columns wide: digits 1–5 on the top row and
            // 6–0 on the second. The third row holds delete at column 0, random at column 2 and
            // enter at column 4.
            _landingSiteKeyboardInputs = new Dictionary<Rectangle, string>()
            {
                { new Rectangle(_landingSiteKeyboardRectangle.X + (int)(0 * _pixelScale), _landingSiteKeyboardRectangle.Y + (int)(0 * _pixelScale), (int)(32 * _pixelScale), (int)(32 * _pixelScale)), "1" },
                { new Rectangle(_landingSiteKeyboardRectangle.X + (int)(32 * _pixelScale), _landingSiteKeyboardRectangle.Y + (int)(0 * _pixelScale), (int)(32 * _pixelScale), (int)(32 * _pixelScale)), "2" },
                { new Rectangle(_landingSiteKeyboardRectangle.X + (int)(64 * _pixelScale), _landingSiteKeyboardRectangle.Y + (int)(0 * _pixelScale), (int)(32 * _pixelScale), (int)(32 * _pixelScale)), "3" },
                { new Rectangle(_landingSiteKeyboardRectangle.X + (int)(96 * _pixelScale), _landingSiteKeyboardRectangle.Y + (int)(0 * _pixelScale), (int)(32 * _pixelScale), (int)(32 * _pixelScale)), "4" },
                { new Rectangle(_landingSiteKeyboardRectangle.X + (int)(128 * _pixelScale), _landingSiteKeyboardRectangle.Y + (int)(0 * _pixelScale), (int)(32 * _pixelScale), (int)(32 * _pixelScale)), "5" },
                { new Rectangle(_landingSiteKeyboardRectangle.X + (int)(0 * _pixelScale), _landingSiteKeyboardRectangle.Y + (int)(32 * _pixelScale), (int)(32 * _pixelScale), (int)(32 * _pixelScale)), "6" },
                { new Rectangle(_landingSiteKeyboardRectangle.X + (int)(32 * _pixelScale), _landingSiteKeyboardRectangle.Y + (int)(32 * _pixelScale), (int)(32 * _pixelScale), (int)(32 * _pixelScale)), "7" },
                { new Rectangle(_landingSiteKeyboardRectangle.X + (int)(64 * _pixelScale), _landingSiteKeyboardRectangle.Y + (int)(32 * _pixelScale), (int)(32 * _pixelScale), (int)(32 * _pixelScale)), "8" },
                { new Rectangle(_landingSiteKeyboardRectangle.X + (int)(96 * _pixelScale), _landingSiteKeyboardRectangle.Y + (int)(32 * _pixelScale), (int)(32 * _pixelScale), (int)(32 * _pixelScale)), "9" },
                { new Rectangle(_landingSiteKeyboardRectangle.X + (int)(128 * _pixelScale), _landingSiteKeyboardRectangle.Y + (int)(32 * _pixelScale), (int)(32 * _pixelScale), (int)(32 * _pixelScale)), "0" },
            };

            TextColour = textColour;
            IconsTexture = iconsTexture;
            AerialMapTexture = aerialMapTexture;

            // Height 1000 and speed 50 fall inside the slider ranges of 500–1500 and 20–100. The
            // world seed starts as a fresh non-negative random int.
            Parameters = new LoadGameParameters() { WorldSeed = _random.Next(), TargetEnabled = true, LanderHeight = 1000, LanderSpeed = 50 };
        }

        /// <summary>
        /// Clears every in-progress press and returns to page 0 when the screen is left. Parameters
        /// are not touched here.
        /// </summary>
        private void CleanState()
        {
            _activeInteractions.Clear();

            _selectedPage = 0;
        }

        /// <summary>
        /// Draws the top bar, the map with its markers, the current page and, if open, the keypad
        /// overlay. It also records the marker and handle positions that RegisterPress hit-tests,
        /// so it must run before presses are registered.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            // Each 32-pixel icon is drawn at pixel scale and offset by 8 units, which centres it
            // inside its 48-unit button. Source rectangles select cells of the icons sheet.
            spriteBatch.Draw(IconsTexture, new Vector2(_backRectangle.X + 8 * _pixelScale, _backRectangle.Y + 8 * _pixelScale), new Rectangle(0, 0, 32, 32), TextColour, 0, Vector2.Zero, _pixelScale, SpriteEffects.None, 0);
            spriteBatch.Draw(IconsTexture, new Vector2(_landingSiteRectangle.X + 8 * _pixelScale, _landingSiteRectangle.Y + 8 * _pixelScale), new Rectangle(96, 64, 32, 32), TextColour, 0, Vector2.Zero, _pixelScale, SpriteEffects.None, 0);
            spriteBatch.Draw(IconsTexture, new Vector2(_randomiseRectangle.X + 8 * _pixelScale, _randomiseRectangle.Y + 8 * _pixelScale), new Rectangle(128, 64, 32, 32), TextColour, 0, Vector2.Zero, _pixelScale, SpriteEffects.None, 0);
            spriteBatch.Draw(IconsTexture, new Vector2(_beginFlightRectangle.X + 8 * _pixelScale, _beginFlightRectangle.Y + 8 * _pixelScale), new Rectangle(32, 0, 32, 32), TextColour, 0, Vector2.Zero, _pixelScale, SpriteEffects.None, 0);

            // The origin (256, 256) and the scale _aerialMapSize / 512 make a 512-pixel texture
            // come out _aerialMapSize across, centred on _aerialMapPosition.
            spriteBatch.Draw(AerialMapTexture, _aerialMapPosition, null, Color.White, 0, new Vector2(512 / 2f, 512 / 2f), _aerialMapSize / 512, SpriteEffects.None, 0);
            // Picks the icon cell at x 224 or x 256 depending on whether the target is enabled.
            spriteBatch.Draw(IconsTexture, new Vector2(_targetEnabledRectangle.X + 8 * _pixelScale, _targetEnabledRectangle.Y + 8 * _pixelScale), new Rectangle(Parameters.TargetEnabled ? 224 : 256, 64, 32, 32), Color.White, 0, Vector2.Zero, _pixelScale, SpriteEffects.None, 0);

            // Sin drives X and Cos drives Y, with screen Y pointing down. Angle 0 therefore puts
            // the sun straight below the centre, π/2 to the right, and π above. The radius is the
            // map's half-size less 16 units, which keeps the icon inside the edge.
            _aerialMapSunPosition = _aerialMapPosition + new Vector2((float)Math.Sin(Parameters.SunAzimuthAngle), (float)Math.Cos(Parameters.SunAzimuthAngle)) * (_aerialMapSize / 2f - 16 * _pixelScale);
            spriteBatch.Draw(IconsTexture, _aerialMapSunPosition, new Rectangle(32, 64, 32, 32), Color.White, 0, new Vector2(16, 16), _pixelScale, SpriteEffects.None, 0);

            // The lander orbits at a quarter of the map size, halfway out from the centre. Both
            // markers are drawn centred on their positions through the (16, 16) origin.
            _aerialMapLanderPosition = _aerialMapPosition + new Vector2((float)Math.Sin(Parameters.LanderAzimuthAngle), (float)Math.Cos(Parameters.LanderAzimuthAngle)) * (_aerialMapSize / 4f);
            spriteBatch.Draw(IconsTexture, _aerialMapLanderPosition, new Rectangle(0, 64, 32, 32), Color.White, 0, new Vector2(16, 16), _pixelScale, SpriteEffects.None, 0);

            // Only the current page's arrow and options are drawn. Page 0 shows only the forward
            // arrow, and page 1 shows only the back arrow.
            switch (_selectedPage)
            {
                case 0:
                    spriteBatch.Draw(IconsTexture, new Vector2(_pageForwardRectangle.X + 8 * _pixelScale, _pageForwardRectangle.Y + 8 * _pixelScale), new Rectangle(96, 0, 32, 32), TextColour, 0, Vector2.Zero, _pixelScale, SpriteEffects.None, 0);

                    spriteBatch.DrawString(_font, $"{Resources.fuelLevel}:", _fuelLevelLabelPosition, TextColour, 0, Vector2.Zero, 0.75f * _pixelScale, SpriteEffects.None, 0);
                    // Any fuel mode other than Unlimited or Medium is displayed as low.
                    string fuelLevelValue = Parameters.FuelLevelMode == FuelLevelMode.Unlimited ? Resources.unlimited : Parameters.FuelLevelMode == FuelLevelMode.Medium ? Resources.medium : Resources.low;
                    float fuelLevelValueWidth = 0.75f * _font.MeasureString(fuelLevelValue).X * _pixelScale;
                    // The value text is centred horizontally inside its tap rectangle, using the
                    // same 0.75 scale it was measured with.
                    spriteBatch.DrawString(_font, fuelLevelValue, new Vector2(_fuelLevelValueRectangle.X + (_fuelLevelValueRectangle.Width - fuelLevelValueWidth) / 2f, _fuelLevelValueRectangle.Y), Color.White, 0, Vector2.Zero, 0.75f * _pixelScale, SpriteEffects.None, 0);

                    spriteBatch.DrawString(_font, $"{Resources.controls}:", _controlsLabelPosition, TextColour, 0, Vector2.Zero, 0.75f * _pixelScale, SpriteEffects.None, 0);
                    string controlsValue = Parameters.ControlsMode == ControlsMode.Easy ? Resources.easy : Resources.advanced;
                    float controlsValueWidth = 0.75f * _font.MeasureString(controlsValue).X * _pixelScale;
                    spriteBatch.DrawString(_font, controlsValue, new Vector2(_controlsValueRectangle.X + (_controlsValueRectangle.Width - controlsValueWidth) / 2f, _controlsValueRectangle.Y), Color.White, 0, Vector2.Zero, 0.75f * _pixelScale, SpriteEffects.None, 0);

                    break;

                case 1:
                    spriteBatch.Draw(IconsTexture, new Vector2(_pageBackRectangle.X + 8 * _pixelScale, _pageBackRectangle.Y + 8 * _pixelScale), new Rectangle(64, 0, 32, 32), TextColour, 0, Vector2.Zero, _pixelScale, SpriteEffects.None, 0);

                    // The handle's X is the height's fraction of the 500–1500 range times the
                    // track width. For example, 1000 gives (1000 − 500) / 1000 = 0.5, the middle
                    // of the track.
                    _sliderHeightHandlePosition = new Vector2(_heightValueRectangle.X + ((Parameters.LanderHeight - 500) / 1000f) * _heightValueRectangle.Width, _heightValueRectangle.Y + _heightValueRectangle.Height / 2f);
                    spriteBatch.DrawString(_font, $"{Resources.height}:", _heightLabelPosition, TextColour, 0, Vector2.Zero, 0.75f * _pixelScale, SpriteEffects.None, 0);
                    // The origin is measured in source texels, so 0.5 on the 1-pixel texture
                    // shifts the line up by half its 2*scale thickness. This centres the line on
                    // the rectangle's midline.
                    spriteBatch.Draw(_sliderLineTexture, new Rectangle(_heightValueRectangle.X, (int)(_heightValueRectangle.Y + _heightValueRectangle.Height / 2f), _heightValueRectangle.Width, (int)(2 * _pixelScale)), null, Color.White, 0, new Vector2(0f, 0.5f), SpriteEffects.None, 0);
                    // The handle icon is drawn at half scale, 16*scale across, centred on the
                    // computed position.
                    spriteBatch.Draw(IconsTexture, _sliderHeightHandlePosition, new Rectangle(64, 64, 32, 32), Color.White, 0, new Vector2(16, 16), 0.5f * _pixelScale, SpriteEffects.None, 0);

                    // Speed maps the 20–100 range onto the track: 50 gives (50 − 20) / 80 = 0.375
                    // of the width.
                    _sliderSpeedHandlePosition = new Vector2(_speedValueRectangle.X + ((Parameters.LanderSpeed - 20) / 80f) * _speedValueRectangle.Width, _speedValueRectangle.Y + _speedValueRectangle.Height / 2f);
                    spriteBatch.DrawString(_font, $"{Resources.speed}:", _speedLabelPosition, TextColour, 0, Vector2.Zero, 0.75f * _pixelScale, SpriteEffects.None, 0);
                    spriteBatch.Draw(_sliderLineTexture, new Rectangle(_speedValueRectangle.X, (int)(_speedValueRectangle.Y + _speedValueRectangle.Height / 2f), _speedValueRectangle.Width, (int)(2 * _pixelScale)), null, Color.White, 0, new Vector2(0f, 0.5f), SpriteEffects.None, 0);
                    spriteBatch.Draw(IconsTexture, _sliderSpeedHandlePosition, new Rectangle(64, 64, 32, 32), Color.White, 0, new Vector2(16, 16), 0.5f * _pixelScale, SpriteEffects.None, 0);

                    break;

                default:
                    break;
            }

            // The overlay is drawn last so it dims the whole screen, the top bar included, and the
            // keypad sits on top.
            if (_landingSiteKeyboardActive)
            {
                spriteBatch.Draw(_onScreenKeyboardBackgroundTexture, new Rectangle(0, 0, (int)_screenDimensions.X, (int)_screenDimensions.Y), Color.White);
                // The key image is the 160x96 cell at (0, 128) of the icons sheet, stretched into
                // the keypad rectangle.
                spriteBatch.Draw(IconsTexture, _landingSiteKeyboardRectangle, new Rectangle(0, 128, 160, 96), Color.White);

                // The typed digits are centred horizontally 16 units below the keypad, which
                // matches the space reserved by keyboardHeight.
                float landingSiteKeyboardInputStringWidth = 0.75f * _font.MeasureString(_landingSiteKeyboardInputString).X * _pixelScale;
                spriteBatch.DrawString(_font, _landingSiteKeyboardInputString, new Vector2((_screenDimensions.X - landingSiteKeyboardInputStringWidth) / 2f, _landingSiteKeyboardRectangle.Bottom + 16 * _pixelScale), TextColour, 0, Vector2.Zero, 0.75f * _pixelScale, SpriteEffects.None, 0);
            }
        }

        /// <summary>
        /// Hit-tests a new press in priority order and, if it lands on a control, records it under
        /// the caller's identifier. A press changes nothing by itself; effects come only from later
        /// drag or release calls with the same identifier.
        /// </summary>
        public void RegisterPress(int interactionIdentifier, Vector2 pressPosition)
        {
            InteractionContext? interactionContext = null;

            // While the keypad is open no press is recorded, so RegisterRelease deals with keypad
            // taps purely by where they are released.
            if (!_landingSiteKeyboardActive)
            {
                if (_backRectangle.Contains(pressPosition.X, pressPosition.Y))
                {
                    interactionContext = InteractionContext.Back;
                }
                else if (_landingSiteRectangle.Contains(pressPosition.X, pressPosition.Y))
                {
                    interactionContext = InteractionContext.LandingSite;
                }
                else if (_randomiseRectangle.Contains(pressPosition.X, pressPosition.Y))
                {
                    interactionContext = InteractionContext.Randomise;
                }
                else if (_beginFlightRectangle.Contains(pressPosition.X, pressPosition.Y))
                {
                    interactionContext = InteractionContext.BeginFlight;
                }
                else if (_targetEnabledRectangle.Contains(pressPosition.X, pressPosition.Y))
                {
                    interactionContext = InteractionContext.TargetEnabled;
                }
                else if ((pressPosition - _aerialMapLanderPosition).Length() <= 40 * _pixelScale)
                {
                    interactionContext = InteractionContext.Lander;
                }
                else if ((pressPosition - _aerialMapSunPosition).Length() <= 40 * _pixelScale)
                {
                    interactionContext = InteractionContext.Sun;
                }
                else
                {
                    // Page controls are reached only when nothing page-independent matched, and
                    // only the current page's rectangles are tested.
                    switch (_selectedPage)
                    {
                        case 0:
                            if (_pageForwardRectangle.Contains(pressPosition.X, pressPosition.Y))
                            {
                                interactionContext = InteractionContext.PageForward;
                            }
                            else if (_fuelLevelValueRectangle.Contains(pressPosition.X, pressPosition.Y))
                            {
                                interactionContext = InteractionContext.FuelLevel;
                            }
                            else if (_controlsValueRectangle.Contains(pressPosition.X, pressPosition.Y))
                            {
                                interactionContext = InteractionContext.Controls;
                            }
                            break;

                        case 1:
                            if (_pageBackRectangle.Contains(pressPosition.X, pressPosition.Y))
                            {
                                interactionContext = InteractionContext.PageBack;
                            }
                            else if (_heightValueRectangle.Contains(pressPosition.X, pressPosition.Y) || (pressPosition - _sliderHeightHandlePosition).Length() <= 32 * _pixelScale)
                            {
                                interactionContext = InteractionContext.Height;
                            }
                            else if (_speedValueRectangle.Contains(pressPosition.X, pressPosition.Y) || (pressPosition - _sliderSpeedHandlePosition).Length() <= 32 * _pixelScale)
                            {
                                interactionContext = InteractionContext.Speed;
                            }
                            break;

                        default:
                            break;
                    }
                }
            }

            // A press on empty space records nothing, so its later drag and release find no
            // interaction and are ignored.
            if (interactionContext is not null)
            {
                _activeInteractions.Add(new Interaction<InteractionContext>(interactionIdentifier, pressPosition, interactionContext.Value));
            }
        }

        /// <summary>
        /// Finishes the interaction with the given identifier and applies its action. Button-like
        /// controls act only if the release is still inside the pressed control's rectangle.
        /// Returns Back or BeginFlight when the caller should leave; otherwise it returns null.
        /// While the keypad is open, it instead handles a keypad tap at the release position.
        /// </summary>
        public FlightSetupMenuResponse? RegisterRelease(int interactionIdentifier, Vector2 releasePosition)
        {
            FlightSetupMenuResponse? response = null;

            if (!_landingSiteKeyboardActive)
            {
                // If the identifier has no recorded press, for example because a page turn or the
                // keypad removed it, nothing happens.
                Interaction<InteractionContext> interaction = _activeInteractions.FirstOrDefault(i => i.Identifier == interactionIdentifier);
                if (interaction is not null)
                {
                    switch (interaction.Context)
                    {
                        // Releasing outside the Back button cancels the action, but the
                        // interaction is still removed below.
                        case InteractionContext.Back:
                            if (_backRectangle.Contains(releasePosition.X, releasePosition.Y))
                            {
                                response = FlightSetupMenuResponse.Back;
                                CleanState();
                            }
                            break;

                        // Opens the keypad, prefilled with the current seed as text. Clearing
                        // every interaction ends all other presses in progress, so none of them
                        // can act once the keypad closes.
                        case InteractionContext.LandingSite:
                            if (_landingSiteRectangle.Contains(releasePosition.X, releasePosition.Y))
                            {
                                _landingSiteKeyboardActive = true;
                                _landingSiteKeyboardInputString = Parameters.WorldSeed.ToString();

                                _activeInteractions.Clear();
                            }
                            break;

                        case InteractionContext.Randomise:
                            if (_randomiseRectangle.Contains(releasePosition.X, releasePosition.Y))
                            {
                                // Each setting is redrawn independently. Angles are uniform in [0,
                                // 2π). The fuel and controls modes are cast from 0–2 and 0–1. The
                                // world seed is not changed here.
                                Parameters.TargetEnabled = _random.Next(2) == 0;
                                Parameters.LanderAzimuthAngle = (float)(_random.NextDouble() * 2f * Math.PI);
                                Parameters.SunAzimuthAngle = (float)(_random.NextDouble() * 2f * Math.PI);
                                Parameters.FuelLevelMode = (FuelLevelMode)_random.Next(3);
                                Parameters.ControlsMode = (ControlsMode)_random.Next(2);
                                // Next(5, 16) yields 5 to 15, giving heights 500 to 1500 in steps
                                // of 100. Next(2, 11) yields speeds 20 to 100 in steps of 10.
                                // These are the same values the sliders can produce.
                                Parameters.LanderHeight = _random.Next(5, 16) * 100;
                                Parameters.LanderSpeed = _random.Next(2, 11) * 10;
                            }
                            break;

                        case InteractionContext.BeginFlight:
                            if (_beginFlightRectangle.Contains(releasePosition.X, releasePosition.Y))
                            {
                                response = FlightSetupMenuResponse.BeginFlight;
                                CleanState();
                            }
                            break;

                        case InteractionContext.TargetEnabled:
                            if (_targetEnabledRectangle.Contains(releasePosition.X, releasePosition.Y))
                            {
                                Parameters.TargetEnabled = !Parameters.TargetEnabled;
                            }
                            break;

                        // Page turns change the page first and then drop every interaction tied to
                        // a page, including this one, so an unfinished slider drag or value tap
                        // cannot act on the wrong page.
                        case InteractionContext.PageBack:
                            if (_pageBackRectangle.Contains(releasePosition.X, releasePosition.Y))
                            {
                                _selectedPage--;

                                // Kept contexts are the seven that work on either page. Because
                                // this also drops any second press on a page arrow, and each arrow
                                // is only hit-testable on the page it leaves, _selectedPage stays
                                // 0 or 1.
                                _activeInteractions.RemoveAll(i => i.Context != InteractionContext.Back && i.Context != InteractionContext.Randomise && i.Context != InteractionContext.BeginFlight && i.Context != InteractionContext.TargetEnabled && i.Context != InteractionContext.LandingSite && i.Context != InteractionContext.Lander && i.Context != InteractionContext.Sun);
                            }
                            break;

                        case InteractionContext.PageForward:
                            if (_pageForwardRectangle.Contains(releasePosition.X, releasePosition.Y))
                            {
                                _selectedPage++;

                                _activeInteractions.RemoveAll(i => i.Context != InteractionContext.Back && i.Context != InteractionContext.Randomise && i.Context != InteractionContext.BeginFlight && i.Context != InteractionContext.TargetEnabled && i.Context != InteractionContext.LandingSite && i.Context != InteractionContext.Lander && i.Context != InteractionContext.Sun);
                            }
                            break;

                        // Cycles Unlimited to Medium to Low and back to Unlimited on each tap
                        // released inside the value box. Any other mode value is left unchanged.
                        case InteractionContext.FuelLevel:
                            if (_selectedPage == 0)
                            {
                                if (_fuelLevelValueRectangle.Contains(releasePosition.X, releasePosition.Y))
                                {
                                    switch (Parameters.FuelLevelMode)
                                    {
                                        case FuelLevelMode.Unlimited:
                                            Parameters.FuelLevelMode = FuelLevelMode.Medium;
                                            break;

                                        case FuelLevelMode.Medium:
                                            Parameters.FuelLevelMode = FuelLevelMode.Low;
                                            break;

                                        case FuelLevelMode.Low:
                                            Parameters.FuelLevelMode = FuelLevelMode.Unlimited;
                                            break;

                                        default:
                                            break;
                                    }
                                }
                            }
                            break;

                        case InteractionContext.Controls:
                            if (_selectedPage == 0)
                            {
                                if (_controlsValueRectangle.Contains(releasePosition.X, releasePosition.Y))
                                {
                                    // Toggles between Easy and Advanced. Any other mode value is
                                    // left unchanged.
                                    switch (Parameters.ControlsMode)
                                    {
                                        case ControlsMode.Easy:
                                            Parameters.ControlsMode = ControlsMode.Advanced;
                                            break;

                                        case ControlsMode.Advanced:
                                            Parameters.ControlsMode = ControlsMode.Easy;
                                            break;

                                        default:
                                            break;
                                    }
                                }
                            }
                            break;

                        default:
                            break;
                    }

                    // Removes the finished press. After a Clear or RemoveAll above, it may already
                    // be gone, and Remove then does nothing.
                    _activeInteractions.Remove(interaction);
                }
            }
            else
            {
                // In keypad mode the identifier is not used and no interaction is looked up. Only
                // the release position selects a key.
                foreach (KeyValuePair<Rectangle, string> keyboardInput in _landingSiteKeyboardInputs)
                {
                    Rectangle keyboardInputRectangle = keyboardInput.Key;

                    if (keyboardInputRectangle.Contains(releasePosition.X, releasePosition.Y))
                    {
                        // A lone "0" is replaced rather than extended, which prevents leading
                        // zeros. An empty string simply takes the digit.
                        string s = _landingSiteKeyboardInputString == "0" ? keyboardInput.Value : _landingSiteKeyboardInputString + keyboardInput.Value;
                        // The digit is kept only if the result still parses as an int. For
                        // example, "214748364" plus "8" gives 2147483648, which exceeds
                        // int.MaxValue and is rejected, leaving the text unchanged.
                        if (int.TryParse(s, out int seed))
                        {
                            _landingSiteKeyboardInputString = s;
                        }
                    }
                }

                // The delete key is the first cell of the third row. Its first tap clears all the
                // text; a tap on already empty text closes the keypad without changing the seed.
                Rectangle deleteRectangle = new Rectangle(_landingSiteKeyboardRectangle.X + (int)(0 * _pixelScale), (int)(_landingSiteKeyboardRectangle.Y + 64 * _pixelScale), (int)(32 * _pixelScale), (int)(32 * _pixelScale));
                if (deleteRectangle.Contains(releasePosition.X, releasePosition.Y))
                {
                    if (_landingSiteKeyboardInputString == string.Empty)
                    {
                        _landingSiteKeyboardActive = false;
                    }
                    else
                    {
                        _landingSiteKeyboardInputString = string.Empty;
                    }
                }
                else
                {
                    // The random key, the middle cell of the third row, replaces the text with a
                    // fresh non-negative random int.
                    Rectangle randomRectangle = new Rectangle((int)(_landingSiteKeyboardRectangle.X + 64 * _pixelScale), (int)(_landingSiteKeyboardRectangle.Y + 64 * _pixelScale), (int)(32 * _pixelScale), (int)(32 * _pixelScale));
                    if (randomRectangle.Contains(releasePosition.X, releasePosition.Y))
                    {
                        _landingSiteKeyboardInputString = _random.Next().ToString();
                    }
                    else
                    {
                        // The enter key, the last cell of the third row, stores the typed seed.
                        // Empty text keeps the previous seed.
                        Rectangle enterRectangle = new Rectangle((int)(_landingSiteKeyboardRectangle.X + 128 * _pixelScale), (int)(_landingSiteKeyboardRectangle.Y + 64 * _pixelScale), (int)(32 * _pixelScale), (int)(32 * _pixelScale));
                        if (enterRectangle.Contains(releasePosition.X, releasePosition.Y))
                        {
                            if (_landingSiteKeyboardInputString != string.Empty)
                            {
                                if (int.TryParse(_landingSiteKeyboardInputString, out int seed))
                                {
                                    Parameters.WorldSeed = seed;
                                }
                            }

                            // Enter closes the keypad whether or not a new seed was stored.
                            _landingSiteKeyboardActive = false;
                        }
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Updates the setting tied to the dragged interaction. Lander and sun drags set an azimuth
        /// from the drag's direction around the map centre, ignoring its distance. Height and speed
        /// drags map X along the track to a rounded value, and only while page 1 is shown.
        /// </summary>
        public void RegisterDrag(int interactionIdentifier, Vector2 dragPosition)
        {
            if (!_landingSiteKeyboardActive)
            {
                Interaction<InteractionContext> interaction = _activeInteractions.FirstOrDefault(i => i.Identifier == interactionIdentifier);
                if (interaction is not null)
                {
                    // The angle is worked out for every drag, even for contexts that do not use
                    // it.
                    Vector2 deltaPosition = dragPosition - _aerialMapPosition;

                    // This inverts Draw's (sin, cos) placement, with Y negated because screen Y
                    // points down. Straight below the centre gives atan2(−dy, 0) = −π/2, so the
                    // angle is 0. Directly right gives atan2(0, dx) = 0, so the angle is π/2.
                    float azimuthAngle = (float)(Math.PI / 2f + Math.Atan2(-deltaPosition.Y, deltaPosition.X));
                    // Atan2 lies in (−π, π], so the sum lies in (−π/2, 3π/2]. Adding 2π to
                    // negative results brings every angle into [0, 2π).
                    if (azimuthAngle < 0)
                    {
                        azimuthAngle += (float)(2f * Math.PI);
                    }

                    switch (interaction.Context)
                    {
                        case InteractionContext.Lander:
                            Parameters.LanderAzimuthAngle = azimuthAngle;
                            break;

                        case InteractionContext.Sun:
                            Parameters.SunAzimuthAngle = azimuthAngle;
                            break;

                        case InteractionContext.Height:
                            if (_selectedPage == 1)
                            {
                                // X is clamped to the track, mapped to 500–1500 and rounded to the
                                // nearest 100. Math.Round's default rounds halves to even: a drag
                                // at 35% gives 850, and 8.5 rounds to 8, so the height is 800. At
                                // 45%, 950 becomes 1000.
                                float heightFraction = Globals.Clamp((dragPosition.X - _heightValueRectangle.X) / _heightValueRectangle.Width, 0f, 1f);
                                float height = 500 + heightFraction * 1000;
                                Parameters.LanderHeight = (int)(Math.Round(height / 100) * 100);
                            }
                            break;

                        case InteractionContext.Speed:
                            if (_selectedPage == 1)
                            {
                                // Maps to 20–100 and rounds to a multiple of 10 the same way. For
                                // example, 65 gives 6.5, which rounds to 6, so the speed is 60.
                                float speedFraction = Globals.Clamp((dragPosition.X - _speedValueRectangle.X) / _speedValueRectangle.Width, 0f, 1f);
                                float speed = 20 + speedFraction * 80;
                                Parameters.LanderSpeed = (int)(Math.Round(speed / 10) * 10);
                            }
                            break;

                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Disposes only the two 1x1 textures made in the constructor. The font and the icon and
        /// map textures passed in are not disposed here. The disposing flag is not consulted.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _sliderLineTexture.Dispose();
            _onScreenKeyboardBackgroundTexture.Dispose();
        }

        /// <summary>
        /// Standard dispose pattern entry point: releases the owned textures, then tells the
        /// garbage collector no finaliser run is needed.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
