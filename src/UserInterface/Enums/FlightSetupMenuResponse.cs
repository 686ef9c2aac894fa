/*
 * Lists the two responses the flight setup menu can report.
 */
namespace PeriluneCore.UserInterface.Enums
{
   public enum FlightSetupMenuResponse
   {
      Back,
      BeginFlight
   }
}
