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
   /// Handles screen, orientation and keyboard changes itself so the running game is not torn down
   /// and rebuilt on rotation or keyboard toggling.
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
      /// These key names are the stored form of the settings; renaming one makes the saved value
      /// unreadable and falls back to its default.
      /// </summary>
      private const String SpacecraftDetailPreferencesKey = "SpacecraftDetail";
      private const String TerrainDetailPreferencesKey = "TerrainDetail";
      private const String TerrainResolutionPreferencesKey = "TerrainResolution";
      private const String TouchSensitivityPreferencesKey = "TouchSensitivity";
      private const String VoiceVolumePreferencesKey = "VoiceVolume";
      private const String StarScalePreferencesKey = "StarScale";

      /// <summary>
      /// Saves all six settings on every change, not just the one that changed, so the stored set
      /// always matches the game.
      /// </summary>
      private void OnSettingChanged(object sender, EventArgs e)
      {
         if (e is SettingChangedEventArgs SettingChangedEventArgs)
         {
            ISharedPreferencesEditor SharedPreferencesEditor = PreferenceManager.GetDefaultSharedPreferences(this).Edit();

            SharedPreferencesEditor.PutInt(SpacecraftDetailPreferencesKey, (int)SettingChangedEventArgs.Parameters.SpacecraftDetail);
            SharedPreferencesEditor.PutInt(TerrainDetailPreferencesKey, (int)SettingChangedEventArgs.Parameters.TerrainDetail);
            SharedPreferencesEditor.PutInt(TerrainResolutionPreferencesKey, (int)SettingChangedEventArgs.Parameters.TerrainResolution);
            SharedPreferencesEditor.PutInt(TouchSensitivityPreferencesKey, (int)SettingChangedEventArgs.Parameters.TouchSensitivity);
            SharedPreferencesEditor.PutInt(VoiceVolumePreferencesKey, (int)SettingChangedEventArgs.Parameters.VoiceVolume);
            SharedPreferencesEditor.PutInt(StarScalePreferencesKey, (int)SettingChangedEventArgs.Parameters.StarScale);

            // Commit writes synchronously, so the values are on disk before the handler returns.
            SharedPreferencesEditor.Commit();
         }
      }

      private void OnHelpRequested(object sender, EventArgs e)
      {
         this.StartActivity(typeof(ActivityHelp));
      }

      /// <summary>
      /// Each setting is stored as the integer of its enum member, so reordering or inserting enum
      /// members changes what saved numbers mean.
      /// </summary>
      private SettingsParameters LoadSettings()
      {
         SettingsParameters SettingsParameters = new SettingsParameters();

         ISharedPreferences SharedPreferences = PreferenceManager.GetDefaultSharedPreferences(this);

         // A missing key yields the default given here, so a first launch starts with high detail,
         // normal voice volume and star scale One.
         SettingsParameters.SpacecraftDetail = (SpacecraftDetailSettingsValue)SharedPreferences.GetInt(SpacecraftDetailPreferencesKey, (int)SpacecraftDetailSettingsValue.High);
         SettingsParameters.TerrainDetail = (TerrainDetailSettingsValue)SharedPreferences.GetInt(TerrainDetailPreferencesKey, (int)TerrainDetailSettingsValue.High);
         SettingsParameters.TerrainResolution = (TerrainResolutionSettingsValue)SharedPreferences.GetInt(TerrainResolutionPreferencesKey, (int)TerrainResolutionSettingsValue.High);
         SettingsParameters.TouchSensitivity = (TouchSensitivitySettingsValue)SharedPreferences.GetInt(TouchSensitivityPreferencesKey, (int)TouchSensitivitySettingsValue.High);
         SettingsParameters.VoiceVolume = (VoiceVolumeSettingsValue)SharedPreferences.GetInt(VoiceVolumePreferencesKey, (int)VoiceVolumeSettingsValue.Normal);
         SettingsParameters.StarScale = (StarScaleSettingsValue)SharedPreferences.GetInt(StarScalePreferencesKey, (int)StarScaleSettingsValue.One);

         return SettingsParameters;
      }

      protected override void OnCreate(Bundle bundle)
      {
         base.OnCreate(bundle);

         // The density is passed to the game so sizes can scale with the screen.
         float screenDensity = Resources.DisplayMetrics.Density;

         PeriluneGame PeriluneGame = new PeriluneGame(screenDensity);

         // Settings and handlers are attached before Run so the game sees saved values from its
         // first frame.
         PeriluneGame.InitialSettingsParameters = this.LoadSettings();
         PeriluneGame.SettingChangedEvent += this.OnSettingChanged;
         PeriluneGame.HelpRequestedEvent += this.OnHelpRequested;

         // The game's view must be the content view before Run, or nothing is drawn.
         this.SetContentView((View)PeriluneGame.Services.GetService(typeof(View)));

         PeriluneGame.Run();
      }
   }
}
