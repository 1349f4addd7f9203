// Stand-in for BestHTTP's HTTPRequest: one request with headers and form fields, sent with HttpClient.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);

    /// <summary>
    /// This stub has only these five states, unlike BestHTTP, whose enum also has Queued, Aborted
    /// and ConnectionTimedOut. Here a sent request goes from Processing straight to Finished, Error
    /// or TimedOut.
    /// </summary>
    public enum HTTPRequestStates
    {
        Initial,
        Processing,
        Finished,
        Error,
        TimedOut
    }

    /// <summary>
    /// This stub has no Abort method, unlike BestHTTP's HTTPRequest, so a request here can only end
    /// by finishing, failing or timing out.
    /// </summary>
    public class HTTPRequest
    {
        private readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        private readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            Callback = callback;
        }

        public Uri Uri { get; }

        public HTTPMethods MethodType { get; set; }

        public OnRequestFinishedDelegate Callback { get; set; }

        public HTTPResponse Response { get; private set; }

        public HTTPRequestStates State { get; private set; }

        /// <summary>What went wrong when no response came (Response is then null).</summary>
        public Exception Exception { get; private set; }

        /// <summary>A raw body; when set, the form fields are not sent.</summary>
        public byte[] RawData { get; set; }

        public TimeSpan Timeout { get; set; } = HTTPManager.RequestTimeout;

        public void AddHeader(string name, string value)
        {
            headers.Add(new KeyValuePair<string, string>(name, value));
        }

        /// <summary>Adds a form field; the fields go in the body, url-encoded.</summary>
        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty));
        }

        /// <summary>
        /// Starts the request on a worker; the callback runs later on the main thread
        /// (HTTPManager.OnUpdate), with a null response when the server could not be reached.
        /// </summary>
        public HTTPRequest Send()
        {
            State = HTTPRequestStates.Processing;
            HTTPManager.HookFrameLoop();
            var message = BuildMessage();
            var client = HTTPManager.GetClient();
            var world = HTTPManager.Sent();
            Task.Run(async () =>
            {
                using var cancel = new CancellationTokenSource(Timeout);
                try
                {
                    using var answer = await client.SendAsync(message, cancel.Token).ConfigureAwait(false);
                    var body = await answer.Content.ReadAsByteArrayAsync(cancel.Token).ConfigureAwait(false);
                    var responseHeaders = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                    foreach (var header in answer.Headers.Concat(answer.Content.Headers))
                    {
                        responseHeaders[header.Key] = header.Value.ToList();
                    }

                    Response = new HTTPResponse((int)answer.StatusCode, answer.ReasonPhrase, body, responseHeaders);
                    State = HTTPRequestStates.Finished;
                }
                catch (OperationCanceledException exception)
                {
                    Exception = exception;
                    State = HTTPRequestStates.TimedOut;
                }
                catch (Exception exception)
                {
                    Exception = exception;
                    State = HTTPRequestStates.Error;
                }
                finally
                {
                    message.Dispose();
                }

                HTTPManager.Post(world, () =>
                {
                    try
                    {
                        Callback?.Invoke(this, Response);
                    }
                    catch (Exception exception)
                    {
                        // As on Unity's main thread: the exception is logged and the program goes on.
                        UnityEngine.Debug.LogException(exception);
                    }
                    finally
                    {
                        HTTPManager.Answered();
                    }
                });
            });

            return this;
        }

        private HttpRequestMessage BuildMessage()
        {
            var message = new HttpRequestMessage(ToHttpMethod(MethodType), Uri);
            if (RawData != null)
            {
                message.Content = new ByteArrayContent(RawData);
            }
            else if (fields.Count > 0)
            {
                message.Content = new FormUrlEncodedContent(fields);
            }

            foreach (var header in headers)
            {
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                {
                    message.Content ??= new ByteArrayContent(Array.Empty<byte>());
                    message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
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
    }
}
