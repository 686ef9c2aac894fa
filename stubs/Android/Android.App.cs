// Stand-in for the Android host (Android.App, Android.Content, Android.OS, Android.Net and
// Android.Content.PM) with only the members this app's activities use. Activities run one above
// another: StartActivity creates the activity and runs its OnCreate; an activity that shows a
// layout then waits for taps read from standard input (see Android.Views.cs) until it finishes,
// and the activity below carries on.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Net
{
    public class Uri
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return _text;
        }
    }
}

namespace Android.Content.PM
{
    // Values as Android defines them.
    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        UserLandscape = 11,
    }

    [Flags]
    public enum ConfigChanges
    {
        Keyboard = 0x10,
        KeyboardHidden = 0x20,
        Orientation = 0x80,
        ScreenLayout = 0x100,
        ScreenSize = 0x400,
    }
}

namespace Android.Content
{
    public class Intent
    {
        public Android.Net.Uri Data { get; }

        // Only viewing a URI is asked for, so the action is not kept.
        public Intent(string action, Android.Net.Uri uri)
        {
            Data = uri;
        }
    }

    public abstract class Context
    {
        public void StartActivity(Type type)
        {
            ((Android.App.Activity)Activator.CreateInstance(type)).Launch();
        }

        // No other app runs here: the URL that an outside app would open is printed instead.
        public void StartActivity(Intent intent)
        {
            Console.WriteLine($"[would open outside: {intent.Data}]");
        }
    }
}

namespace Android.Content.Res
{
    public class DisplayMetrics
    {
        // A desktop screen has the baseline density.
        public float Density => 1.0f;
    }

    public class Resources
    {
        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public string RoundIcon { get; set; }
        public bool AlwaysRetainTaskState { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Activity : Context
    {
        private readonly Dictionary<int, View> _views = new();

        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public void Finish()
        {
            IsFinishing = true;
        }

        public virtual void SetContentView(View view)
        {
            _views.Clear();
        }

        // Builds the views of Resources/layout/<name>.xml, finding each view's type by its
        // element name and its id by the Resource.Id field named in android:id.
        public void SetContentView(int layoutResId)
        {
            var resource = GetType().Assembly.GetTypes().First(t => t.Name == "Resource" && t.Namespace == GetType().Namespace);
            var layoutName = FieldNameOf(resource.GetNestedType("Layout"), layoutResId);
            var layout = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "layout", layoutName + ".xml"));
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var viewTypes = typeof(View).Assembly.GetTypes().Where(t => typeof(View).IsAssignableFrom(t)).ToList();

            _views.Clear();
            foreach (var element in layout.Descendants())
            {
                var id = (string)element.Attribute(android + "id");
                var viewType = viewTypes.FirstOrDefault(t => t.Name == element.Name.LocalName);
                if (id == null || viewType == null)
                    continue;

                var view = (View)Activator.CreateInstance(viewType);
                view.Context = this;
                _views[(int)resource.GetNestedType("Id").GetField(id.Substring(id.IndexOf('/') + 1)).GetValue(null)] = view;
            }
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)_views[id];
        }

        // Like a phone, the activity stays in front until it finishes; an activity without views
        // of its own (the game) has nothing to wait for here.
        internal void Launch()
        {
            OnCreate(null);

            while (!IsFinishing && _views.Count > 0)
            {
                Console.WriteLine("[tap: a link's URL, or an empty line for the button; end of input goes back]");
                var line = Console.ReadLine();
                if (line == null)
                {
                    Finish();
                }
                else if (line.Trim().Length == 0)
                {
                    _views.Values.OfType<Android.Widget.Button>().First().PerformClick();
                }
                else
                {
                    _views.Values.OfType<Android.Webkit.WebView>().First().TapLink(line.Trim());
                }
            }
        }

        private static string FieldNameOf(Type type, int value)
        {
            return type.GetFields(BindingFlags.Public | BindingFlags.Static).First(f => (int)f.GetValue(null) == value).Name;
        }
    }
}
