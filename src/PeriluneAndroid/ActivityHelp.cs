using Android.App;
using Android.OS;
using Android.Webkit;
using PeriluneCore;
using Button = Android.Widget.Button;

namespace PeriluneAndroid
{
	[Activity(LaunchMode = Android.Content.PM.LaunchMode.SingleTop, Label = "Perilune",
		Icon = "@drawable/icon", RoundIcon = "@drawable/iconRound", Theme = "@style/Theme.Help",
		AlwaysRetainTaskState = true, ScreenOrientation = Android.Content.PM.ScreenOrientation.UserLandscape,
		ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.ScreenLayout |
			Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.Keyboard |
			Android.Content.PM.ConfigChanges.KeyboardHidden)]
	public class ActivityHelp : Activity
	{
		private class HelpWebViewClient : WebViewClient
		{
			[System.Obsolete("deprecated")]
			public override bool ShouldOverrideUrlLoading(WebView? view, string url)
			{
				if (url != null && (url.StartsWith("https://") || url.StartsWith("mailto:")))
				{
					view?.Context?.StartActivity(new Android.Content.Intent("android.intent.action.VIEW",
						Android.Net.Uri.Parse(url)));
					// Returning true tells the WebView the URL is handled, so it does not navigate
					// itself.
					return true;
				}

				return false;
			}
		}

		private void OnDone(object? sender, System.EventArgs e)
		{
			Finish();
		}

		protected override void OnCreate(Bundle? savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.activityHelp);

			var helpWebView = FindViewById<WebView>(Resource.Id.webviewHelp);
			helpWebView.SetWebViewClient(new HelpWebViewClient());
			helpWebView.LoadUrl("file:///android_asset/Help/periluneHelp.html");

			var buttonDone = FindViewById<Button>(Resource.Id.buttonDone);
			// The button label comes from the shared core resources rather than the Android
			// layout.
			var doneChars = PeriluneCore.Resources.done.ToCharArray();
			buttonDone.SetText(doneChars, 0, doneChars.Length);
			buttonDone.Click += new System.EventHandler(OnDone);
		}
	}
}
