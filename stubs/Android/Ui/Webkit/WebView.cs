// Stand-in for Android.Webkit WebView, WebViewClient and WebSettings (Mono.Android): the browser view, keeping its settings and the page asked for.
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;

namespace Android.Webkit
{
    /// <summary>
    /// A view that shows web pages.
    /// </summary>
    public class WebView : FrameLayout
    {
        private string _url;
        private WebViewClient _client;

        /// <summary>Creates a web view for the given context.</summary>
        public WebView(Context context) : base(context)
        {
        }

        /// <summary>Creates a web view for the given context with attributes from a layout.</summary>
        public WebView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>The view's settings.</summary>
        public WebSettings Settings { get; } = new WebSettings.Default();

        /// <summary>Sets the client that is told about page loads and asked about redirects.</summary>
        public void SetWebViewClient(WebViewClient client)
        {
            _client = client;
        }

        /// <summary>Loads the page at the address.</summary>
        public void LoadUrl(string url)
        {
            _url = url;
        }

        /// <summary>Forgets the back/forward history.</summary>
        public void ClearHistory()
        {
        }

        /// <summary>Clears the page cache.</summary>
        public void ClearCache(bool includeDiskFiles)
        {
        }

        /// <summary>Forgets entered form data.</summary>
        public void ClearFormData()
        {
        }
    }

    /// <summary>
    /// Receives page-load notices and decides about navigations of a WebView.
    /// </summary>
    public class WebViewClient : Java.Lang.Object
    {
        /// <summary>Returns true to stop the view from loading the address itself.</summary>
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            return false;
        }

        /// <summary>Called when a page starts loading.</summary>
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
        }

        /// <summary>Called when a page has finished loading.</summary>
        public virtual void OnPageFinished(WebView view, string url)
        {
        }
    }

    /// <summary>
    /// Settings of a WebView.
    /// </summary>
    public abstract class WebSettings : Java.Lang.Object
    {
        private RenderPriority _renderPriority;

        /// <summary>Whether pages may run JavaScript.</summary>
        public bool JavaScriptEnabled { get; set; }

        /// <summary>Sets the priority of the rendering thread.</summary>
        public void SetRenderPriority(RenderPriority priority)
        {
            _renderPriority = priority;
        }

        /// <summary>Rendering priorities.</summary>
        public enum RenderPriority
        {
            Normal = 0,
            High = 1,
        }

        /// <summary>The settings object a WebView creates.</summary>
        internal sealed class Default : WebSettings
        {
        }
    }
}
