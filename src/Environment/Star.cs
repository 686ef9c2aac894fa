/*
 * Plain data holder for one star's position on the dome and its colour.
 */
using Microsoft.Xna.Framework;

namespace PeriluneCore.Environment
{
	public class Star
	{
		public Vector3 DomePosition { get; set; }
		public Color Colour { get; set; }

		public Star(Vector3 domePosition, Color colour)
		{
			DomePosition = domePosition;
			Colour = colour;
		}
	}
}
