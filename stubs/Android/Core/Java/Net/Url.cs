// Stands in for Mono.Android's Java.Net.URL, URLConnection and HttpStatus.
using System.Collections.Generic;
using System.IO;

namespace Java.Net
{
    /// <summary>
    /// HTTP status codes as Xamarin binds them.
    /// </summary>
    public enum HttpStatus
    {
        Ok = 200,
        Accepted = 202,
        MovedTemp = 302,
        BadRequest = 400,
        Unauthorized = 401,
        NotFound = 404
    }

    /// <summary>
    /// A URL.
    /// </summary>
    public class URL : Java.Lang.Object
    {
        private readonly string _spec;

        /// <summary>
        /// Parses a URL.
        /// </summary>
        public URL(string spec)
        {
            if (spec == null || !System.Uri.TryCreate(spec, System.UriKind.Absolute, out _))
            {
                throw new MalformedURLException("no protocol: " + spec);
            }

            _spec = spec;
        }

        /// <summary>
        /// Opens a connection to the URL (HTTP and HTTPS only).
        /// </summary>
        public virtual URLConnection OpenConnection()
        {
            string scheme = new System.Uri(_spec).Scheme;
            if (scheme != "http" && scheme != "https")
            {
                throw new MalformedURLException("unsupported protocol: " + scheme);
            }

            return new StandInHttpURLConnection(this);
        }

        /// <summary>
        /// The URL text.
        /// </summary>
        public override string ToString()
        {
            return _spec;
        }
    }

    /// <summary>
    /// java.net.MalformedURLException.
    /// </summary>
    public class MalformedURLException : Java.IO.IOException
    {
        /// <summary>
        /// Creates an exception with a message.
        /// </summary>
        public MalformedURLException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A connection to a URL: request settings before connecting, response after.
    /// </summary>
    public abstract class URLConnection : Java.Lang.Object
    {
        /// <summary>
        /// A connection to <paramref name="url"/>.
        /// </summary>
        protected URLConnection(URL url)
        {
            Url = url;
        }

        /// <summary>
        /// The URL connected to.
        /// </summary>
        public URL Url { get; }

        /// <summary>
        /// Time limit for connecting, in milliseconds (0 means none).
        /// </summary>
        public virtual int ConnectTimeout { get; set; }

        /// <summary>
        /// Time limit for reading, in milliseconds (0 means none).
        /// </summary>
        public virtual int ReadTimeout { get; set; }

        /// <summary>
        /// Whether the response will be read.
        /// </summary>
        public virtual bool DoInput { get; set; } = true;

        /// <summary>
        /// Whether a request body will be written.
        /// </summary>
        public virtual bool DoOutput { get; set; }

        /// <summary>
        /// The request headers set so far.
        /// </summary>
        protected IDictionary<string, string> RequestProperties { get; } = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Sets a request header, replacing an earlier value.
        /// </summary>
        public virtual void SetRequestProperty(string key, string value)
        {
            RequestProperties[key] = value;
        }

        /// <summary>
        /// Opens the connection.
        /// </summary>
        public abstract void Connect();

        /// <summary>
        /// The response body.
        /// </summary>
        public abstract Stream InputStream { get; }

        /// <summary>
        /// The stream the request body is written to.
        /// </summary>
        public abstract Stream OutputStream { get; }

        /// <summary>
        /// The response headers, by name.
        /// </summary>
        public abstract IDictionary<string, IList<string>> HeaderFields { get; }
    }
}
