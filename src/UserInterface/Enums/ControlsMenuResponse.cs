/*
 * Lists the choices the in-flight controls menu can report back.
 */
namespace PeriluneCore.UserInterface.Enums
{
   public enum ControlsMenuResponse
   {
      Pause,
      ToggleHudMode,
      ChangeCamera,
      ResetCamera,
      ReplayBack,
      ReplayForward
   }
}
