/*
 * Runs a three-page, touch-driven settings screen that shows six options, two per page, and steps
 * each option to its next value when it is tapped. The constructor computes every hit rectangle
 * and text position once, from the viewport size and pixel scale. Draw renders the current page
 * from those positions and from the Parameters object. RegisterPress and RegisterRelease together
 * turn one touch into an action: the press records which control it started on under the caller's
 * identifier, and the matching release acts only if it ends inside that same control.
 * RegisterRelease changes Parameters and the selected page, and reports a Back or SettingChanged
 * response to its caller.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using PeriluneCore.UserInterface.Enums;
using PeriluneCore.Utility.Enums;
using PeriluneCore.Utility;

using System;
using System.Collections.Generic;
using System.Linq;

namespace PeriluneCore.UserInterface
{
    /// <summary>
    /// Holds the fixed layout, the current page and the touches still in progress. A press does
    /// nothing on its own: only a RegisterRelease with the same identifier can change a setting,
    /// turn the page or report Back, and the new values can then be read from Parameters.
    /// </summary>
    public class SettingsMenu
    {
        #region Local variables

        /// <remarks>
        /// Keep in sync with <see cref="Resources"/>.
        /// </remarks>
        private const string ZeroTimes = "0x";

        /// <remarks>
        /// Keep in sync with <see cref="Resources"/>.
        /// </remarks>
        private const string OneTimes = "1x";

        /// <remarks>
        /// Keep in sync with <see cref="Resources"/>.
        /// </remarks>
        private const string TwoTimes = "2x";

        /// <remarks>
        /// Keep in sync with <see cref="Resources"/>.
        /// </remarks>
        private const string ThreeTimes = "3x";

        /// <remarks>
        /// Keep in sync with <see cref="Resources"/>.
        /// </remarks>
        private const string FourTimes = "4x";

        /// <summary>
        /// Names the control a press began on. It is stored with each pending interaction so that
        /// the release can be tested against that same control's rectangle rather than against
        /// whatever lies under the finger.
        /// </summary>
        private enum InteractionContext { Back, PageBack, PageForward, SpacecraftDetail, TerrainDetail, TerrainResolution, TouchSensitivity, VoiceVolume, StarScale }

        /// <summary>
        /// Multiplier applied to every layout size, every text scale and every icon scale. For
        /// example, the 48-pixel buttons become 96 pixels wide at a scale of 2.
        /// </summary>
        private readonly float _pixelScale;
        /// <summary>
        /// Presses that landed on a control and have not yet been released. Each entry carries the
        /// caller's identifier, so several touches can be tracked at the same time.
        /// </summary>
        private readonly List<Interaction<InteractionContext>> _activeInteractions;
        private readonly SpriteFont _font;
        /// <summary>
        /// Top-left button, 48 by 48 scaled pixels. It is drawn on every page and hit-tested before
        /// any control that belongs to a page.
        /// </summary>
        private readonly Rectangle _backRectangle;
        /// <summary>
        /// The two bottom buttons sit side by side, each 48 by 48 scaled pixels. Page back ends at
        /// the horizontal centre and page forward starts there; with width 480 and scale 1 they
        /// begin at x 192 and x 240.
        /// </summary>
        private readonly Rectangle _pageBackRectangle;
        private readonly Rectangle _pageForwardRectangle;
        /// <summary>
        /// Top-left corners for label text drawn at 0.75 times the font size times the pixel scale.
        /// Each is centred horizontally across the full viewport width.
        /// </summary>
        private readonly Vector2 _spacecraftDetailLabelPosition;
        private readonly Vector2 _terrainDetailLabelPosition;
        private readonly Vector2 _terrainResolutionLabelPosition;
        private readonly Vector2 _touchSensitivityLabelPosition;
        private readonly Vector2 _voiceVolumeLabelPosition;
        private readonly Vector2 _starScaleLabelPosition;
        /// <summary>
        /// Each value rectangle spans the viewport width less a 16-pixel scaled margin on both
        /// sides. It is both the tap target that advances a setting and the area inside which the
        /// current value text is centred.
        /// </summary>
        private readonly Rectangle _spacecraftDetailValueRectangle;
        private readonly Rectangle _terrainDetailValueRectangle;
        private readonly Rectangle _terrainResolutionValueRectangle;
        private readonly Rectangle _touchSensitivityValueRectangle;
        private readonly Rectangle _voiceVolumeValueRectangle;
        private readonly Rectangle _starScaleValueRectangle;
        /// <summary>
        /// Index of the page shown, from 0 to 2. Page buttons are hit-tested only on the pages
        /// where they are drawn, and a page change drops every other pending press except Back,
        /// which keeps the index in that range. A Back release resets it to 0.
        /// </summary>
        private int _selectedPage;
        #endregion

        #region Interface

        /// <summary>
        /// Colour of the labels and icons. Value text is drawn in white whatever this is set to.
        /// </summary>
        public Color TextColour { get; set; }

        /// <summary>
        /// Sprite sheet read in 32 by 32 cells along its top row: x 0 for back, x 64 for page back
        /// and x 96 for page forward.
        /// </summary>
        public Texture2D IconsTexture { get; set; }

        /// <summary>
        /// Read by Draw and changed in place by RegisterRelease. Because the release code assigns
        /// through this property's members, this must be a reference type, so the object passed in
        /// as initialParameters is the one that gets modified.
        /// </summary>
        public SettingsParameters Parameters { get; set; }

        /// <summary>
        /// The layout is computed once here from the viewport bounds. Nothing updates it
        /// afterwards, so later changes to the viewport size are not reflected in the rectangles or
        /// positions.
        /// </summary>
        public SettingsMenu(Color textColour, SpriteFont font, Texture2D iconsTexture, SettingsParameters initialParameters, GraphicsDevice graphicsDevice, float pixelScale)
        {
            _pixelScale = pixelScale;
            _activeInteractions = new List<Interaction<InteractionContext>>();
            _font = font;

            _backRectangle = new Rectangle(0, 0, (int)(48 * _pixelScale), (int)(48 * _pixelScale));
            _pageBackRectangle = new Rectangle((int)((graphicsDevice.Viewport.Bounds.Width / 2f) - (48 * _pixelScale)), (int)(graphicsDevice.Viewport.Bounds.Height - (48 * _pixelScale)), (int)(48 * _pixelScale), (int)(48 * _pixelScale));
            _pageForwardRectangle = new Rectangle((int)(graphicsDevice.Viewport.Bounds.Width / 2f), (int)(graphicsDevice.Viewport.Bounds.Height - (48 * _pixelScale)), (int)(48 * _pixelScale), (int)(48 * _pixelScale));

            #region Drawn coords
            // Each page stacks a label, its value, a 16-pixel scaled gap, a second label and its
            // value, starting 64 scaled pixels down. totalYValue sums the height of that block so
            // it can be centred vertically afterwards.
            int yValue = (int)(64 * _pixelScale);
            int totalYValue = 0;
            // Text is drawn at 0.75 of the font size times the pixel scale, so every measurement
            // applies the same factor. Each label is measured with the trailing colon it is drawn
            // with.
            Vector2 spacecraftDetailLabelSize = (0.75f * _font.MeasureString($"{Resources.spacecraftDetail}:")) * _pixelScale;
            _spacecraftDetailLabelPosition = new Vector2((graphicsDevice.Viewport.Bounds.Width - spacecraftDetailLabelSize.X) / 2, yValue);
            yValue += (int)spacecraftDetailLabelSize.Y;
            totalYValue += (int)spacecraftDetailLabelSize.Y;
            // Measuring all of the possible values joined together gives a height that fits
            // whichever value is shown. This keeps the rectangle's size fixed as the setting
            // changes.
            int valueRectangleHeight = (int)((0.75f * _font.MeasureString($"{Resources.low}{Resources.high}").Y) * _pixelScale);
            _spacecraftDetailValueRectangle = new Rectangle((int)(16 * _pixelScale), yValue, (int)(graphicsDevice.Viewport.Bounds.Width - (32 * _pixelScale)), valueRectangleHeight);
            yValue += (int)(valueRectangleHeight + (16 * _pixelScale));
            totalYValue += (int)(valueRectangleHeight + (16 * _pixelScale));
            Vector2 terrainDetailLabelSize = (0.75f * _font.MeasureString($"{Resources.terrainDetail}:")) * _pixelScale;
            _terrainDetailLabelPosition = new Vector2((graphicsDevice.Viewport.Bounds.Width - terrainDetailLabelSize.X) / 2, yValue);
            yValue += (int)terrainDetailLabelSize.Y;
            totalYValue += (int)terrainDetailLabelSize.Y;
            valueRectangleHeight = (int)((0.75f * _font.MeasureString($"{Resources.low}{Resources.medium}{Resources.high}").Y) * _pixelScale);
            _terrainDetailValueRectangle = new Rectangle((int)(16 * _pixelScale), yValue, (int)(graphicsDevice.Viewport.Bounds.Width - (32 * _pixelScale)), valueRectangleHeight);
            // Only the height of the last value is added here, with no gap after it, so the total
            // matches exactly the block that is drawn.
            totalYValue += valueRectangleHeight;
            // Centres the block between a 64-pixel scaled margin at the top and another at the
            // bottom. With height 800, scale 1 and a total of 200, the shift is (800 - 128 - 200)
            // / 2 = 236, so the block runs from 300 to 500, leaving 300 above and 300 below.
            int yAdjustment = (int)((graphicsDevice.Viewport.Bounds.Height - (128 * _pixelScale) - totalYValue) / 2);
            // Both labels and both value rectangles move by the same amount, which keeps their
            // spacing. The rectangles have to move as well because they are the hit targets used
            // by RegisterPress and RegisterRelease.
            _spacecraftDetailLabelPosition.Y += yAdjustment;
            _terrainDetailLabelPosition.Y += yAdjustment;
            _spacecraftDetailValueRectangle.Y += yAdjustment;
            _terrainDetailValueRectangle.Y += yAdjustment;
    
            // Page 1 repeats the same layout for terrain resolution and touch sensitivity. Both
            // value heights are measured from the low, medium and high texts.
            yValue = (int)(64 * _pixelScale);
            totalYValue = 0;
            Vector2 terrainResolutionLabelSize = (0.75f * _font.MeasureString($"{Resources.terrainResolution}:")) * _pixelScale;
            _terrainResolutionLabelPosition = new Vector2((graphicsDevice.Viewport.Bounds.Width - terrainResolutionLabelSize.X) / 2, yValue);
            yValue += (int)terrainResolutionLabelSize.Y;
            totalYValue += (int)terrainResolutionLabelSize.Y;
            valueRectangleHeight = (int)((0.75f * _font.MeasureString($"{Resources.low}{Resources.medium}{Resources.high}").Y) * _pixelScale);
            _terrainResolutionValueRectangle = new Rectangle((int)(16 * _pixelScale), yValue, (int)(graphicsDevice.Viewport.Bounds.Width - (32 * _pixelScale)), valueRectangleHeight);
            yValue += (int)(valueRectangleHeight + (16 * _pixelScale));
            totalYValue += (int)(valueRectangleHeight + (16 * _pixelScale));
            Vector2 touchSensitivityLabelSize = (0.75f * _font.MeasureString($"{Resources.touchSensitivity}:")) * _pixelScale;
            _touchSensitivityLabelPosition = new Vector2((graphicsDevice.Viewport.Bounds.Width - touchSensitivityLabelSize.X) / 2, yValue);
            yValue += (int)touchSensitivityLabelSize.Y;
            totalYValue += (int)touchSensitivityLabelSize.Y;
            valueRectangleHeight = (int)((0.75f * _font.MeasureString($"{Resources.low}{Resources.medium}{Resources.high}").Y) * _pixelScale);
            _touchSensitivityValueRectangle = new Rectangle((int)(16 * _pixelScale), yValue, (int)(graphicsDevice.Viewport.Bounds.Width - (32 * _pixelScale)), valueRectangleHeight);
            totalYValue += valueRectangleHeight;
            yAdjustment = (int)((graphicsDevice.Viewport.Bounds.Height - (128 * _pixelScale) - totalYValue) / 2);
            _terrainResolutionLabelPosition.Y += yAdjustment;
            _touchSensitivityLabelPosition.Y += yAdjustment;
            _terrainResolutionValueRectangle.Y += yAdjustment;
            _touchSensitivityValueRectangle.Y += yAdjustment;
    
            // Page 2 uses the same layout for voice volume and star scale. The star scale height
            // is measured from the zero text, including its no-stars note, together with the 1x to
            // 4x texts.
            yValue = (int)(64 * _pixelScale);
            totalYValue = 0;
            Vector2 voiceVolumeLabelSize = (0.75f * _font.MeasureString($"{Resources.voiceVolume}:")) * _pixelScale;
            _voiceVolumeLabelPosition = new Vector2((graphicsDevice.Viewport.Bounds.Width - voiceVolumeLabelSize.X) / 2, yValue);
            yValue += (int)voiceVolumeLabelSize.Y;
            totalYValue += (int)voiceVolumeLabelSize.Y;
            valueRectangleHeight = (int)((0.75f * _font.MeasureString($"{Resources.noVoice}{Resources.low}{Resources.normal}").Y) * _pixelScale);
            _voiceVolumeValueRectangle = new Rectangle((int)(16 * _pixelScale), yValue, (int)(graphicsDevice.Viewport.Bounds.Width - (32 * _pixelScale)), valueRectangleHeight);
            yValue += (int)(valueRectangleHeight + (16 * _pixelScale));
            totalYValue += (int)(valueRectangleHeight + (16 * _pixelScale));
            Vector2 starScaleLabelSize = (0.75f * _font.MeasureString($"{Resources.starScale}:")) * _pixelScale;
            _starScaleLabelPosition = new Vector2((graphicsDevice.Viewport.Bounds.Width - starScaleLabelSize.X) / 2, yValue);
            yValue += (int)starScaleLabelSize.Y;
            totalYValue += (int)starScaleLabelSize.Y;
            valueRectangleHeight = (int)((0.75f * _font.MeasureString($"{ZeroTimes} ({Resources.noStars})1x2x3x4x").Y) * _pixelScale);
            _starScaleValueRectangle = new Rectangle((int)(16 * _pixelScale), yValue, (int)(graphicsDevice.Viewport.Bounds.Width - (32 * _pixelScale)), valueRectangleHeight);
            totalYValue += valueRectangleHeight;
            yAdjustment = (int)((graphicsDevice.Viewport.Bounds.Height - (128 * _pixelScale) - totalYValue) / 2);
            _voiceVolumeLabelPosition.Y += yAdjustment;
            _starScaleLabelPosition.Y += yAdjustment;
            _voiceVolumeValueRectangle.Y += yAdjustment;
            _starScaleValueRectangle.Y += yAdjustment;
            #endregion

            TextColour = textColour;
            IconsTexture = iconsTexture;

            // When no initial parameters are given, the menu uses defaults: high detail,
            // resolution and sensitivity, normal voice volume and a star scale of one.
            if (initialParameters != null)
            {
                Parameters = initialParameters;
            }
            else
            {
                Parameters = new SettingsParameters
                {
                    SpacecraftDetail = SpacecraftDetailSettingsValue.High,
                    TerrainDetail = TerrainDetailSettingsValue.High,
                    TerrainResolution = TerrainResolutionSettingsValue.High,
                    TouchSensitivity = TouchSensitivitySettingsValue.High,
                    VoiceVolume = VoiceVolumeSettingsValue.Normal,
                    StarScale = StarScaleSettingsValue.One
                };
            }
        }
        #endregion

        #region Implementation

        /// <summary>
        /// Returns the menu to its first page with no pending presses. It is called on a Back
        /// release, so the next use of the menu starts from page 0.
        /// </summary>
        void CleanState()
        {
            _activeInteractions.Clear();
            _selectedPage = 0;
        }

        /// <summary>
        /// Always draws the back icon, then the arrows, labels and current values for the selected
        /// page. Each icon is drawn 8 scaled pixels inside its 48-pixel rectangle, so at scale 1 a
        /// 32-pixel cell fills the middle 32 of the 48. A page index outside 0 to 2 would draw only
        /// the back icon.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(IconsTexture, new Vector2(_backRectangle.X + (8 * _pixelScale), _backRectangle.Y + (8 * _pixelScale)), new Rectangle(0, 0, 32, 32), TextColour, 0, Vector2.Zero, _pixelScale, SpriteEffects.None, 0);

            switch (_selectedPage)
            {
                case 0:
                    // Page 0 shows only the forward arrow, which matches RegisterPress: on this
                    // page it hit-tests the forward button but not the page back button.
                    spriteBatch.Draw(IconsTexture, new Vector2(_pageForwardRectangle.X + (8 * _pixelScale), _pageForwardRectangle.Y + (8 * _pixelScale)), new Rectangle(96, 0, 32, 32), TextColour, 0, Vector2.Zero, _pixelScale, SpriteEffects.None, 0);
                    spriteBatch.DrawString(_font, $"{Resources.spacecraftDetail}:", _spacecraftDetailLabelPosition, TextColour, 0, Vector2.Zero, 0.75f * _pixelScale, SpriteEffects.None, 0);
                    // Any value other than Low shows the high text.
                    string value = Parameters.SpacecraftDetail == SpacecraftDetailSettingsValue.Low ? Resources.low : Resources.high;
                    // Centres the text horizontally inside its rectangle by adding half of the
                    // leftover width. The measurement uses the same 0.75 times pixel scale as the
                    // draw call that follows.
                    float valueWidth = (0.75f * _font.MeasureString(value).X) * _pixelScale;
                    spriteBatch.DrawString(_font, value, new Vector2(_spacecraftDetailValueRectangle.X + ((_spacecraftDetailValueRectangle.Width - valueWidth) / 2), _spacecraftDetailValueRectangle.Y), Color.White, 0, Vector2.Zero, 0.75f * _pixelScale, SpriteEffects.None, 0);
                    spriteBatch.DrawString(_font, $"{Resources.terrainDetail}:", _terrainDetailLabelPosition, TextColour, 0, Vector2.Zero, 0.75f * _pixelScale, SpriteEffects.None, 0);
                    // Any value that is neither Low nor Medium shows the high text.
                    value = Parameters.TerrainDetail == TerrainDetailSettingsValue.Low ? Resources.low : Parameters.TerrainDetail == TerrainDetailSettingsValue.Medium ? Resources.medium : Resources.high;
                    valueWidth = (0.75f * _font.MeasureString(value).X) * _pixelScale;
                    spriteBatch.DrawString(_font, value, new Vector2(_terrainDetailValueRectangle.X + ((_terrainDetailValueRectangle.Width - valueWidth) / 2), _terrainDetailValueRectangle.Y), Color.White, 0, Vector2.Zero, 0.75f * _pixelScale, SpriteEffects.None, 0);
                    break;
                case 1:
                    // Page 1 is the only page that shows both arrows.
                    spriteBatch.Draw(IconsTexture, new Vector2(_pageBackRectangle.X + (8 * _pixelScale), _pageBackRectangle.Y + (8 * _pixelScale)), new Rectangle(64, 0, 32, 32), TextColour, 0, Vector2.Zero, _pixelScale, SpriteEffects.None, 0);
                    spriteBatch.Draw(IconsTexture, new Vector2(_pageForwardRectangle.X + (8 * _pixelScale), _pageForwardRectangle.Y + (8 * _pixelScale)), new Rectangle(96, 0, 32, 32), TextColour, 0, Vector2.Zero, _pixelScale, SpriteEffects.None, 0);
                    spriteBatch.DrawString(_font, $"{Resources.terrainResolution}:", _terrainResolutionLabelPosition, TextColour, 0, Vector2.Zero, 0.75f * _pixelScale, SpriteEffects.None, 0);
                    value = Parameters.TerrainResolution == TerrainResolutionSettingsValue.Low ? Resources.low : Parameters.TerrainResolution == TerrainResolutionSettingsValue.Medium ? Resources.medium : Resources.high;
                    valueWidth = (0.75f * _font.MeasureString(value).X) * _pixelScale;
                    spriteBatch.DrawString(_font, value, new Vector2(_terrainResolutionValueRectangle.X + ((_terrainResolutionValueRectangle.Width - valueWidth) / 2), _terrainResolutionValueRectangle.Y), Color.White, 0, Vector2.Zero, 0.75f * _pixelScale, SpriteEffects.None, 0);
                    spriteBatch.DrawString(_font, $"{Resources.touchSensitivity}:", _touchSensitivityLabelPosition, TextColour, 0, Vector2.Zero, 0.75f * _pixelScale, SpriteEffects.None, 0);
                    value = Parameters.TouchSensitivity == TouchSensitivitySettingsValue.Low ? Resources.low : Parameters.TouchSensitivity == TouchSensitivitySettingsValue.Medium ? Resources.medium : Resources.high;
                    valueWidth = (0.75f * _font.MeasureString(value).X) * _pixelScale;
                    spriteBatch.DrawString(_font, value, new Vector2(_touchSensitivityValueRectangle.X + ((_touchSensitivityValueRectangle.Width - valueWidth) / 2), _touchSensitivityValueRectangle.Y), Color.White, 0, Vector2.Zero, 0.75f * _pixelScale, SpriteEffects.None, 0);
                    break;
                case 2:
                    // Page 2 shows only the page back arrow, and forward presses are not
                    // registered on this page.
                    spriteBatch.Draw(IconsTexture, new Vector2(_pageBackRectangle.X + (8 * _pixelScale), _pageBackRectangle.Y + (8 * _pixelScale)), new Rectangle(64, 0, 32, 32), TextColour, 0, Vector2.Zero, _pixelScale, SpriteEffects.None, 0);
                    spriteBatch.DrawString(_font, $"{Resources.voiceVolume}:", _voiceVolumeLabelPosition, TextColour, 0, Vector2.Zero, 0.75f * _pixelScale, SpriteEffects.None, 0);
                    // Off shows the no-voice text, Low shows the low text, and any other value
                    // shows the normal text.
                    value = Parameters.VoiceVolume == VoiceVolumeSettingsValue.Off ? Resources.noVoice : Parameters.VoiceVolume == VoiceVolumeSettingsValue.Low ? Resources.low : Resources.normal;
                    valueWidth = (0.75f * _font.MeasureString(value).X) * _pixelScale;
                    spriteBatch.DrawString(_font, value, new Vector2(_voiceVolumeValueRectangle.X + ((_voiceVolumeValueRectangle.Width - valueWidth) / 2), _voiceVolumeValueRectangle.Y), Color.White, 0, Vector2.Zero, 0.75f * _pixelScale, SpriteEffects.None, 0);
                    spriteBatch.DrawString(_font, $"{Resources.starScale}:", _starScaleLabelPosition, TextColour, 0, Vector2.Zero, 0.75f * _pixelScale, SpriteEffects.None, 0);
                    // Zero appends the no-stars note after 0x. Any value past Three falls through
                    // to the 4x text.
                    value = Parameters.StarScale == StarScaleSettingsValue.Zero ? $"{ZeroTimes} ({Resources.noStars})" : Parameters.StarScale == StarScaleSettingsValue.One ? OneTimes : Parameters.StarScale == StarScaleSettingsValue.Two ? TwoTimes : Parameters.StarScale == StarScaleSettingsValue.Three ? ThreeTimes : FourTimes;
                    valueWidth = (0.75f * _font.MeasureString(value).X) * _pixelScale;
                    spriteBatch.DrawString(_font, value, new Vector2(_starScaleValueRectangle.X + ((_starScaleValueRectangle.Width - valueWidth) / 2), _starScaleValueRectangle.Y), Color.White, 0, Vector2.Zero, 0.75f * _pixelScale, SpriteEffects.None, 0);
                    break;
            }
        }

        /// <summary>
        /// Records which control a new touch started on. The back button is checked first on every
        /// page; after that only the controls drawn on the current page are tested, in order, and
        /// the first rectangle that contains the point wins. A press on no control is not recorded,
        /// so its later release returns null.
        /// </summary>
        public void RegisterPress(int interactionIdentifier, Vector2 pressPosition)
        {
            InteractionContext? context = null;
            if (_backRectangle.Contains(pressPosition.X, pressPosition.Y))
            {
                context = InteractionContext.Back;
            }
            else
            {
                switch (_selectedPage)
                {
                    case 0:
                        if (_pageForwardRectangle.Contains(pressPosition.X, pressPosition.Y))
                        {
                            context = InteractionContext.PageForward;
                        }
                        else if (_spacecraftDetailValueRectangle.Contains(pressPosition.X, pressPosition.Y))
                        {
                            context = InteractionContext.SpacecraftDetail;
                        }
                        else if (_terrainDetailValueRectangle.Contains(pressPosition.X, pressPosition.Y))
                        {
                            context = InteractionContext.TerrainDetail;
                        }
                        break;
                    case 1:
                        if (_pageBackRectangle.Contains(pressPosition.X, pressPosition.Y))
                        {
                            context = InteractionContext.PageBack;
                        }
                        else if (_pageForwardRectangle.Contains(pressPosition.X, pressPosition.Y))
                        {
                            context = InteractionContext.PageForward;
                        }
                        else if (_terrainResolutionValueRectangle.Contains(pressPosition.X, pressPosition.Y))
                        {
                            context = InteractionContext.TerrainResolution;
                        }
                        else if (_touchSensitivityValueRectangle.Contains(pressPosition.X, pressPosition.Y))
                        {
                            context = InteractionContext.TouchSensitivity;
                        }
                        break;
                    case 2:
                        if (_pageBackRectangle.Contains(pressPosition.X, pressPosition.Y))
                        {
                            context = InteractionContext.PageBack;
                        }
                        else if (_voiceVolumeValueRectangle.Contains(pressPosition.X, pressPosition.Y))
                        {
                            context = InteractionContext.VoiceVolume;
                        }
                        else if (_starScaleValueRectangle.Contains(pressPosition.X, pressPosition.Y))
                        {
                            context = InteractionContext.StarScale;
                        }
                        break;
                }
            }

            if (context != null)
            {
                // The entry stores the identifier, the press position and the context. The release
                // test below uses the context together with the release position.
                _activeInteractions.Add(new Interaction<InteractionContext>(interactionIdentifier, pressPosition, context.Value));
            }
        }

        /// <summary>
        /// Completes a touch that began in RegisterPress with the same identifier. The action fires
        /// only if the release lands inside the rectangle of the control the press began on, so
        /// sliding off a control cancels it. Returns Back or SettingChanged, or null for a page
        /// turn, a cancelled touch or an unknown identifier.
        /// </summary>
        public SettingsMenuResponse? RegisterRelease(int interactionIdentifier, Vector2 releasePosition)
        {
            SettingsMenuResponse? result = null;
            // If the same identifier was pressed more than once without a release, the earliest
            // pending entry is the one acted on.
            Interaction<InteractionContext> interaction = _activeInteractions.FirstOrDefault(i => i.Identifier == interactionIdentifier);
            if (interaction != null)
            {
                switch (interaction.Context)
                {
                    case InteractionContext.Back:
                        if (_backRectangle.Contains(releasePosition.X, releasePosition.Y))
                        {
                            result = SettingsMenuResponse.Back;
                            // Clearing here also drops every other pending press and returns the
                            // menu to page 0. The list is then empty, so the Remove at the end has
                            // nothing to remove.
                            CleanState();
                        }
                        break;
                    case InteractionContext.PageBack:
                        if (_pageBackRectangle.Contains(releasePosition.X, releasePosition.Y))
                        {
                            // No bound check is made here. The page stays in range because
                            // PageBack presses are registered only on pages 1 and 2.
                            --_selectedPage;
                            // Pending presses on the old page's controls are discarded, including
                            // this one. A held back button is kept because that button exists on
                            // every page.
                            _activeInteractions.RemoveAll(i => i.Context != InteractionContext.Back);
                        }
                        break;
                    case InteractionContext.PageForward:
                        if (_pageForwardRectangle.Contains(releasePosition.X, releasePosition.Y))
                        {
                            // PageForward presses are registered only on pages 0 and 1, so this
                            // step can reach 2 at most.
                            ++_selectedPage;
                            _activeInteractions.RemoveAll(i => i.Context != InteractionContext.Back);
                        }
                        break;
                    case InteractionContext.SpacecraftDetail:
                        // The page check means a setting changes only while its page is the one
                        // shown.
                        if (_selectedPage == 0 && _spacecraftDetailValueRectangle.Contains(releasePosition.X, releasePosition.Y))
                        {
                            // The response is set before the value is advanced; the new value is
                            // already in Parameters by the time the call returns.
                            result = SettingsMenuResponse.SettingChanged;
                            // Toggles between the two values, so each tap flips Low to High or
                            // High to Low.
                            switch (Parameters.SpacecraftDetail)
                            {
                                case SpacecraftDetailSettingsValue.Low:
                                    Parameters.SpacecraftDetail = SpacecraftDetailSettingsValue.High;
                                    break;
                                case SpacecraftDetailSettingsValue.High:
                                    Parameters.SpacecraftDetail = SpacecraftDetailSettingsValue.Low;
                                    break;
                            }
                        }
                        break;
                    case InteractionContext.TerrainDetail:
                        if (_selectedPage == 0 && _terrainDetailValueRectangle.Contains(releasePosition.X, releasePosition.Y))
                        {
                            result = SettingsMenuResponse.SettingChanged;
                            // Cycles Low, Medium, High and back to Low, moving one step per tap.
                            // Two taps from High reach Medium.
                            switch (Parameters.TerrainDetail)
                            {
                                case TerrainDetailSettingsValue.Low:
                                    Parameters.TerrainDetail = TerrainDetailSettingsValue.Medium;
                                    break;
                                case TerrainDetailSettingsValue.Medium:
                                    Parameters.TerrainDetail = TerrainDetailSettingsValue.High;
                                    break;
                                case TerrainDetailSettingsValue.High:
                                    Parameters.TerrainDetail = TerrainDetailSettingsValue.Low;
                                    break;
                            }
                        }
                        break;
                    case InteractionContext.TerrainResolution:
                        if (_selectedPage == 1 && _terrainResolutionValueRectangle.Contains(releasePosition.X, releasePosition.Y))
                        {
                            result = SettingsMenuResponse.SettingChanged;
                            // The same three-step cycle as terrain detail, wrapping from High back
                            // to Low.
                            switch (Parameters.TerrainResolution)
                            {
                                case TerrainResolutionSettingsValue.Low:
                                    Parameters.TerrainResolution = TerrainResolutionSettingsValue.Medium;
                                    break;
                                case TerrainResolutionSettingsValue.Medium:
                                    Parameters.TerrainResolution = TerrainResolutionSettingsValue.High;
                                    break;
                                case TerrainResolutionSettingsValue.High:
                                    Parameters.TerrainResolution = TerrainResolutionSettingsValue.Low;
                                    break;
                            }
                        }
                        break;
                    case InteractionContext.TouchSensitivity:
                        if (_selectedPage == 1 && _touchSensitivityValueRectangle.Contains(releasePosition.X, releasePosition.Y))
                        {
                            result = SettingsMenuResponse.SettingChanged;
                            // Also a three-step cycle, so three taps return touch sensitivity to
                            // the value it started at.
                            switch (Parameters.TouchSensitivity)
                            {
                                case TouchSensitivitySettingsValue.Low:
                                    Parameters.TouchSensitivity = TouchSensitivitySettingsValue.Medium;
                                    break;
                                case TouchSensitivitySettingsValue.Medium:
                                    Parameters.TouchSensitivity = TouchSensitivitySettingsValue.High;
                                    break;
                                case TouchSensitivitySettingsValue.High:
                                    Parameters.TouchSensitivity = TouchSensitivitySettingsValue.Low;
                                    break;
                            }
                        }
                        break;
                    case InteractionContext.VoiceVolume:
                        if (_selectedPage == 2 && _voiceVolumeValueRectangle.Contains(releasePosition.X, releasePosition.Y))
                        {
                            result = SettingsMenuResponse.SettingChanged;
                            // Cycles Off, Low, Normal and back to Off, so a single tap from Normal
                            // mutes the voice.
                            switch (Parameters.VoiceVolume)
                            {
                                case VoiceVolumeSettingsValue.Off:
                                    Parameters.VoiceVolume = VoiceVolumeSettingsValue.Low;
                                    break;
                                case VoiceVolumeSettingsValue.Low:
                                    Parameters.VoiceVolume = VoiceVolumeSettingsValue.Normal;
                                    break;
                                case VoiceVolumeSettingsValue.Normal:
                                    Parameters.VoiceVolume = VoiceVolumeSettingsValue.Off;
                                    break;
                            }
                        }
                        break;
                    case InteractionContext.StarScale:
                        if (_selectedPage == 2 && _starScaleValueRectangle.Contains(releasePosition.X, releasePosition.Y))
                        {
                            result = SettingsMenuResponse.SettingChanged;
                            // Steps from 0x up to 4x and wraps from Four back to Zero. For
                            // example, three taps from One reach Four, and a fourth tap gives
                            // Zero.
                            switch (Parameters.StarScale)
                            {
                                case StarScaleSettingsValue.Zero:
                                    Parameters.StarScale = StarScaleSettingsValue.One;
                                    break;
                                case StarScaleSettingsValue.One:
                                    Parameters.StarScale = StarScaleSettingsValue.Two;
                                    break;
                                case StarScaleSettingsValue.Two:
                                    Parameters.StarScale = StarScaleSettingsValue.Three;
                                    break;
                                case StarScaleSettingsValue.Three:
                                    Parameters.StarScale = StarScaleSettingsValue.Four;
                                    break;
                                case StarScaleSettingsValue.Four:
                                    Parameters.StarScale = StarScaleSettingsValue.Zero;
                                    break;
                            }
                        }
                        break;
                }

                // Each matched release drops its pending entry, whether or not its action fired,
                // so a cancelled touch leaves nothing behind to be matched again.
                _activeInteractions.Remove(interaction);
            }

            // Null unless a Back or setting release finished inside the control it began on.
            return result;
        }
        #endregion
    }
}
