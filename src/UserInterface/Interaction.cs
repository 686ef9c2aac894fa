/*
 * Holds a menu's tracked press: its identifier, its starting position, and the button context
 * where it began.
 */
using Microsoft.Xna.Framework;

namespace PeriluneCore.UserInterface;

public class Interaction<T>
{
    public int Identifier { get; set; }
	
	public Vector2 StartPosition { get; set; }
	
	public T Context { get; set; }
	
	public Interaction(int identifier, Vector2 startPosition, T context)
    {
		Identifier = identifier;
		StartPosition = startPosition;
		Context = context;
	}
}
