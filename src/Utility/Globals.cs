using System;
using Microsoft.Xna.Framework;

namespace PeriluneCore.Utility
{
   /// <summary>
   /// Shared maths helpers. The interpolations hold amount to 0..1, so they never overshoot a or b.
   /// </summary>
   public static class Globals
   {
      public static float Clamp(float value, float min, float max)
      {
         return Math.Min(Math.Max(value, min), max);
      }

      public static float LinearInterpolate(float a, float b, float amount)
      {
         return a + (b - a) * Clamp(amount, 0.0f, 1.0f);
      }

      // Eases in and out along half a cosine wave.
      public static float CosineInterpolate(float a, float b, float amount)
      {
         return LinearInterpolate(a, b, (1.0f - MathF.Cos(Clamp(amount, 0.0f, 1.0f) * MathF.PI)) / 2.0f);
      }

      /// <summary>
      /// The cross-product matrix of v: multiplied by a column vector u it gives v x u.
      /// </summary>
      public static Matrix SkewSymmetricMatrix(Vector3 v)
      {
         return new Matrix(
            0.0f, -v.Z, v.Y, 0.0f,
            v.Z, 0.0f, -v.X, 0.0f,
            -v.Y, v.X, 0.0f, 0.0f,
            0.0f, 0.0f, 0.0f, 0.0f);
      }

      /// <summary>
      /// Gram-Schmidt on the rows (Right, Up, Backward), leaving a pure rotation with no translation.
      /// </summary>
      public static Matrix OrthonormaliseMatrix(Matrix m)
      {
         Vector3 right = Vector3.Normalize(m.Right);
         Vector3 up = Vector3.Normalize(m.Up - Vector3.Dot(m.Up, right) * right);

         Matrix orthonormal = Matrix.Identity;
         orthonormal.Right = right;
         orthonormal.Up = up;
         orthonormal.Backward = Vector3.Cross(right, up);

         return orthonormal;
      }
   }
}
