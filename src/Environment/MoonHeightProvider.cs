/*
 * Generates terrain height from three noise sources, then fades it at the world edge and around an
 * optional landing site. GetHeightWithoutFades multiplies the main noise by squared modulation
 * noise, carves craters into low ground and scales the result by HeightScale. GetHeight applies
 * the edge fade first and the landing site fade second. The landing site fade is off until
 * SetLandingSiteData runs, which samples the unfaded height at the site.
 */
using Microsoft.Xna.Framework;
using PeriluneCore.Utility;
using System;

namespace PeriluneCore.Environment
{
	public class MoonHeightProvider : HeightProvider
	{
		private const float HeightScale = 200.0f;
		/// <summary>
		/// Shifts every noise lookup by 2500 in X and Z.
		/// </summary>
		private const float HeightLookupOffset = 2500.0f;

		private const float EdgeHeightFadeBegin = 2300.0f;
		private const float EdgeHeightFadeEnd = 2500.0f;

		private const float LandingSiteHeightFadeBegin = 0.0f;
		/// <summary>
		/// Radius over which the landing site fade runs. It is 500 until SetLandingSiteData
		/// replaces it with the site's radius.
		/// </summary>
		private float _landingSiteHeightFadeEnd;

		public NoiseProvider MainNoiseProvider { get; set; }
		public NoiseProvider ModulationNoiseProvider { get; set; }
		public NoiseProvider CraterNoiseProvider { get; set; }

		public Vector3? LandingSitePosition { get; private set; }

		public MoonHeightProvider(NoiseProvider mainNoiseProvider, NoiseProvider modulationNoiseProvider,
			NoiseProvider craterNoiseProvider)
		{
			MainNoiseProvider = mainNoiseProvider;
			ModulationNoiseProvider = modulationNoiseProvider;
			CraterNoiseProvider = craterNoiseProvider;

			_landingSiteHeightFadeEnd = 500.0f;
		}

		private float GetHeightWithoutFades(float x, float z)
		{
			// Create locations and noises.
			var xOffset = x + HeightLookupOffset;
			var zOffset = z + HeightLookupOffset;

			var mainNoiseValue = MainNoiseProvider.GetValue(xOffset, zOffset);
			var modulationNoiseValue = ModulationNoiseProvider.GetValue(xOffset, zOffset);
			// Squaring makes this factor non-negative, so the sign of the height comes only from
			// the main noise.
			modulationNoiseValue = MathF.Pow(modulationNoiseValue, 2);

			var noiseHeight = mainNoiseValue * modulationNoiseValue; // Height ranges between -1 and 1.

			// Apply craters at this height if required.
			if (noiseHeight < 0.2f)
			{
				// Crater noise at or below 0.6 is clamped to zero below, so only the top of the
				// crater noise cuts any depth.
				var craterNoiseSample = CraterNoiseProvider.GetValue(xOffset, zOffset) - 0.6f; // Recentre
				if (craterNoiseSample < 0.0f)
				{
					craterNoiseSample = 0.0f;
				}

				craterNoiseSample = Globals.CosineInterpolate(0.0f, craterNoiseSample, craterNoiseSample / 0.4f) / 3.0f;
				// Blends the crater depth toward zero as noiseHeight rises to the 0.2 threshold,
				// so craters fade out at the threshold instead of ending at a step.
				craterNoiseSample = Globals.CosineInterpolate(craterNoiseSample, 0.0f, noiseHeight / 0.2f);

				noiseHeight -= craterNoiseSample;
			}

			return noiseHeight * HeightScale;
		}

		public void SetLandingSiteData(Vector2 landingSiteLateralPosition, float landingSiteRadius)
		{
			// The lateral Vector2's Y is used as world Z. The stored Y is the raw, unfaded height,
			// and the landing site fade pulls nearby ground toward it.
			LandingSitePosition = new Vector3(landingSiteLateralPosition.X,
				GetHeightWithoutFades(landingSiteLateralPosition.X, landingSiteLateralPosition.Y),
				landingSiteLateralPosition.Y);

			_landingSiteHeightFadeEnd = landingSiteRadius;
		}

		public override float GetHeight(float x, float z)
		{
			var originalHeight = GetHeightWithoutFades(x, z);

			// Fade to zero when close to world edge.
			var lateralDistanceFromOrigin = (new Vector2(x, z)).Length();
			// Fade weight is (2500 - d) / 200. At d = 2300 it is 1 and keeps the full height, at d
			// = 2400 it is 0.5, and at d = 2500 it is 0.
			var fadedHeight = Globals.CosineInterpolate(0.0f, originalHeight,
				(EdgeHeightFadeEnd - lateralDistanceFromOrigin) / (EdgeHeightFadeEnd - EdgeHeightFadeBegin));

			if (LandingSitePosition != null)
			{
				// Fade towards zero from landing site manually placed height.
				var lateralDistanceFromFadeBegin = new Vector2(x - LandingSitePosition.Value.X, z - LandingSitePosition.Value.Z).Length();
				// Weight is distance over the fade radius. At the centre the height is the site
				// height, and at one radius away it is the edge-faded terrain. With radius 500 and
				// distance 250, the result is halfway between them.
				fadedHeight = Globals.CosineInterpolate(LandingSitePosition.Value.Y, fadedHeight, (lateralDistanceFromFadeBegin - LandingSiteHeightFadeBegin) / (_landingSiteHeightFadeEnd - LandingSiteHeightFadeBegin));
			}

			return fadedHeight;
		}
	}
}
