/*
 * Looks up a height at a point inside one grid square that is split into two GridTriangle objects.
 * GetTriangleHeight asks Triangle1 first and asks Triangle2 only when Triangle1 returns null, so
 * Triangle1's value wins if both could answer. A null result means neither triangle gave a height
 * for the point.
 */
using Microsoft.Xna.Framework;

namespace PeriluneCore.Utility
{
   public class GridSquare
      {
         public Vector3 DLVertexPosition { get; set; }
         public Vector3 URVertexPosition { get; set; }
         
         public GridTriangle Triangle1 { get; set; }
         public GridTriangle Triangle2 { get; set; }

         public GridSquare(Vector3 dlVertexPosition, Vector3 urVertexPosition, GridTriangle triangle1, GridTriangle triangle2)
         {
            DLVertexPosition = dlVertexPosition;
            URVertexPosition = urVertexPosition;

            Triangle1 = triangle1;
            Triangle2 = triangle2;
         }

         public float? GetTriangleHeight(Vector3 p)
         {
            float? nullableHeight = null;

            // Test p against both triangles, if one returns a non-null then return that value
            float? triangle1Height = Triangle1.GetBarycentricHeight(p);

            if(triangle1Height != null)
            {
               nullableHeight = triangle1Height;
            }
            else
            {
               float? triangle2Height = Triangle2.GetBarycentricHeight(p);

               if(triangle2Height != null)
               {
                  nullableHeight = triangle2Height;
               }
            }

            return nullableHeight;
         }
   }
}
