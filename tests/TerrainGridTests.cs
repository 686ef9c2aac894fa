using System;
using System.Linq;
using Microsoft.Xna.Framework;
using PeriluneCore.Environment;
using PeriluneCore.Utility;
using Xunit;

namespace Perilune.Tests;

/// <summary>
/// The terrain grid that flight, landing and crash checks read (World.GetGridHeight), built from
/// the height provider as PeriluneGame.LoadGame builds it, off the game thread as LoadGame runs.
/// </summary>
[Collection("Game")]
public class TerrainGridTests
{
    private readonly GameHost _host;

    public TerrainGridTests(GameHost host)
    {
        _host = host;
    }

    [Fact]
    public void GridHeightsMatchTheTerrainAtVerticesAndInterpolateInsideTriangles()
    {
        var moon = new MoonHeightProvider(new NoiseProvider(99, 4, 0.2f, 200), new NoiseProvider(100, 2, 0.2f, 600),
            new NoiseProvider(101, 2, 0.2f, 200));
        moon.SetLandingSiteData(new Vector2(100, -50), 300);
        TerrainChunk.VerticesPerEdge = 32;
        _host.OnGameThread(() => TerrainChunk.CalculateIndexData(_host.Game.GraphicsDevice));
        using var world = new World(_host.Game.GraphicsDevice, moon, 5000, new Random(99),
            new DirectionLight(Vector3.Down, 1, 0.1f, 4));

        var spacing = 1000f / (TerrainChunk.VerticesPerEdge - 1);
        foreach (var (i, j) in new[] { (3, 5), (40, 77), (80, 80), (120, 10), (1, 150) })
        {
            // Vertex i, j of the grid (each chunk repeats its edge vertices, hence the modulo).
            var x = -2500 + i / 31 * 1000 + i % 31 * spacing;
            var z = -2500 + j / 31 * 1000 + j % 31 * spacing;
            Assert.Equal(moon.GetHeight(x, z), world.GetGridHeight(new Vector3(x, 0, z)), 2);

            // The middle of the grid square above it lies between its corners' heights.
            var corners = new[] { (0f, 0f), (spacing, 0f), (0f, spacing), (spacing, spacing) }
                .Select(c => moon.GetHeight(x + c.Item1, z + c.Item2)).ToArray();
            var middle = world.GetGridHeight(new Vector3(x + spacing / 2, 0, z + spacing / 2));
            Assert.InRange(middle, corners.Min() - 0.01f, corners.Max() + 0.01f);
        }

        Assert.Equal(moon.LandingSitePosition!.Value.Y, world.GetGridHeight(moon.LandingSitePosition.Value), 0);
        Assert.Equal(0f, world.GetGridHeight(new Vector3(2600, 0, 0)));
    }
}
