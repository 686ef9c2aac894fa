/*
 * Event arguments for a setting change that hold the SettingsParameters reference they are given,
 * not a copy.
 */
using System;

namespace PeriluneCore.Utility
{
   public class SettingChangedEventArgs : EventArgs
      {
         public SettingsParameters Parameters { get; set; }

         public SettingChangedEventArgs(SettingsParameters parameters)
         {
            Parameters = parameters;
         }
   }
}
