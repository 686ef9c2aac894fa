namespace PeriluneCore.Utility.Enums
{
   /// <summary>
   /// Describes the controls mode
   /// </summary>
   public enum ControlsMode
   {
      /// <summary>
      /// Easy controls mode
      /// </summary>
      Easy,

      /// <summary>
      /// Advanced controls mode
      /// </summary>
      Advanced
   }
}
