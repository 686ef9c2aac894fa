/*
 * Draws a loading icon centred on the viewport and turns it one step on every Draw call, so its
 * spin rate follows how often Draw is called.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PeriluneCore.UserInterface;

public class LoadingMenu
{
    private readonly float _pixelScale;
    
    private readonly Vector2 _loadingIconPosition;
        
    private int _rotationTicks;

    public Color TextColour { get; set; }

    public Texture2D IconsTexture { get; set; }

    public int RotationTicks
    {
        get => _rotationTicks;
        set => _rotationTicks = value;
    }

    public LoadingMenu(Color textColour,
        Texture2D iconsTexture,
        GraphicsDevice graphicsDevice,
        float pixelScale)
    {
        _pixelScale = pixelScale;
        
        _loadingIconPosition = new Vector2(graphicsDevice.Viewport.Bounds.Width / 2.0f,
            graphicsDevice.Viewport.Bounds.Height / 2.0f);

        TextColour = textColour;
        IconsTexture = iconsTexture;
    }

    public void Draw(SpriteBatch spriteBatch)
    {
        // Rotation is ticks × 60°, giving six orientations that repeat; origin (32, 32) is the
        // centre of the 64×64 cell, so the icon spins about its own middle at the screen centre.
        spriteBatch.Draw(IconsTexture,
            _loadingIconPosition,
            new Rectangle(448, 0, 64, 64),
            TextColour,
            RotationTicks * MathHelper.ToRadians(60.0f),
            new Vector2(32.0f, 32.0f),
            _pixelScale,
            SpriteEffects.None,
            0.0f);

        RotationTicks++;
    }
}
