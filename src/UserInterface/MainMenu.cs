/*
 * Shows three centred text buttons and turns paired press and release events into a menu choice.
 * The constructor measures each label once to fix its hit rectangle, which Draw also uses as the
 * text position. RegisterPress records presses that land on a button under their identifier;
 * RegisterRelease looks that identifier up and reports a choice only if the release lands on the
 * same button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PeriluneCore.UserInterface.Enums;

namespace PeriluneCore.UserInterface;

public class MainMenu
{
    private readonly float _pixelScale;
    
    /// <summary>
    /// Open presses that began on a button; several can be held at once, told apart by identifier.
    /// </summary>
    private readonly List<Interaction<InteractionContext>> _activeInteractions;
    
    private readonly SpriteFont _font;
    
    private readonly Rectangle _flyRectangle;
    private readonly Rectangle _settingsRectangle;
    private readonly Rectangle _helpRectangle;

    public Color TextColour { get; set; }
    
    public MainMenu(Color textColour,
        SpriteFont font,
        GraphicsDevice graphicsDevice,
        float pixelScale)
    {
        _pixelScale = pixelScale;
        
        _activeInteractions = [];

        _font = font;
        
        // Scaled by the same pixel scale Draw uses, so the rectangle covers the drawn text.
        var flySize = _font.MeasureString(Resources.fly) * _pixelScale;
        
        // E.g. viewport 800×480, scaled label 200×40, scale 2: X = (800−200)/2 = 300, Y =
        // (480−40)/2 − 120 = 100. The middle button sits at the exact centre and this one sits 60
        // scaled pixels above.
        _flyRectangle = new Rectangle(
            (int)((graphicsDevice.Viewport.Bounds.Width - flySize.X) / 2.0f),
            (int)((graphicsDevice.Viewport.Bounds.Height - flySize.Y) / 2.0f - (60 * _pixelScale)),
            (int)flySize.X,
            (int)flySize.Y);
        
        var settingsSize = _font.MeasureString(Resources.settings) * _pixelScale;
        
        _settingsRectangle = new Rectangle(
            (int)((graphicsDevice.Viewport.Bounds.Width - settingsSize.X) / 2.0f),
            (int)((graphicsDevice.Viewport.Bounds.Height - settingsSize.Y) / 2.0f),
            (int)settingsSize.X,
            (int)settingsSize.Y);
        
        var helpSize = _font.MeasureString(Resources.help) * _pixelScale;
        
        _helpRectangle = new Rectangle(
            (int)((graphicsDevice.Viewport.Bounds.Width - helpSize.X) / 2.0f),
            (int)((graphicsDevice.Viewport.Bounds.Height - helpSize.Y) / 2.0f + (60 * _pixelScale)),
            (int)helpSize.X,
            (int)helpSize.Y);

        TextColour = textColour;
    }

    /// <summary>
    /// Drops every open press, so once a button fires, other presses still held yield nothing on
    /// release.
    /// </summary>
    private void CleanState()
    {
        _activeInteractions.Clear();
    }
    
    public void Draw(SpriteBatch spriteBatch)
    {
        spriteBatch.DrawString(_font,
            Resources.fly,
            new Vector2(_flyRectangle.X,
                _flyRectangle.Y),
            TextColour,
            0.0f,
            Vector2.Zero,
            _pixelScale,
            SpriteEffects.None,
            0.0f);
        
        spriteBatch.DrawString(_font,
            Resources.settings,
            new Vector2(_settingsRectangle.X,
                _settingsRectangle.Y),
            TextColour,
            0.0f,
            Vector2.Zero,
            _pixelScale,
            SpriteEffects.None,
            0.0f);
        
        spriteBatch.DrawString(_font,
            Resources.help,
            new Vector2(_helpRectangle.X,
                _helpRectangle.Y),
            TextColour,
            0.0f,
            Vector2.Zero,
            _pixelScale,
            SpriteEffects.None,
            0.0f);
    }
    
    /// <summary>
    /// Rectangles are tested in the order fly, settings, help, and the first hit wins; presses on
    /// no button are not recorded. Repeating an identifier adds a second entry.
    /// </summary>
    public void RegisterPress(int interactionIdentifier, Vector2 pressPosition)
    {
        InteractionContext? interactionContext = null;
        
        if (_flyRectangle.Contains(pressPosition.X, pressPosition.Y))
        {
            interactionContext = InteractionContext.Fly;
        }
        else if (_settingsRectangle.Contains(pressPosition.X, pressPosition.Y))
        {
            interactionContext = InteractionContext.Settings;
        }
        else if (_helpRectangle.Contains(pressPosition.X, pressPosition.Y))
        {
            interactionContext = InteractionContext.Help;
        }

        if (interactionContext.HasValue)
        {
            _activeInteractions.Add(new Interaction<InteractionContext>(interactionIdentifier, pressPosition,
                interactionContext.Value));
        }
    }
    
    /// <summary>
    /// Returns null when the identifier has no open press or the release falls off the button the
    /// press began on, so dragging between buttons chooses nothing.
    /// </summary>
    public MainMenuResponse? RegisterRelease(int interactionIdentifier, Vector2 releasePosition)
    {
        MainMenuResponse? response = null;
        
        // With duplicate identifiers, only the first entry is matched and removed.
        var interaction = _activeInteractions.FirstOrDefault(i =>
        {
            return i.Identifier == interactionIdentifier;
        });
        
        if (interaction != null)
        {
            switch (interaction.Context)
            {
                case InteractionContext.Fly:
                    
                    if (_flyRectangle.Contains(releasePosition.X, releasePosition.Y))
                    {
                        response = MainMenuResponse.Fly;
                        CleanState();
                    }
                    
                    break;
                case InteractionContext.Settings:
                    
                    if (_settingsRectangle.Contains(releasePosition.X, releasePosition.Y))
                    {
                        response = MainMenuResponse.Settings;
                        CleanState();
                    }
                    
                    break;
                case InteractionContext.Help:
                    
                    if (_helpRectangle.Contains(releasePosition.X, releasePosition.Y))
                    {
                        response = MainMenuResponse.Help;
                        CleanState();
                    }

                    break;
            }
            
            // Removed whether or not the button fired; after CleanState the list is already empty
            // and this finds nothing.
            _activeInteractions.Remove(interaction);
        }

        return response;
    }
    
    /// <summary>
    /// Button a press began on, kept private and mapped to MainMenuResponse only when a release
    /// confirms it.
    /// </summary>
    private enum InteractionContext
    {
        Fly,
        Settings,
        Help
    }

}
