/*
 * Describes one terrain vertex in its GPU layout and derives blend weights from its normal. Blend
 * holds the absolute normal components, each floored at 0.001 and divided by their sum so the
 * weights add to 1. The floor also keeps that sum above zero. For normal (0, 1, 0) the weights are
 * about (0.001, 0.998, 0.001).
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PeriluneCore.Environment
{
	public struct TerrainVertex
	{
		public Vector3 Position;
		public Vector3 Normal;
		public Vector3 Blend;
		public Vector3 TextureCoordinates;
		public Vector2 TextureCoordinatesDetail;
		public float RadialDistance;
		public Color BaseColour;

		public TerrainVertex(Vector3 position, Vector3 normal, Vector3 textureCoordinates,
			Vector2 textureCoordinatesDetail, float radialDistance, Color baseColour)
		{
			Position = position;
			Normal = normal;

			Blend = new Vector3(
				Math.Max(Math.Abs(Normal.X), 0.001f),
				Math.Max(Math.Abs(Normal.Y), 0.001f),
				Math.Max(Math.Abs(Normal.Z), 0.001f));
			Blend /= (Blend.X + Blend.Y + Blend.Z);

			TextureCoordinates = textureCoordinates;
			TextureCoordinatesDetail = textureCoordinatesDetail;
			RadialDistance = radialDistance;
			BaseColour = baseColour;
		}

		/// <summary>
		/// Offsets follow the field order: four 12-byte Vector3s, an 8-byte Vector2, a 4-byte float
		/// and a 4-byte colour, giving a 64-byte stride. Blend is texture coordinate 0,
		/// TextureCoordinates is 1, the detail coordinates are 2 and radial distance is 3.
		/// Reordering the fields needs matching offsets here.
		/// </summary>
		public static readonly VertexDeclaration VertexDeclaration = new(
			new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
			new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
			new VertexElement(24, VertexElementFormat.Vector3, VertexElementUsage.TextureCoordinate, 0),
			new VertexElement(36, VertexElementFormat.Vector3, VertexElementUsage.TextureCoordinate, 1),
			new VertexElement(48, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 2),
			new VertexElement(56, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 3),
			new VertexElement(60, VertexElementFormat.Color, VertexElementUsage.Color, 0));
	}
}
