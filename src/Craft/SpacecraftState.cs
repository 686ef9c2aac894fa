/*
 * Mutable snapshot of the craft's motion, control settings, fuel levels and landing status. The
 * engine thrust setter clamps to 0 to 100 and both fuel setters clamp to 0.0 to 100.0, so
 * out-of-range writes saturate instead of failing: setting FuelPercent to 105 stores 100, and
 * setting EngineThrustPercent to 120 stores 100.
 */
using Microsoft.Xna.Framework;
using PeriluneCore.Craft.Enums;

namespace PeriluneCore.Craft
{
	public class SpacecraftState
	{
		public Vector3 Position { get; set; }
		public Vector3 Velocity { get; set; }
		public Matrix Orientation { get; set; }
		public Vector3 AngularVelocity { get; set; }
		
		private sbyte _engineThrustPercent;
		public sbyte EngineThrustPercent
		{
			get => _engineThrustPercent;
			set
			{
				if (value > 100)
				{
					_engineThrustPercent = 100;
					return;
				}

				if (value < 0)
				{
					_engineThrustPercent = 0;
					return;
				}

				_engineThrustPercent = value;
			}
		}

		public sbyte[] RcsThrustPercents { get; set; }

		private float _fuelPercent;
		public float FuelPercent
		{
			get => _fuelPercent;
			set
			{
				if (value > 100.0f)
				{
					_fuelPercent = 100.0f;
					return;
				}

				if (value < 0.0f)
				{
					_fuelPercent = 0.0f;
					return;
				}

				_fuelPercent = value;
			}
		}

		private float _rcsFuelPercent;
		public float RcsFuelPercent
		{
			get => _rcsFuelPercent;
			set
			{
				if (value > 100.0f)
				{
					_rcsFuelPercent = 100.0f;
					return;
				}

				if (value < 0.0f)
				{
					_rcsFuelPercent = 0.0f;
					return;
				}

				_rcsFuelPercent = value;
			}
		}

		public float RadioAltitude { get; set; }
		public float? TouchdownTimer { get; set; }
		public bool Crashed { get; set; }

		public SpacecraftState()
		{
			// The array is sized by casting the NumberOfAxis member, so each axis value below it
			// indexes its own slot, and every slot starts at zero.
			RcsThrustPercents = new sbyte[(int) RCSThrusterAxis.NumberOfAxis];
		}
	}
}
