/*
 * Lists the two responses the settings menu can report back.
 */
namespace PeriluneCore.UserInterface.Enums
{
   public enum SettingsMenuResponse
   {
      Back,
      SettingChanged
   }
}
