namespace PeriluneCore.Utility.Enums
{
   /// <summary>
   /// Describes the available HUD modes
   /// </summary>
   public enum HudMode
   {
      /// <summary>
      /// Full HUD
      /// </summary>
      Full,

      /// <summary>
      /// Minimal HUD
      /// </summary>
      Minimal,

      /// <summary>
      /// HUD off
      /// </summary>
      Off,
   }
}
