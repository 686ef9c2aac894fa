/*
 * Holds three maximums, leg force, vertical speed and lateral speed, with no logic.
 */
namespace PeriluneCore.Utility
{
   public class ScoreParameters
      {
       public float MaxLegForce { get; set; }
       public float MaxVerticalSpeed { get; set; }
       public float MaxLateralSpeed { get; set; }
   }
}
