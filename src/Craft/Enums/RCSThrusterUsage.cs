namespace PeriluneCore.Craft.Enums
{
   /// <summary>
   /// Indicates a usage context for RCS thrusters
   /// </summary>
   public enum RCSThrusterUsage
   {
      /// <summary>
      /// One value for each rotation direction about each axis.
      /// </summary>
      RightYaw,
      LeftYaw,
      BackwardPitch,
      ForwardPitch,
      RightRoll,
      LeftRoll,
   }
}
