// Stands in for Mono.Android's Java.Net.HttpURLConnection, doing real HTTP with System.Net.Http.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;

namespace Java.Net
{
    /// <summary>
    /// An HTTP connection: the request goes out when the response is first asked for.
    /// </summary>
    public abstract class HttpURLConnection : URLConnection
    {
        private const int MaxRedirects = 20;

        private MemoryStream _requestBody;
        private byte[] _responseBody;
        private HttpStatus _responseCode;
        private Dictionary<string, IList<string>> _responseHeaders;
        private Java.IO.IOException _failure;
        private bool _responded;
        private readonly object _gate = new object();

        /// <summary>
        /// A connection to <paramref name="url"/>.
        /// </summary>
        protected HttpURLConnection(URL url) : base(url)
        {
        }

        /// <summary>
        /// The request method (GET by default).
        /// </summary>
        public virtual string RequestMethod { get; set; } = "GET";

        /// <summary>
        /// Whether redirects are followed (true by default).
        /// </summary>
        public virtual bool InstanceFollowRedirects { get; set; } = true;

        /// <summary>
        /// The response status (sends the request if it has not gone yet).
        /// </summary>
        public virtual HttpStatus ResponseCode
        {
            get
            {
                EnsureResponse();
                return _responseCode;
            }
        }

        /// <summary>
        /// The body of an error response, or null when there is none.
        /// </summary>
        public virtual Stream ErrorStream
        {
            get
            {
                lock (_gate)
                {
                    return _responded && (int)_responseCode >= 400 && _responseBody != null ? new MemoryStream(_responseBody, false) : null;
                }
            }
        }

        /// <summary>
        /// The response body; throws for an error status, as Java does.
        /// </summary>
        public override Stream InputStream
        {
            get
            {
                EnsureResponse();
                int code = (int)_responseCode;
                if (code >= 400)
                {
                    string message = "Server returned HTTP response code: " + code + " for URL: " + Url;
                    throw code == 404 || code == 410 ? new Java.IO.FileNotFoundException(Url.ToString()) : new Java.IO.IOException(message);
                }

                return new MemoryStream(_responseBody ?? Array.Empty<byte>(), false);
            }
        }

        /// <summary>
        /// The stream the request body is written to; it is sent with the request.
        /// </summary>
        public override Stream OutputStream
        {
            get
            {
                lock (_gate)
                {
                    if (_responded)
                    {
                        throw new Java.IO.IOException("cannot write request body after response has been read");
                    }

                    return _requestBody ??= new MemoryStream();
                }
            }
        }

        /// <summary>
        /// The response headers, by name (case-insensitive).
        /// </summary>
        public override IDictionary<string, IList<string>> HeaderFields
        {
            get
            {
                EnsureResponse();
                return _responseHeaders;
            }
        }

        /// <summary>
        /// Checks that the host can be reached; the request itself goes out with the first read.
        /// </summary>
        public override void Connect()
        {
            MapOrThrow(Url.ToString());
        }

        /// <summary>
        /// Declares the length of the request body in bytes.
        /// </summary>
        public virtual void SetFixedLengthStreamingMode(long contentLength)
        {
            FixedContentLength = contentLength;
        }

        /// <summary>
        /// Closes the connection; the response stays readable.
        /// </summary>
        public virtual void Disconnect()
        {
        }

        /// <summary>
        /// The declared body length, or -1.
        /// </summary>
        protected long FixedContentLength { get; private set; } = -1;

        /// <summary>
        /// The address the stand-in sends a request for the URL to, or an IOException when its host is unknown.
        /// </summary>
        private static string MapOrThrow(string url)
        {
            return StandInHosts.Map(url)
                ?? throw new Java.IO.IOException("Unable to resolve host \"" + new Uri(url).Host + "\": No address associated with hostname");
        }

        private void EnsureResponse()
        {
            lock (_gate)
            {
                if (!_responded && _failure == null)
                {
                    try
                    {
                        using (Android.App.Host.TrackRequest())
                        {
                            Send();
                        }

                        _responded = true;
                    }
                    catch (Java.IO.IOException exception)
                    {
                        _failure = exception;
                    }
                }

                if (_failure != null)
                {
                    throw _failure;
                }
            }
        }

        private void Send()
        {
            byte[] body = _requestBody?.ToArray();
            if (body != null && FixedContentLength >= 0 && body.Length != FixedContentLength)
            {
                throw new Java.IO.IOException("expected " + FixedContentLength + " bytes but received " + body.Length);
            }

            string method = RequestMethod.ToUpperInvariant();
            string url = Url.ToString();
            var handler = new SocketsHttpHandler
            {
                AllowAutoRedirect = false,
                UseCookies = false,
                ConnectTimeout = ConnectTimeout > 0 ? TimeSpan.FromMilliseconds(ConnectTimeout) : System.Threading.Timeout.InfiniteTimeSpan
            };
            using (var client = new HttpClient(handler))
            {
                client.Timeout = ReadTimeout > 0 ? TimeSpan.FromMilliseconds(ConnectTimeout + ReadTimeout) : System.Threading.Timeout.InfiniteTimeSpan;
                for (int redirects = 0; ; redirects++)
                {
                    string target = MapOrThrow(url);
                    using (HttpRequestMessage request = BuildRequest(method, target, body))
                    {
                        HttpResponseMessage response;
                        try
                        {
                            response = client.Send(request);
                        }
                        catch (Exception exception) when (exception is HttpRequestException || exception is OperationCanceledException)
                        {
                            throw new Java.IO.IOException(exception.Message, exception);
                        }

                        using (response)
                        {
                            int code = (int)response.StatusCode;
                            Uri location = response.Headers.Location;
                            if (InstanceFollowRedirects && code >= 300 && code < 400 && location != null && redirects < MaxRedirects)
                            {
                                url = new Uri(new Uri(url), location).ToString();
                                if (code != 307 && code != 308)
                                {
                                    method = "GET";
                                    body = null;
                                }

                                continue;
                            }

                            ReadResponse(response);
                            return;
                        }
                    }
                }
            }
        }

        private HttpRequestMessage BuildRequest(string method, string target, byte[] body)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), target);
            if (body != null)
            {
                request.Content = new ByteArrayContent(body);
            }
            else if (method == "POST" || method == "PUT")
            {
                request.Content = new ByteArrayContent(Array.Empty<byte>());
            }

            foreach (KeyValuePair<string, string> property in RequestProperties)
            {
                if (!request.Headers.TryAddWithoutValidation(property.Key, property.Value))
                {
                    request.Content?.Headers.TryAddWithoutValidation(property.Key, property.Value);
                }
            }

            return request;
        }

        private void ReadResponse(HttpResponseMessage response)
        {
            _responseCode = (HttpStatus)(int)response.StatusCode;
            var headers = new Dictionary<string, IList<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers.Concat(response.Content.Headers))
            {
                headers[header.Key] = header.Value.ToList();
            }

            _responseHeaders = headers;
            try
            {
                using (Stream stream = response.Content.ReadAsStream())
                using (var copy = new MemoryStream())
                {
                    stream.CopyTo(copy);
                    _responseBody = copy.ToArray();
                }
            }
            catch (Exception exception) when (exception is HttpRequestException || exception is System.IO.IOException || exception is OperationCanceledException)
            {
                throw new Java.IO.IOException(exception.Message, exception);
            }
        }
    }

    /// <summary>
    /// The connection URL.OpenConnection hands out.
    /// </summary>
    internal sealed class StandInHttpURLConnection : HttpURLConnection
    {
        public StandInHttpURLConnection(URL url) : base(url)
        {
        }
    }
}
