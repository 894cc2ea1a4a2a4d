// Stand-in for Android.Webkit WebView, WebViewClient and WebSettings (Mono.Android): the browser view, loading pages through the device's network setting.
using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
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
        private const int MaxRedirects = 20;

        private static readonly HttpClient Http = new HttpClient(new SocketsHttpHandler { AllowAutoRedirect = false, UseCookies = false })
        {
            Timeout = TimeSpan.FromSeconds(30),
        };

        private WebViewClient _client;
        private int _loads;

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

        /// <summary>The address of the page shown (or being loaded), or null.</summary>
        public string Url { get; private set; }

        /// <summary>The title of the page shown, or null.</summary>
        public string Title { get; private set; }

        /// <summary>
        /// Loads the page at the address in the background, as a browser would: each redirect is offered to the
        /// client's ShouldOverrideUrlLoading (which may stop the load), and the client hears OnPageStarted and OnPageFinished.
        /// Unreachable addresses (outside the network setting) end as an error page.
        /// </summary>
        public void LoadUrl(string url)
        {
            var load = Interlocked.Increment(ref _loads);
            Url = url;
            Title = null;
            Android.App.Host.Post(() =>
            {
                if (load != _loads)
                {
                    return;
                }

                _client?.OnPageStarted(this, url, null);
                ThreadPool.QueueUserWorkItem(_ => Fetch(load, url, 0));
            });
        }

        /// <summary>Fetches <paramref name="url"/> (on a pool thread) and hands the outcome to the main thread.</summary>
        private void Fetch(int load, string url, int redirects)
        {
            string location = null;
            string title = null;
            try
            {
                var target = Java.Net.StandInHosts.Map(url) ?? throw new HttpRequestException("net::ERR_NAME_NOT_RESOLVED");
                using (Android.App.Host.TrackRequest())
                using (var response = Http.GetAsync(target).GetAwaiter().GetResult())
                {
                    var status = (int)response.StatusCode;
                    if (status >= 300 && status < 400 && response.Headers.Location != null)
                    {
                        location = new Uri(new Uri(url), response.Headers.Location).ToString();
                    }
                    else
                    {
                        var html = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        var match = Regex.Match(html, "<title[^>]*>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                        title = match.Success ? System.Net.WebUtility.HtmlDecode(match.Groups[1].Value.Trim()) : url;
                        if (status >= 400)
                        {
                            title = "Error " + status + ": " + title;
                        }
                    }
                }
            }
            catch (Exception exception) when (exception is HttpRequestException || exception is System.Threading.Tasks.TaskCanceledException || exception is UriFormatException)
            {
                title = "Webpage not available: " + exception.Message;
            }

            Android.App.Host.Post(() =>
            {
                if (load != _loads)
                {
                    return;
                }

                if (location == null)
                {
                    Title = title;
                    _client?.OnPageFinished(this, url);
                    return;
                }

                if (_client != null && _client.ShouldOverrideUrlLoading(this, location))
                {
                    return;
                }

                Url = location;
                if (redirects >= MaxRedirects)
                {
                    Title = "Webpage not available: too many redirects";
                    _client?.OnPageFinished(this, location);
                    return;
                }

                ThreadPool.QueueUserWorkItem(_ => Fetch(load, location, redirects + 1));
            });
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
