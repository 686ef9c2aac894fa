namespace PeriluneCore.Utility.Enums
{
   /// <summary>
   /// Describes the game state
   /// </summary>
   public enum GameState
   {
      /// <summary>
      /// At Main Menu
      /// </summary>
      MainMenu,

      /// <summary>
      /// At Flight Setup menu
      /// </summary>
      FlightSetup,

      /// <summary>
      /// At Settings Menu
      /// </summary>
      Settings,

      /// <summary>
      /// Loading after flight setup to running
      /// </summary>
      Loading,

      /// <summary>
      /// Running
      /// </summary>
      Running,

      /// <summary>
      /// Paused
      /// </summary>
      Paused,

      /// <summary>
      /// In replay mode
      /// </summary>
      Replay,

      /// <summary>
      /// Unloading after running to settings or main menu
      /// </summary>
      Unloading,
   }
}
