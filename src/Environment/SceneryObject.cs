/*
 * Plain data holder for a placed scenery item: model, texture, position, rotation about Y and
 * scale, all set at construction and settable afterwards.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PeriluneCore.Environment
{
	public class SceneryObject
	{
		public Model Model { get; set; }
		public Texture2D Texture { get; set; }
		public Vector3 Position { get; set; }
		public float RotationY { get; set; }
		public float Scale { get; set; }

		public SceneryObject(Model model, Texture2D texture, Vector3 position, float rotationY, float scale)
		{
			Model = model;
			Texture = texture;
			Position = position;
			RotationY = rotationY;
			Scale = scale;
		}
	}
}
