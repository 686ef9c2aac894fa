/*
 * Owns the generated scene: a 5 by 5 grid of terrain chunks covering a square of the given edge
 * length centred on the origin, plus a star dome, a light, scenery objects and a landing site.
 * Chunks are built at construction. GetGridHeight finds the first chunk whose bounding box
 * contains the point horizontally and returns that chunk's triangle height. Disposing the world
 * disposes every chunk.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PeriluneCore.Environment
{
	public class World : IDisposable
	{
		private const int TerrainChunksPerEdge = 5;
		private readonly float _edgeLength;

		public List<TerrainChunk> TerrainChunks { get; private set; }
		public StarDome StarDome { get; private set; }
		public DirectionLight Light { get; set; }
		public List<SceneryObject> SceneryObjects { get; set; }
		public LandingSite LandingSite { get; set; }

		public World(GraphicsDevice graphicsDevice, HeightProvider heightProvider, float edgeLength,
			Random starDomeRandom, DirectionLight light)
		{
			_edgeLength = edgeLength;
			TerrainChunks = new List<TerrainChunk>();
			StarDome = new StarDome(starDomeRandom);
			Light = light;
			SceneryObjects = new List<SceneryObject>();

			CalculateTerrainChunks(graphicsDevice, heightProvider);
		}

		private void CalculateTerrainChunks(GraphicsDevice graphicsDevice, HeightProvider heightProvider)
		{
			TerrainChunks.Clear();

			var halfEdgeLength = _edgeLength / 2;

			var terrainChunkEdgeLength = _edgeLength / TerrainChunksPerEdge;
			var halfTerrainChunkEdgeLength = terrainChunkEdgeLength / 2;

			// Can be slow so generate in parallel.
			var newTerrainChunks = new TerrainChunk[TerrainChunksPerEdge * TerrainChunksPerEdge];
			// Rows of chunks are built on at most two threads. Each row writes only its own array
			// slots, and the results are appended afterwards so list order is x + z * 5.
			var parallelOptions = new ParallelOptions { MaxDegreeOfParallelism = 2 };
			Parallel.For(0, TerrainChunksPerEdge, parallelOptions, z =>
			{
				for (var x = 0; x < TerrainChunksPerEdge; x++)
				{
					// Example: edge length 5000 gives 1000-unit chunks, with centres at -2000 for
					// x = 0 and 2000 for x = 4.
					var xPos = (x * terrainChunkEdgeLength) - halfEdgeLength + halfTerrainChunkEdgeLength;
					var zPos = (z * terrainChunkEdgeLength) - halfEdgeLength + halfTerrainChunkEdgeLength;

					newTerrainChunks[x + z * TerrainChunksPerEdge] = new TerrainChunk(graphicsDevice, heightProvider, terrainChunkEdgeLength, xPos, zPos);
				}
			});

			TerrainChunks.AddRange(newTerrainChunks);
		}

		public float GetGridHeight(Vector3 p)
		{
			foreach (var terrainChunk in TerrainChunks)
			{
				if (p.X < terrainChunk.BoundingBox.Min.X || p.X > terrainChunk.BoundingBox.Max.X ||
					p.Z < terrainChunk.BoundingBox.Min.Z || p.Z > terrainChunk.BoundingBox.Max.Z)
				{
					continue;
				}

				var height = terrainChunk.GetGridHeight(p);

				if (height.HasValue)
				{
					return height.Value;
				}

				// Once a chunk's box contains the point, its answer is final. If the chunk has no
				// cell for the point, the result is 0 and later chunks are not tried.
				return 0.0f;
			}

			return 0.0f;
		}

		protected virtual void Dispose(bool disposing)
		{
			foreach (var terrainChunk in TerrainChunks)
			{
				terrainChunk.Dispose();
			}
		}

		public void Dispose()
		{
			// Do not change this code. Put clean-up code in 'Dispose(bool disposing)' method
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
