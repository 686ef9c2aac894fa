/*
 * Runs the pause screen's three centred text buttons for resume, replay and exit, returning a
 * choice from a matching press and release. Hit rectangles are computed once from the viewport and
 * the scaled label sizes, and Draw writes each label at its rectangle's corner. A press is stored
 * only when it starts on a button; the release with the same identifier is then checked against
 * that button alone.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PeriluneCore.UserInterface.Enums;

namespace PeriluneCore.UserInterface;

public class PauseMenu
{
    private readonly float _pixelScale;
    
    /// <summary>
    /// Presses begun on a button and not yet released, one entry per press, keyed by identifier.
    /// </summary>
    private readonly List<Interaction<InteractionContext>> _activeInteractions;
    
    private readonly SpriteFont _font;
    
    private readonly Rectangle _resumeRectangle;
    private readonly Rectangle _replayRectangle;
    private readonly Rectangle _exitRectangle;

    public Color TextColour { get; set; }

    public PauseMenu(Color textColour,
        SpriteFont font,
        GraphicsDevice graphicsDevice,
        float pixelScale)
    {
        _pixelScale = pixelScale;
        
        _activeInteractions = [];
        
        _font = font;
        
        // Measured size times the pixel scale gives the on-screen size, matching the scale passed
        // to DrawString.
        var resumeSize = _font.MeasureString(Resources.resume) * _pixelScale;
        
        // Centred horizontally and placed 60 scaled pixels above the replay label's centre. E.g.
        // viewport 1280×720, scale 1.5, label measuring 80×20 (scaled 120×30): X = (1280−120)/2 =
        // 580, Y = (720−30)/2 − 90 = 255.
        _resumeRectangle = new Rectangle(
            (int)((graphicsDevice.Viewport.Bounds.Width - resumeSize.X) / 2.0f),
            (int)((graphicsDevice.Viewport.Bounds.Height - resumeSize.Y) / 2.0f - (60 * _pixelScale)),
            (int)resumeSize.X,
            (int)resumeSize.Y);
        
        var replaySize = _font.MeasureString(Resources.replay) * _pixelScale;
        
        _replayRectangle = new Rectangle(
            (int)((graphicsDevice.Viewport.Bounds.Width - replaySize.X) / 2.0f),
            (int)((graphicsDevice.Viewport.Bounds.Height - replaySize.Y) / 2.0f),
            (int)replaySize.X,
            (int)replaySize.Y);
        
        var exitSize = _font.MeasureString(Resources.exit) * _pixelScale;
        
        _exitRectangle = new Rectangle(
            (int)((graphicsDevice.Viewport.Bounds.Width - exitSize.X) / 2.0f),
            (int)((graphicsDevice.Viewport.Bounds.Height - exitSize.Y) / 2.0f + (60 * _pixelScale)),
            (int)exitSize.X,
            (int)exitSize.Y);

        TextColour = textColour;
    }

    /// <summary>
    /// Clears every open press once a choice is made, so any other held press returns null on
    /// release.
    /// </summary>
    private void CleanState()
    {
        _activeInteractions.Clear();
    }
    
    public void Draw(SpriteBatch spriteBatch)
    {
        spriteBatch.DrawString(_font,
            Resources.resume,
            new Vector2(_resumeRectangle.X,
                _resumeRectangle.Y),
            TextColour,
            0.0f,
            Vector2.Zero,
            _pixelScale,
            SpriteEffects.None,
            0.0f);
        
        spriteBatch.DrawString(_font,
            Resources.replay,
            new Vector2(_replayRectangle.X,
                _replayRectangle.Y),
            TextColour,
            0.0f,
            Vector2.Zero,
            _pixelScale,
            SpriteEffects.None,
            0.0f);
        
        spriteBatch.DrawString(_font,
            Resources.exit,
            new Vector2(_exitRectangle.X,
                _exitRectangle.Y),
            TextColour,
            0.0f,
            Vector2.Zero,
            _pixelScale,
            SpriteEffects.None,
            0.0f);
    }

    /// <summary>
    /// Checks resume, replay, then exit; the first rectangle containing the point decides. A press
    /// outside all three leaves no record, and a reused identifier creates a duplicate entry.
    /// </summary>
    public void RegisterPress(int interactionIdentifier, Vector2 pressPosition)
    {
        InteractionContext? interactionContext = null;
        
        if (_resumeRectangle.Contains(pressPosition.X, pressPosition.Y))
        {
            interactionContext = InteractionContext.Resume;
        }
        else if (_replayRectangle.Contains(pressPosition.X, pressPosition.Y))
        {
            interactionContext = InteractionContext.Replay;
        }
        else if (_exitRectangle.Contains(pressPosition.X, pressPosition.Y))
        {
            interactionContext = InteractionContext.Exit;
        }

        if (interactionContext.HasValue)
        {
            _activeInteractions.Add(new Interaction<InteractionContext>(interactionIdentifier, pressPosition,
                interactionContext.Value));
        }
    }
    
    /// <summary>
    /// Yields a response only when the release lands inside the rectangle of the button the press
    /// started on; an unknown identifier or a release elsewhere returns null.
    /// </summary>
    public PauseMenuResponse? RegisterRelease(int interactionIdentifier, Vector2 releasePosition)
    {
        PauseMenuResponse? response = null;
        
        // FirstOrDefault returns null when no open press has this identifier, which skips straight
        // to returning null.
        var interaction = _activeInteractions.FirstOrDefault(i =>
        {
            return i.Identifier == interactionIdentifier;
        });
        
        if (interaction != null)
        {
            switch (interaction.Context)
            {
                case InteractionContext.Resume:
                    
                    if (_resumeRectangle.Contains(releasePosition.X, releasePosition.Y))
                    {
                        response = PauseMenuResponse.Resume;
                        CleanState();
                    }
                    
                    break;
                case InteractionContext.Replay:
                    
                    if (_replayRectangle.Contains(releasePosition.X, releasePosition.Y))
                    {
                        response = PauseMenuResponse.Replay;
                        CleanState();
                    }
                    
                    break;
                case InteractionContext.Exit:
                    
                    if (_exitRectangle.Contains(releasePosition.X, releasePosition.Y))
                    {
                        response = PauseMenuResponse.Exit;
                        CleanState();
                    }

                    break;
            }
            
            // The press ends here either way; if CleanState already ran, Remove finds nothing and
            // leaves the list unchanged.
            _activeInteractions.Remove(interaction);
        }

        return response;
    }
    
    /// <summary>
    /// Internal record of where a press started, translated to PauseMenuResponse on a confirming
    /// release.
    /// </summary>
    private enum InteractionContext
    {
        Resume,
        Replay,
        Exit
    }

}
