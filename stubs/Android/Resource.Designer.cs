// Stand-in for the half of the Resource class that Android's build generates from Resources/:
// the ids of the layout and of the views declared in it.

namespace PeriluneAndroid
{
    public partial class Resource
    {
        public static class Layout
        {
            public const int activityHelp = 0x7f0b0000;
        }

        public static class Id
        {
            public const int webviewHelp = 0x7f080000;
            public const int buttonDone = 0x7f080001;
        }
    }
}
