/*
 * Builds one square terrain patch. It samples heights and normals from a HeightProvider on a
 * VerticesPerEdge by VerticesPerEdge grid, uploads the vertices to a GPU buffer and records their
 * bounding box. It also keeps two triangles per grid cell for height lookups. Index data is static
 * and shared by all chunks, so VerticesPerEdge must be set and CalculateIndexData called before
 * any chunk is built. CalculateContents reads _indices to pick each cell's triangles, and
 * GetGridHeight returns the height from the first cell enclosing a point.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PeriluneCore.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PeriluneCore.Environment
{
	public class TerrainChunk : IDisposable
	{
		private static ushort[] _indices;
		private readonly float _edgeLength;

		private readonly float _centreXWorld;
		private readonly float _centreZWorld;

		private readonly List<GridSquare> _gridSquares;

		/// <summary>
		/// Must be at least 2 and must equal the value in force when CalculateIndexData last ran,
		/// because the index data and each chunk's vertex grid both depend on it.
		/// </summary>
		public static int VerticesPerEdge { get; set; }

		public static IndexBuffer IndexBuffer { get; private set; }
		public VertexBuffer VertexBuffer { get; private set; }

		public BoundingBox BoundingBox { get; private set; }

		public TerrainChunk(GraphicsDevice graphicsDevice, HeightProvider heightProvider, float edgeLength,
			float centreXWorld, float centreZWorld)
		{
			_edgeLength = edgeLength;

			_centreXWorld = centreXWorld;
			_centreZWorld = centreZWorld;

			_gridSquares = [];

			CalculateContents(graphicsDevice, heightProvider);
		}

		private static ushort[] CalculateIndices()
		{
			List<ushort> indices = [];
			for (ushort z = 0; z < VerticesPerEdge - 1; z++)
			{
				// The starting direction flips on each row and again on each cell, so the cell
				// diagonals alternate in a checkerboard. True cells split along bl to tr, and
				// false cells split along tl to br.
				var toggleDirection = z % 2 == 0;
				for (ushort x = 0; x < VerticesPerEdge - 1; x++)
				{
					// Indices are 16-bit, so VerticesPerEdge squared must not exceed 65536.
					var bl = (ushort)(x + z * VerticesPerEdge);
					var br = (ushort)(bl + 1);
					var tl = (ushort)(x + (z + 1) * VerticesPerEdge);
					var tr = (ushort)(tl + 1);

					ushort[] topTri = toggleDirection ? [tl, bl, tr] : [tl, bl, br];
					ushort[] bottomTri = toggleDirection ? [bl, br, tr] : [tl, br, tr];

					indices.AddRange(topTri);
					indices.AddRange(bottomTri);

					toggleDirection = !toggleDirection;
				}
			}

			return indices.ToArray();
		}

		private static IndexBuffer CreateIndexBuffer(GraphicsDevice graphicsDevice, ushort[] indices)
		{
			var indexBuffer = new IndexBuffer(graphicsDevice, typeof(ushort), indices.Length, BufferUsage.WriteOnly);
			indexBuffer.SetData(indices);

			return indexBuffer;
		}

		private void CalculateContents(GraphicsDevice graphicsDevice, HeightProvider heightProvider)
		{
			var halfTerrainChunkEdgeLength = _edgeLength / 2;
			// Example: edge length 1000 with 101 vertices per edge gives a spacing of 10 and
			// chunk-local coordinates from -500 to 500.
			var vertexSpacing = _edgeLength / (VerticesPerEdge - 1);

			// Starting at the extremes lets the first vertex set both corners of the box.
			var bbTerrainChunkMin =
				new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			var bbTerrainChunkMax =
				new Vector3(float.MinValue, float.MinValue, float.MinValue);

			List<TerrainVertex> terrainVertices = [];

			for (var x = 0; x < VerticesPerEdge; x++)
			{
				for (var z = 0; z < VerticesPerEdge; z++)
				{
					var locationChunkZ = (z * vertexSpacing) - halfTerrainChunkEdgeLength;
					var locationChunkX = (x * vertexSpacing) - halfTerrainChunkEdgeLength;

					// The inner loop variable drives world X and the outer one drives world Z.
					// This makes the vertex array rows run along X, which matches the bl = x + z *
					// VerticesPerEdge layout used for the indices.
					var worldLocationX = locationChunkZ + _centreXWorld;
					var worldLocationZ = locationChunkX + _centreZWorld;

					var height = heightProvider.GetHeight(worldLocationX, worldLocationZ);

					var vertexPosition = new Vector3(worldLocationX, height, worldLocationZ);
					var vertexNormal =
						heightProvider.GetNormalFromFiniteOffset(worldLocationX, worldLocationZ);

					var vertexTextureCoordinates = new Vector3(locationChunkZ, height, locationChunkX) * 0.002f;
					var vertexTextureCoordinatesDetail = new Vector2(locationChunkZ, locationChunkX) * 0.004f;

					var radialDistance = (new Vector2(worldLocationX, worldLocationZ)).Length();

					// Example: height 10 gives 0.7, height 25 gives 0.8 and height 40 gives 0.9.
					var baseColourLevel = Globals.CosineInterpolate(0.7f, 0.9f, (height - 10) / 30.0f);
					var vertex = new TerrainVertex(vertexPosition, vertexNormal, vertexTextureCoordinates,
						vertexTextureCoordinatesDetail, radialDistance,
						new Color(baseColourLevel, baseColourLevel, baseColourLevel));

					terrainVertices.Add(vertex);

					bbTerrainChunkMin = Vector3.Min(bbTerrainChunkMin, vertexPosition);
					bbTerrainChunkMax = Vector3.Max(bbTerrainChunkMax, vertexPosition);
				}
			}

			var vertexArray = terrainVertices.ToArray();

			_gridSquares.Clear();
			for (var z = 0; z < VerticesPerEdge - 1; z++)
			{
				for (var x = 0; x < VerticesPerEdge - 1; x++)
				{
					var dlGridSquarePosition = vertexArray[x + z * VerticesPerEdge].Position;
					var urGridSquarePosition = vertexArray[x + 1 + ((z + 1) * VerticesPerEdge)].Position;

					// Assume the grid consists of pairs of triangles where:
					//  1. The bottom one, when undergoing a z+ transformation, is adjacent to the previous pair and has and edge in common; and
					//  2. The top one is always consistent in terms of vertex generation order.
					// The index buffer starts at index '0' for the first vertex of grid square '0'.
					var indexOffset = ((x + (z * (VerticesPerEdge - 1))) * 6); // 6 = 3 vertices per triangle * 2 triangles per grid square
					var topTriangle = new GridTriangle(vertexArray[_indices[indexOffset]].Position,
						vertexArray[_indices[indexOffset + 1]].Position,
						vertexArray[_indices[indexOffset + 2]].Position);
					var bottomTriangle = new GridTriangle(vertexArray[_indices[indexOffset + 3]].Position,
						vertexArray[_indices[indexOffset + 4]].Position,
						vertexArray[_indices[indexOffset + 5]].Position);

					var gridSquare = new GridSquare(dlGridSquarePosition, urGridSquarePosition, topTriangle, bottomTriangle);
					_gridSquares.Add(gridSquare);
				}
			}

			VertexBuffer = new VertexBuffer(graphicsDevice, TerrainVertex.VertexDeclaration, terrainVertices.Count,
				BufferUsage.WriteOnly);
			VertexBuffer.SetData(vertexArray);

			BoundingBox = new BoundingBox(bbTerrainChunkMin, bbTerrainChunkMax);
		}

		public static void CalculateIndexData(GraphicsDevice graphicsDevice)
		{
			_indices = CalculateIndices();
			// Disposes the previous shared buffer before replacing it.
			IndexBuffer?.Dispose();
			IndexBuffer = CreateIndexBuffer(graphicsDevice, _indices);
		}

		public float? GetGridHeight(Vector3 p)
		{
			// Linear scan over cells using the cell corners as X and Z bounds. A point on a shared
			// edge goes to the first matching cell, and a point outside every cell gives null.
			foreach (var gridSquare in _gridSquares)
			{
				if (p.X < gridSquare.DLVertexPosition.X || p.X > gridSquare.URVertexPosition.X ||
					p.Z < gridSquare.DLVertexPosition.Z || p.Z > gridSquare.URVertexPosition.Z)
				{
					continue;
				}

				return gridSquare.GetTriangleHeight(p);
			}

			return null;
		}

		protected virtual void Dispose(bool disposing)
		{
			// Only this chunk's vertex buffer is released. The static index buffer is shared by
			// other chunks.
			_gridSquares.Clear();
			VertexBuffer.Dispose();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
