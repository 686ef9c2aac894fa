// Stand-in for the Android launcher: the program starts the activity whose [Activity] attribute
// has MainLauncher = true.

using System;
using System.Linq;
using System.Reflection;
using Android.App;

namespace Android.App
{
    public static class Launcher
    {
        public static void Main()
        {
            var mainActivity = typeof(Launcher).Assembly.GetTypes()
                .First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            new Activity().StartActivity(mainActivity);
        }
    }
}
