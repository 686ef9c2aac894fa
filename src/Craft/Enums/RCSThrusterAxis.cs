namespace PeriluneCore.Craft.Enums
{
   /// <summary>
   /// The RCS axes, in the order of SpacecraftState.RcsThrustPercents
   /// </summary>
   public enum RCSThrusterAxis
   {
      Yaw,
      Pitch,
      Roll,

      /// <summary>
      /// The number of axes above
      /// </summary>
      NumberOfAxis
   }
}
