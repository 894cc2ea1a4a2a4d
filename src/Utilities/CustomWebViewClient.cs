using System;

using Android.Graphics;
using Android.Webkit;

namespace Put.Io.Client.Android.Code.Classes.Utilities
{
    /// <summary>
    /// Watches the sign-in page of the login WebView. The sign-in ends with a redirect to the app's redirect URI
    /// carrying the access token (<c>#access_token=…</c> for <c>response_type=token</c>, or in the query); that
    /// redirect is not loaded, and the token is raised through <see cref="OnOAuthTokenReceived"/>.
    /// </summary>
    public class CustomWebViewClient : WebViewClient
    {
        /// <summary>
        /// The <c>redirect_uri</c> of the sign-in URL built by the login activity.
        /// </summary>
        private const string RedirectUri = "https://put.io.android.client.redirect.url";

        private string _lastRedirectUrl;

        /// <summary>
        /// Raised when a page other than the redirect has finished loading; the flag is true (loaded).
        /// </summary>
        public event EventHandler<bool> OnPageLoaded;

        /// <summary>
        /// Raised once per redirect with the access token the sign-in returned.
        /// </summary>
        public event EventHandler<string> OnOAuthTokenReceived;

        /// <summary>
        /// Keeps the WebView from loading the redirect URI, and takes the token from it.
        /// </summary>
        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            return HandleRedirect(url) || base.ShouldOverrideUrlLoading(view, url);
        }

        /// <summary>
        /// Takes the token from the redirect URI also when the WebView starts it without asking first.
        /// </summary>
        public override void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
            base.OnPageStarted(view, url, favicon);
            HandleRedirect(url);
        }

        /// <summary>
        /// Reports a finished page, except the redirect URI.
        /// </summary>
        public override void OnPageFinished(WebView view, string url)
        {
            base.OnPageFinished(view, url);
            if (!IsRedirect(url, out _))
            {
                OnPageLoaded?.Invoke(this, true);
            }
        }

        /// <summary>
        /// True when <paramref name="url"/> is the redirect URI; raises the token the first time this URL is seen.
        /// </summary>
        private bool HandleRedirect(string url)
        {
            if (!IsRedirect(url, out var uri))
            {
                return false;
            }

            if (url == _lastRedirectUrl)
            {
                return true;
            }

            _lastRedirectUrl = url;
            var token = ReadParameter(uri.Fragment, "access_token") ?? ReadParameter(uri.Query, "access_token");
            if (!string.IsNullOrEmpty(token))
            {
                OnOAuthTokenReceived?.Invoke(this, token);
            }

            return true;
        }

        private static bool IsRedirect(string url, out Uri uri)
        {
            var redirect = new Uri(RedirectUri);
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                   && string.Equals(uri.Scheme, redirect.Scheme, StringComparison.OrdinalIgnoreCase)
                   && string.Equals(uri.Host, redirect.Host, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The value of <paramref name="name"/> in a <c>#a=1&amp;b=2</c> or <c>?a=1&amp;b=2</c> part, or null.
        /// </summary>
        private static string ReadParameter(string part, string name)
        {
            foreach (var pair in part.TrimStart('#', '?').Split('&'))
            {
                var separator = pair.IndexOf('=');
                if (separator > 0 && pair.Substring(0, separator) == name)
                {
                    return Uri.UnescapeDataString(pair.Substring(separator + 1).Replace('+', ' '));
                }
            }

            return null;
        }
    }
}
