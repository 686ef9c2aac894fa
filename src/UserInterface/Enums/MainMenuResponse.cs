/*
 * Lists the three choices the main menu can report back.
 */
namespace PeriluneCore.UserInterface.Enums
{
   public enum MainMenuResponse
   {
      Fly,
      Settings,
      Help,
   }
}
