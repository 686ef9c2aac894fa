/*
 * Records one replay step: its time delta and the engine and RCS thrust settings taken from a
 * SpacecraftState.
 */
using Microsoft.Xna.Framework.Audio;
using PeriluneCore.Craft;

namespace PeriluneCore.Replay
{
	public class Frame
	{
		public float TimeDelta { get; set; }
		public sbyte EngineThrustPercent { get; set; }
		public sbyte[] RcsThrustPercents { get; set; }

		public Frame(float timeDelta, SpacecraftState spacecraftState)
		{
			TimeDelta = timeDelta;
			EngineThrustPercent = spacecraftState.EngineThrustPercent;
			RcsThrustPercents = spacecraftState.RcsThrustPercents;
		}
	}
}
