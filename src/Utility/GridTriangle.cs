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

      public Vector3 A { get; set; }
      public Vector3 B { get; set; }
      public Vector3 C { get; set; }

      public GridTriangle(Vector3 a, Vector3 b, Vector3 c)
      {
         A = a;
         B = b;
         C = c;
      }

      /// <summary>
      /// The corners' heights weighted by p's barycentric coordinates in X and Z; null when p lies
      /// outside the triangle.
      /// </summary>
      public float? GetBarycentricHeight(Vector3 p)
      {
         float determinant = (B.Z - C.Z) * (A.X - C.X) + (C.X - B.X) * (A.Z - C.Z);
         float weightA = ((B.Z - C.Z) * (p.X - C.X) + (C.X - B.X) * (p.Z - C.Z)) / determinant;
         float weightB = ((C.Z - A.Z) * (p.X - C.X) + (A.X - C.X) * (p.Z - C.Z)) / determinant;
         float weightC = 1.0f - weightA - weightB;

         if (weightA < -EdgeTolerance || weightB < -EdgeTolerance || weightC < -EdgeTolerance)
         {
            return null;
         }

         return weightA * A.Y + weightB * B.Y + weightC * C.Y;
      }
   }
}
