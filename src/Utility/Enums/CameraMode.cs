namespace PeriluneCore.Utility.Enums
{
   /// <summary>
   /// Describes the camera mode
   /// </summary>
   public enum CameraMode
   {
      /// <summary>
      /// Onboard camera mode
      /// </summary>
      Onboard,

      /// <summary>
      /// Spot mode
      /// </summary>
      Spot,

      /// <summary>
      /// External camera mode
      /// </summary>
      FixedExternal,

      /// <summary>
      /// Free flight camera mode
      /// </summary>
      FreeFlight,

      /// <summary>
      /// Ground camera mode
      /// </summary>
      Eva
   }
}
