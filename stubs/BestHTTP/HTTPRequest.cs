// Stand-in for the BestHTTP library's HTTPRequest/HTTPResponse: a form-field request sent with
// System.Net.Http on a background task; the request is an IEnumerator that a coroutine can wait on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
    public enum HTTPMethods
    {
        Get,
        Head,
        Post,
        Put,
        Delete,
        Patch
    }

    public enum HTTPRequestStates
    {
        Initial,
        Queued,
        Processing,
        Finished,
        Error,
        Aborted,
        ConnectionTimedOut,
        TimedOut
    }

    public sealed class HTTPResponse
    {
        public int StatusCode { get; internal set; }
        public byte[] Data { get; internal set; }

        public bool IsSuccess
        {
            get { return StatusCode >= 200 && StatusCode < 300; }
        }

        public string DataAsText
        {
            get { return Data == null ? null : Encoding.UTF8.GetString(Data); }
        }
    }

    public sealed class HTTPRequest : IEnumerator
    {
        private static readonly HttpRequestOptionsKey<TimeSpan> ConnectTimeoutKey = new HttpRequestOptionsKey<TimeSpan>("ConnectTimeout");
        private static readonly HttpClient Client = CreateClient();

        private readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();
        private readonly Dictionary<string, string> m_headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private volatile HTTPRequestStates m_state = HTTPRequestStates.Initial;

        public HTTPRequest(Uri uri, HTTPMethods method)
        {
            Uri = uri;
            MethodType = method;
            ConnectTimeout = TimeSpan.FromSeconds(20);
            Timeout = TimeSpan.FromSeconds(60);
        }

        public Uri Uri { get; private set; }
        public HTTPMethods MethodType { get; private set; }
        public TimeSpan ConnectTimeout { get; set; }
        public TimeSpan Timeout { get; set; }
        public HTTPResponse Response { get; private set; }
        public Exception Exception { get; private set; }

        public HTTPRequestStates State
        {
            get { return m_state; }
        }

        public bool IsDone
        {
            get { return m_state >= HTTPRequestStates.Finished; }
        }

        public void AddField(string fieldName, string value)
        {
            m_fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty));
        }

        public void SetHeader(string name, string value)
        {
            m_headers[name] = value;
        }

        public HTTPRequest Send()
        {
            if (m_state != HTTPRequestStates.Initial)
            {
                throw new InvalidOperationException("A request can be sent only once.");
            }
            m_state = HTTPRequestStates.Queued;
            m_task = Task.Run(Run);
            return this;
        }

        private Task m_task;

        // IEnumerator: a coroutine that yields this request resumes once the request has ended. The
        // stand-in's frame loop runs faster than the clock, so a step waits for the answer: the
        // request takes one frame of game time.
        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            if (m_task != null)
            {
                m_task.Wait();
            }
            return !IsDone;
        }

        public void Reset()
        {
        }

        private async Task Run()
        {
            m_state = HTTPRequestStates.Processing;
            // Here the Timeout starts before connecting, so time spent connecting counts against
            // it; in BestHTTP it counts only once the connection is established.
            using (CancellationTokenSource cts = new CancellationTokenSource(Timeout))
            {
                try
                {
                    using (HttpRequestMessage message = BuildMessage())
                    using (HttpResponseMessage reply = await Client.SendAsync(message, cts.Token).ConfigureAwait(false))
                    {
                        byte[] data = await reply.Content.ReadAsByteArrayAsync(cts.Token).ConfigureAwait(false);
                        Response = new HTTPResponse { StatusCode = (int)reply.StatusCode, Data = data };
                        m_state = HTTPRequestStates.Finished;
                    }
                }
                catch (Exception e)
                {
                    Exception = e;
                    if (FindInner<ConnectTimeoutException>(e))
                    {
                        m_state = HTTPRequestStates.ConnectionTimedOut;
                    }
                    else if (cts.IsCancellationRequested)
                    {
                        m_state = HTTPRequestStates.TimedOut;
                    }
                    else
                    {
                        m_state = HTTPRequestStates.Error;
                    }
                }
            }
        }

        private HttpRequestMessage BuildMessage()
        {
            HttpRequestMessage message = new HttpRequestMessage(ToHttpMethod(MethodType), Uri);
            message.Options.Set(ConnectTimeoutKey, ConnectTimeout);
            if (m_fields.Count > 0 && MethodType != HTTPMethods.Get && MethodType != HTTPMethods.Head)
            {
                message.Content = new FormUrlEncodedContent(m_fields);
            }
            foreach (KeyValuePair<string, string> header in m_headers)
            {
                // The body is always form-encoded, so a Content-Type set by the caller is not applied to it.
                if (header.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                message.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }
            return message;
        }

        private static HttpMethod ToHttpMethod(HTTPMethods method)
        {
            switch (method)
            {
                case HTTPMethods.Head: return HttpMethod.Head;
                case HTTPMethods.Post: return HttpMethod.Post;
                case HTTPMethods.Put: return HttpMethod.Put;
                case HTTPMethods.Delete: return HttpMethod.Delete;
                case HTTPMethods.Patch: return HttpMethod.Patch;
                default: return HttpMethod.Get;
            }
        }

        private static bool FindInner<T>(Exception e) where T : Exception
        {
            for (Exception x = e; x != null; x = x.InnerException)
            {
                if (x is T)
                {
                    return true;
                }
            }
            return false;
        }

        private static HttpClient CreateClient()
        {
            // Requests go straight to the server: a proxy from the environment is not used.
            SocketsHttpHandler handler = new SocketsHttpHandler { UseProxy = false };
            handler.ConnectCallback = async (context, token) =>
            {
                TimeSpan limit;
                if (!context.InitialRequestMessage.Options.TryGetValue(ConnectTimeoutKey, out limit))
                {
                    limit = TimeSpan.FromSeconds(20);
                }
                Socket socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
                using (CancellationTokenSource connectCts = CancellationTokenSource.CreateLinkedTokenSource(token))
                {
                    connectCts.CancelAfter(limit);
                    try
                    {
                        await socket.ConnectAsync(context.DnsEndPoint, connectCts.Token).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException) when (!token.IsCancellationRequested)
                    {
                        socket.Dispose();
                        throw new ConnectTimeoutException();
                    }
                    catch
                    {
                        socket.Dispose();
                        throw;
                    }
                }
                return new NetworkStream(socket, true);
            };
            return new HttpClient(handler) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        }

        private sealed class ConnectTimeoutException : Exception
        {
            public ConnectTimeoutException() : base("Could not connect within the connect timeout.")
            {
            }
        }
    }
}
