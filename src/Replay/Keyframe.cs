/*
 * Snapshot of a craft's position, motion, fuel and landing status at one point in a replay,
 * together with the control frames that follow it. The constructor copies these values from the
 * given state and seeds Frames with a frame for that same step, so each keyframe starts with
 * exactly one frame.
 */
using Microsoft.Xna.Framework;
using PeriluneCore.Craft;
using System.Collections.Generic;

namespace PeriluneCore.Replay
{
	public class Keyframe
	{
		public Vector3 Position { get; set; }
		public Vector3 Velocity { get; set; }
		public Matrix Orientation { get; set; }
		public Vector3 AngularVelocity { get; set; }

		public float FuelPercent { get; set; }
		public float RcsFuelPercent { get; set; }

		public float RadioAltitude { get; set; }
		public float? TouchdownTimer { get; set; }
		public bool Crashed { get; set; }

		// First frame's timeDelta gets ignored as keyframes can technically be skipped over.
		public List<Frame> Frames { get; set; }

		public Keyframe(float timeDelta, SpacecraftState spacecraftState)
		{
			Position = spacecraftState.Position;
			Velocity = spacecraftState.Velocity;
			Orientation = spacecraftState.Orientation;
			AngularVelocity = spacecraftState.AngularVelocity;

			FuelPercent = spacecraftState.FuelPercent;
			RcsFuelPercent = spacecraftState.RcsFuelPercent;

			RadioAltitude = spacecraftState.RadioAltitude;
			TouchdownTimer = spacecraftState.TouchdownTimer;
			Crashed = spacecraftState.Crashed;

			Frames = [new Frame(timeDelta, spacecraftState)];
		}
	}
}
