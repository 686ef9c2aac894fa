/*
 * Holds a replay as a list of keyframes, seeded with the initial keyframe passed in.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace PeriluneCore.Replay
{
	public class ReplayData
	{
		public const int FramesPerKeyframe = 600;

		public List<Keyframe> Keyframes { get; set; }

		public ReplayData(Keyframe initialKeyframe)
		{
			Keyframes = [initialKeyframe];
		}
	}
}
