/*
 * Lists the three responses the pause menu can report back.
 */
namespace PeriluneCore.UserInterface.Enums
{
   public enum PauseMenuResponse
   {
      Resume,
      Replay,
      Exit
   }
}
