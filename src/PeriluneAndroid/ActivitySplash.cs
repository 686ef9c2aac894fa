using Android.Views;
using Android.OS;
using Android.App;

namespace PeriluneAndroid
{
   /// <summary>
   /// This is the launcher entry; it shares the splash theme so the screen looks the same until the
   /// game appears.
   /// </summary>
   [Activity(
      Label = "Perilune",
      MainLauncher = true,
      Theme = "@style/Theme.Splash",
      AlwaysRetainTaskState = true,
      Icon = "@drawable/icon",
      RoundIcon = "@drawable/iconRound",
      ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.ScreenLayout | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.Keyboard | Android.Content.PM.ConfigChanges.KeyboardHidden,
      ScreenOrientation = Android.Content.PM.ScreenOrientation.UserLandscape
      )]
   public class ActivitySplash : Activity
   {
      protected override void OnCreate(Bundle savedInstanceState)
      {
         base.OnCreate(savedInstanceState);

         // The main activity is single task, so launching again reuses the existing game instead
         // of starting a second one. The splash then finishes, so back leaves the app.
         this.StartActivity(typeof(ActivityMain));
         this.Finish();
      }
   }
}
