/*
 * Hosts the game on Android and keeps its six user settings in the default shared preferences. On
 * creation it builds the game with the screen density, gives it the settings read from
 * preferences, subscribes to its setting-changed and help-requested events, shows the game's view
 * and starts it running. Each setting-changed event writes all six values back as integers, and a
 * help request opens the help activity.
 */
using Android.Views;
using Android.OS;
using Android.App;
using Android.Content;
using Microsoft.Xna.Framework;
using PeriluneCore;
using PeriluneCore.Utility;
using PeriluneCore.Utility.Enums;
using String = System.String;
using Android.Preferences;
using EventArgs = System.EventArgs;

namespace PeriluneAndroid
{
   /// <summary>
   /// Single-task launch keeps one instance of this activity, and the listed configuration changes
   /// are handled without recreating it, so rotating or toggling a keyboard does not rebuild the
   /// running game.
   /// </summary>
   [Activity(
      Label = "Perilune",
      Theme = "@style/Theme.Splash",
      LaunchMode = Android.Content.PM.LaunchMode.SingleTask,
      Icon = "@drawable/icon",
      RoundIcon = "@drawable/iconRound",
      AlwaysRetainTaskState = true,
      ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.ScreenLayout | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden,
      ScreenOrientation = Android.Content.PM.ScreenOrientation.UserLandscape
      )]
   public class ActivityMain : AndroidGameActivity
   {
      /// <summary>
      /// Each setting is stored under its own key as the integer value of its enum member, so
      /// reordering enum members changes what saved values mean.
      /// </summary>
      private const String SpacecraftDetailPreferencesKey = "SpacecraftDetail";
      private const String TerrainDetailPreferencesKey = "TerrainDetail";
      private const String TerrainResolutionPreferencesKey = "TerrainResolution";
      private const String TouchSensitivityPreferencesKey = "TouchSensitivity";
      private const String VoiceVolumePreferencesKey = "VoiceVolume";
      private const String StarScalePreferencesKey = "StarScale";

      private void OnSettingChanged(object sender, EventArgs e)
      {
         // Events with any other argument type are ignored.
         if (e is SettingChangedEventArgs settingChangedEventArgs)
         {
            // All six values are written on every change, not only the one that changed.
            ISharedPreferencesEditor sharedPreferencesEditor = PreferenceManager.GetDefaultSharedPreferences(this).Edit();

            sharedPreferencesEditor.PutInt(SpacecraftDetailPreferencesKey, (int)settingChangedEventArgs.Parameters.SpacecraftDetail);
            sharedPreferencesEditor.PutInt(TerrainDetailPreferencesKey, (int)settingChangedEventArgs.Parameters.TerrainDetail);
            sharedPreferencesEditor.PutInt(TerrainResolutionPreferencesKey, (int)settingChangedEventArgs.Parameters.TerrainResolution);
            sharedPreferencesEditor.PutInt(TouchSensitivityPreferencesKey, (int)settingChangedEventArgs.Parameters.TouchSensitivity);
            sharedPreferencesEditor.PutInt(VoiceVolumePreferencesKey, (int)settingChangedEventArgs.Parameters.VoiceVolume);
            sharedPreferencesEditor.PutInt(StarScalePreferencesKey, (int)settingChangedEventArgs.Parameters.StarScale);

            // Commit writes synchronously, so the values are stored before the handler returns.
            sharedPreferencesEditor.Commit();
         }
      }

      private void OnHelpRequested(object sender, EventArgs e)
      {
         this.StartActivity(typeof(ActivityHelp));
      }

      private SettingsParameters LoadSettings()
      {
         SettingsParameters settingsParameters = new SettingsParameters();

         ISharedPreferences sharedPreferences = PreferenceManager.GetDefaultSharedPreferences(this);

         // Keys never written fall back to defaults: High for detail, resolution and sensitivity,
         // Normal voice volume and star scale One.
         settingsParameters.SpacecraftDetail = (SpacecraftDetailSettingsValue)sharedPreferences.GetInt(SpacecraftDetailPreferencesKey, (int)SpacecraftDetailSettingsValue.High);
         settingsParameters.TerrainDetail = (TerrainDetailSettingsValue)sharedPreferences.GetInt(TerrainDetailPreferencesKey, (int)TerrainDetailSettingsValue.High);
         settingsParameters.TerrainResolution = (TerrainResolutionSettingsValue)sharedPreferences.GetInt(TerrainResolutionPreferencesKey, (int)TerrainResolutionSettingsValue.High);
         settingsParameters.TouchSensitivity = (TouchSensitivitySettingsValue)sharedPreferences.GetInt(TouchSensitivityPreferencesKey, (int)TouchSensitivitySettingsValue.High);
         settingsParameters.VoiceVolume = (VoiceVolumeSettingsValue)sharedPreferences.GetInt(VoiceVolumePreferencesKey, (int)VoiceVolumeSettingsValue.Normal);
         settingsParameters.StarScale = (StarScaleSettingsValue)sharedPreferences.GetInt(StarScalePreferencesKey, (int)StarScaleSettingsValue.One);

         return settingsParameters;
      }

      protected override void OnCreate(Bundle bundle)
      {
         base.OnCreate(bundle);

         // Density is the display's scale relative to 160 dpi, so a 320 dpi screen gives 2.0.
         float screenDensity = Resources.DisplayMetrics.Density;

         PeriluneGame periluneGame = new PeriluneGame(screenDensity);

         periluneGame.InitialSettingsParameters = this.LoadSettings();
         periluneGame.SettingChangedEvent += this.OnSettingChanged;
         periluneGame.HelpRequestedEvent += this.OnHelpRequested;

         // The game's view is looked up through its service container and made the activity's
         // content before Run is called.
         this.SetContentView((View)periluneGame.Services.GetService(typeof(View)));

         periluneGame.Run();
      }
   }
}
