// Stand-in for Android's views (Android.Views, Android.Widget, Android.Webkit) with only the
// members this app uses. A WebView shows its page as text on standard output; a tap on one of its
// links is a line holding the link's URL, and a tap on the button is an empty line.

using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace Android.Views
{
    public class View
    {
        public Android.Content.Context Context { get; internal set; }
    }
}

namespace Android.Widget
{
    public class Button : Android.Views.View
    {
        public string Text { get; private set; } = "";

        public event EventHandler Click;

        public void SetText(char[] text, int start, int len)
        {
            Text = new string(text, start, len);
        }

        internal void PerformClick()
        {
            Console.WriteLine($"[{Text}]");
            Click?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Android.Webkit
{
    public class WebViewClient
    {
        [Obsolete("deprecated")]
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            return false;
        }
    }

    public class WebView : Android.Views.View
    {
        private const string AssetPrefix = "file:///android_asset/";

        private WebViewClient _client = new WebViewClient();

        public string Url { get; private set; }

        public void SetWebViewClient(WebViewClient client)
        {
            _client = client;
        }

        // Shows the page from the app's Assets folder as text, from the anchor on if the URL has
        // one.
        public void LoadUrl(string url)
        {
            Url = url;
            var parts = url.Substring(AssetPrefix.Length).Split('#', 2);
            var html = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Assets", parts[0]));
            if (parts.Length > 1)
            {
                var anchor = Regex.Match(html, $"<[^>]*id=\"{Regex.Escape(parts[1])}\"");
                html = anchor.Success ? html.Substring(anchor.Index) : html;
            }

            html = Regex.Replace(html, @"<(head|script|style)[\s\S]*?</\1>", "", RegexOptions.IgnoreCase);
            html = Regex.Replace(html, "<a [^>]*href=\"([^\"]*)\"[^>]*>([\\s\\S]*?)</a>", "$2 [$1]");
            html = Regex.Replace(html, @"<(br|/p|/h\d|/li|/tr|/div)[^>]*>", "\n", RegexOptions.IgnoreCase);
            var text = WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", ""));
            Console.WriteLine(string.Join("\n", text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0)));
        }

        internal void TapLink(string link)
        {
            var url = link.StartsWith("#") ? Url.Split('#')[0] + link
                : link.Contains(':') ? link
                : AssetPrefix + Path.GetDirectoryName(Url.Substring(AssetPrefix.Length)) + "/" + link;
#pragma warning disable CS0618
            if (!_client.ShouldOverrideUrlLoading(this, url))
#pragma warning restore CS0618
            {
                LoadUrl(url);
            }
        }
    }
}
