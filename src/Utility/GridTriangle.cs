using Microsoft.Xna.Framework;

namespace PeriluneCore.Utility
{
   /// <summary>
   /// One terrain triangle, used to find the ground height under a point in X and Z.
   /// </summary>
   public class GridTriangle
   {
      // Lets a point on an edge count as inside despite rounding.
      private const float EdgeTolerance = 1e-5f;

      private readonly Vector3 _a;
      private readonly Vector3 _b;
      private readonly Vector3 _c;

      public GridTriangle(Vector3 a, Vector3 b, Vector3 c)
      {
         _a = a;
         _b = b;
         _c = c;
      }

      /// <summary>
      /// The corners' heights weighted by p's barycentric coordinates in X and Z; null when p lies
      /// outside the triangle.
      /// </summary>
      public float? GetBarycentricHeight(Vector3 p)
      {
         float determinant = (_b.Z - _c.Z) * (_a.X - _c.X) + (_c.X - _b.X) * (_a.Z - _c.Z);
         float weightA = ((_b.Z - _c.Z) * (p.X - _c.X) + (_c.X - _b.X) * (p.Z - _c.Z)) / determinant;
         float weightB = ((_c.Z - _a.Z) * (p.X - _c.X) + (_a.X - _c.X) * (p.Z - _c.Z)) / determinant;
         float weightC = 1.0f - weightA - weightB;

         if (weightA < -EdgeTolerance || weightB < -EdgeTolerance || weightC < -EdgeTolerance)
         {
            return null;
         }

         return weightA * _a.Y + weightB * _b.Y + weightC * _c.Y;
      }
   }
}
