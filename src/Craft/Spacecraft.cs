/*
 * Bundles a craft's rendering assets, its mutable physical state and its thruster, leg and crash
 * contact geometry, and advances that state by one step per ApplyPhysics call. The constructor
 * creates a fresh state and empty arrays, so callers can iterate them before any real data is
 * assigned.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PeriluneCore.Utility;

namespace PeriluneCore.Craft
{
	public class Spacecraft
	{
		public Model Model { get; set; }
		public Texture2D Texture { get; set; }
		public Texture2D NormalMapTexture { get; set; }
		public Texture2D SpecularMapTexture { get; set; }
		public TextureCube EnvironmentMapTexture { get; set; }

		public SpacecraftState State { get; set; }

		public RCSThruster[] RCSThrusters { get; set; }
		public LandingLeg[] LandingLegs { get; set; }
		public Vector3[] CrashContactPoints { get; set; }

		public Spacecraft()
		{
			State = new SpacecraftState();

			RCSThrusters = new RCSThruster[0];
			LandingLegs = new LandingLeg[0];
			CrashContactPoints = new Vector3[0];
		}

		public void ApplyPhysics(Vector3 acceleration, Vector3 angularAcceleration, float timeDelta)
		{
			// F=ma
			State.Position += State.Velocity * timeDelta;
			// Velocity changes only after position has moved, so the position step uses the
			// velocity from the start of the step.
			State.Velocity += acceleration * timeDelta;

			// Angular velocity is updated only after this, so the rotation step uses the starting
			// value. The next line re-orthonormalises because adding a rate times timeDelta drifts
			// the matrix away from a pure rotation.
			State.Orientation += Matrix.Transpose(Globals.SkewSymmetricMatrix(State.AngularVelocity) * Matrix.Transpose(State.Orientation)) * timeDelta;
			State.Orientation = Globals.OrthonormaliseMatrix(State.Orientation);

			State.AngularVelocity += angularAcceleration * timeDelta;
		}
	}
}
