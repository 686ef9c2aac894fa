/*
 * Plain data holder for a directional light: its direction, power, ambient power and specular
 * exponent, all set at construction and settable afterwards.
 */
using Microsoft.Xna.Framework;

namespace PeriluneCore.Environment
{
	public class DirectionLight
	{
		public Vector3 Direction { get; set; }
		public float Power { get; set; }
		public float AmbientPower { get; set; }
		public float SpecularExponent { get; set; }

		public DirectionLight(Vector3 direction, float power, float ambientPower, float specularExponent)
		{
			Direction = direction;
			Power = power;
			AmbientPower = ambientPower;
			SpecularExponent = specularExponent;
		}
	}
}
