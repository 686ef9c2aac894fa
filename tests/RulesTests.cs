/*
 * Checks the terrain, noise, physics and camera classes directly, with no game host and no running
 * game, which is why this class is outside the shared collection.
 */
using System;
using Microsoft.Xna.Framework;
using PeriluneCore.Craft;
using PeriluneCore.Environment;
using PeriluneCore.Utility;
using PeriluneCore.Utility.Enums;
using Xunit;

namespace Perilune.Tests;

/// <summary>
/// The rules the flight rests on, through the game's own classes joined as PeriluneGame.LoadGame
/// joins them.
/// </summary>
public class RulesTests
{
    /// <summary>
    /// Builds the terrain from three noise providers seeded seed, seed + 1 and seed + 2.
    /// </summary>
    private static MoonHeightProvider CreateMoon(int seed) =>
        new(new NoiseProvider(seed, 4, 0.2f, 200), new NoiseProvider(seed + 1, 2, 0.2f, 600),
            new NoiseProvider(seed + 2, 2, 0.2f, 200));

    [Fact]
    public void TerrainIsSeededPinnedAtTheSiteAndFlatAtTheEdge()
    {
        var first = CreateMoon(1234);
        var second = CreateMoon(1234);
        var other = CreateMoon(4321);
        var differs = false;
        // Samples along the line z = x / 3 every 137 units from -2000 to 2000; equal seeds must
        // match everywhere, and different seeds must differ at least once.
        for (var x = -2000f; x <= 2000f; x += 137f)
        {
            Assert.Equal(first.GetHeight(x, x / 3), second.GetHeight(x, x / 3));
            differs |= first.GetHeight(x, x / 3) != other.GetHeight(x, x / 3);
        }
        Assert.True(differs);

        // Points far from the centre, such as (2500, 0) and (-1800, -1800), must lie at height 0.
        Assert.Equal(0f, first.GetHeight(2500f, 0f), 3);
        Assert.Equal(0f, first.GetHeight(-1800f, -1800f), 3);

        var unpinned = first.GetHeight(500f, -200f);
        // The point (500, -200) is about 398 units from (120, -80), more than the 300 passed with
        // the site, so setting the site must leave its height unchanged.
        first.SetLandingSiteData(new Vector2(120f, -80f), 300f);
        Assert.Equal(first.LandingSitePosition!.Value.Y, first.GetHeight(120f, -80f), 3);
        Assert.Equal(unpinned, first.GetHeight(500f, -200f), 3);
    }

    [Fact]
    public void NoiseStaysWithinOneAndReachesCraterLevels()
    {
        var noise = new NoiseProvider(7, 2, 0.2f, 200);
        var max = float.MinValue;
        // A grid stepping 23 in x and 41 in z over 5000 by 5000 gives many samples, every one of
        // which must lie in [-1, 1].
        for (var x = 0f; x < 5000f; x += 23f)
        {
            for (var z = 0f; z < 5000f; z += 41f)
            {
                var value = noise.GetValue(x, z);
                Assert.InRange(value, -1f, 1f);
                max = Math.Max(max, value);
            }
        }
        Assert.True(max > 0.8f);
    }

    [Fact]
    public void FreeFallFollowsLunarGravity()
    {
        var lander = new Spacecraft();
        lander.State.Position = new Vector3(0, 1000, 0);
        lander.State.Orientation = Matrix.Identity;
        // 1000 steps of 0.01 s is 10 s of fall, so velocity is -1.62 × 10 = -16.2 and height 1000
        // - 0.5 × 1.62 × 100 = 919.
        for (var i = 0; i < 1000; i++)
        {
            lander.ApplyPhysics(new Vector3(0, -1.62f, 0), Vector3.Zero, 0.01f);
        }

        Assert.Equal(-16.2f, lander.State.Velocity.Y, 3);
        // The height is compared only to whole units, leaving room for the difference the
        // step-by-step integration makes.
        Assert.Equal(1000 - 0.5f * 1.62f * 100, lander.State.Position.Y, 0);
        Assert.Equal(Matrix.Identity, lander.State.Orientation);
    }

    [Fact]
    public void AngularVelocityTurnsTheOrientationAndKeepsItOrthonormal()
    {
        var lander = new Spacecraft();
        lander.State.Orientation = Matrix.Identity;
        lander.State.AngularVelocity = Vector3.UnitY;
        const int steps = 2000;
        for (var i = 0; i < steps; i++)
        {
            // An angular velocity of one about Y over a total time of π/2, split into 2000 steps,
            // should give a quarter turn.
            lander.ApplyPhysics(Vector3.Zero, Vector3.Zero, MathHelper.PiOver2 / steps);
        }

        var orientation = lander.State.Orientation;
        var expected = Matrix.CreateRotationY(MathHelper.PiOver2);
        Assert.True(Vector3.Distance(expected.Forward, orientation.Forward) < 0.01f);
        Assert.True(Vector3.Distance(expected.Up, orientation.Up) < 0.01f);
        // Rows of unit length, at right angles, with no translation and M44 of 1 show that the
        // repeated steps did not skew or scale the matrix.
        Assert.Equal(1f, orientation.Right.Length(), 4);
        Assert.Equal(1f, orientation.Up.Length(), 4);
        Assert.Equal(0f, Vector3.Dot(orientation.Right, orientation.Up), 4);
        Assert.Equal(Vector3.Zero, orientation.Translation);
        Assert.Equal(1f, orientation.M44);
    }

    [Fact]
    public void ANewCameraViewsTheSpotAndFreeFlightModesBeforeTheirDistanceAndFieldOfViewAreSet()
    {
        var camera = new Camera { AspectRatio = 1.5f, Mode = CameraMode.Spot };
        camera.Update(new Vector3(0, 100, 0), Matrix.Identity);
        // A new spot camera sits 10 units along +Z from the target and looks along -Z.
        Assert.Equal(new Vector3(0, 100, 10), camera.Position);
        Assert.Equal(-Vector3.UnitZ, camera.LookDirection);

        camera.Mode = CameraMode.FreeFlight;
        camera.Update(Vector3.Zero, Matrix.Identity);
        // The free-flight projection is a 60-degree field of view at the set aspect ratio, with
        // near and far planes at 1 and 10000.
        Assert.Equal(Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(60), 1.5f, 1, 10000), camera.ProjectionMatrix);
    }
}
