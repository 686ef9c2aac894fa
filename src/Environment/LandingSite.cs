/*
 * Plain data holder for a landing site's position and radius, set at construction.
 */
using Microsoft.Xna.Framework;

namespace PeriluneCore.Environment
{
	public class LandingSite
	{
		public Vector3 Position { get; set; }
		public float Radius { get; set; }

		public LandingSite(Vector3 position, float radius)
		{
			Position = position;
			Radius = radius;
		}
	}
}
