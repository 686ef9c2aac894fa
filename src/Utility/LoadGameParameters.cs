/*
 * Groups the values for loading a game in one plain object with no logic: world seed, target flag,
 * lander and sun azimuths, fuel and controls modes, and lander height and speed.
 */
using PeriluneCore.Utility.Enums;

namespace PeriluneCore.Utility
{
   public class LoadGameParameters
      {
       public int WorldSeed { get; set; }
       public bool TargetEnabled { get; set; }
       public float LanderAzimuthAngle { get; set; }
       public float SunAzimuthAngle { get; set; }
       public FuelLevelMode FuelLevelMode { get; set; }
       public ControlsMode ControlsMode { get; set; }
       public int LanderHeight { get; set; }
       public int LanderSpeed { get; set; }
   }
}
