/*
 * Plain data holder for one RCS thruster: its position, the axis it pushes along and the usages it
 * serves, all set at construction and settable afterwards.
 */
using Microsoft.Xna.Framework;
using PeriluneCore.Craft.Enums;

namespace PeriluneCore.Craft
{
	public class RCSThruster
	{
		public const float AttackRate = 1000f;

		public Vector3 Position { get; set; }
		public Vector3 AxisDirection { get; set; }

		public RCSThrusterUsage[] Usage { get; set; }

		public RCSThruster(Vector3 position, Vector3 axisDirection, RCSThrusterUsage[] usage)
		{
			Position = position;
			AxisDirection = axisDirection;
			Usage = usage;
		}
	}
}
