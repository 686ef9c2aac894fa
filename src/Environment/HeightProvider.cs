using Microsoft.Xna.Framework;

namespace PeriluneCore.Environment
{
	public abstract class HeightProvider
	{
		private const float NormalSampleOffset = 0.5f;

		public abstract float GetHeight(float x, float z);

		public float GetHeight(Vector3 location)
		{
			return GetHeight(location.X, location.Z);
		}

		/// <summary>
		/// Central differences half a unit either side, with a fixed Y component before
		/// normalising. The samples lie one unit apart, so Y is 1, and flat ground gives (0, 1, 0).
		/// </summary>
		public Vector3 GetNormalFromFiniteOffset(float x, float z)
		{
			var heightXNegative = GetHeight(x - NormalSampleOffset, z);
			var heightXPositive = GetHeight(x + NormalSampleOffset, z);

			var heightZNegative = GetHeight(x, z - NormalSampleOffset);
			var heightZPositive = GetHeight(x, z + NormalSampleOffset);

			return Vector3.Normalize(new Vector3(heightXNegative - heightXPositive, 1.0f, heightZNegative - heightZPositive));
		}

		public Vector3 GetNormalFromFiniteOffset(Vector3 location)
		{
			return GetNormalFromFiniteOffset(location.X, location.Z);
		}
	}
}
