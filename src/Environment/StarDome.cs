/*
 * Fills a list with 2000 grey stars at random points on a sphere of radius 10, drawn from the
 * supplied Random. The same Random state reproduces the same dome.
 */
using Microsoft.Xna.Framework;
using PeriluneCore.Utility;
using System;
using System.Collections.Generic;

namespace PeriluneCore.Environment
{
	public class StarDome
	{
		private const int NumberOfStars = 2000;
		private const float Radius = 10.0f;

		public List<Star> Stars { get; private set; }

		public StarDome(Random random)
		{
			CalculateContents(random);
		}

		private void CalculateContents(Random random)
		{
			Stars = [];
			for (var i = 0; i < NumberOfStars; i++)
			{
				var yCoordinate = (float)(2.0 * random.NextDouble() - 1.0); // Restricted to between -1.0f and 1.0f.
				var azimuth = (float)(2.0 * Math.PI * random.NextDouble());
				// Choosing y uniformly and azimuth uniformly spreads points evenly over the
				// sphere's surface, and this radius places each point on it.
				var radiusAtYCoordinate = (float)Math.Sqrt(1 - yCoordinate * yCoordinate);

				var position = new Vector3(radiusAtYCoordinate * (float)Math.Sin(azimuth), yCoordinate,
					-radiusAtYCoordinate * (float)Math.Cos(azimuth)) * Radius;
				var colourBrightness = (float)(0.1 + (0.4 * random.NextDouble()));
				if (yCoordinate < 0.0f)
				{
					// Below y = 0, brightness blends toward zero by |y|, so stars dim as they lie
					// further under the horizontal plane.
					colourBrightness = Globals.LinearInterpolate(colourBrightness, 0.0f, Math.Abs(yCoordinate));
				}

				var colour = new Color(colourBrightness, colourBrightness, colourBrightness);

				var star = new Star(position, colour);

				Stars.Add(star);
			}
		}
	}
}
