namespace PeriluneCore.Utility.Enums
{
   /// <summary>
   /// Describes the current fuel level mode
   /// </summary>
   public enum FuelLevelMode
   {
      /// <summary>
      /// Unlimited fuel available
      /// </summary>
      Unlimited,

      /// <summary>
      /// Medium amount of fuel available
      /// </summary>
      Medium,

      /// <summary>
      /// Low amount of fuel available
      /// </summary>
      Low
   }
}
