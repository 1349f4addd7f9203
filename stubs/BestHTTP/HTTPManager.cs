// Stand-in for BestHTTP's HTTPManager: global settings, the main-thread delivery of finished requests and the count of requests
// under way (the input driver waits for them before taking the next line).
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;
using System.Threading;

namespace BestHTTP
{
    public static class HTTPManager
    {
        private static readonly ConcurrentQueue<Action> finished = new ConcurrentQueue<Action>();
        private static readonly object clientLock = new object();
        private static HttpClient client;
        private static HttpClient cookieClient;
        private static bool hooked;

        /// <summary>No response cache is kept by the stand-in; the flag is only held.</summary>
        public static bool IsCachingDisabled { get; set; }

        /// <summary>When true, cookies set by servers are kept and sent back.</summary>
        public static bool IsCookiesEnabled { get; set; } = true;

        public static TimeSpan RequestTimeout { get; set; } = TimeSpan.FromSeconds(60);

        private static int requestsUnderWay;

        // Counts the engine's resets: a request sent before a reset belongs to a program that is gone, and its answer is dropped.
        private static int world;

        /// <summary>Number of requests sent whose callbacks have not run yet.</summary>
        public static int RequestsUnderWay => Volatile.Read(ref requestsUnderWay);

        /// <summary>Number of finished requests whose callbacks have not run yet.</summary>
        public static int PendingCallbacks => finished.Count;

        /// <summary>Runs, on the calling thread, the callbacks of the requests finished so far.</summary>
        public static void OnUpdate()
        {
            while (finished.TryDequeue(out var callback))
            {
                callback();
            }
        }

        /// <summary>Delivers finished requests at the start of each frame of the engine's loop, as BestHTTP's updater does.</summary>
        internal static void HookFrameLoop()
        {
            lock (clientLock)
            {
                if (!hooked)
                {
                    hooked = true;
                    UnityEngine.Runtime.Engine.BeforeFrame += OnUpdate;
                    UnityEngine.Runtime.Engine.WorldReset += () =>
                    {
                        Interlocked.Increment(ref world);
                        while (finished.TryDequeue(out _)) { }
                        Interlocked.Exchange(ref requestsUnderWay, 0);
                    };
                    // A line of input that sent a request is done once the answer's callback has run.
                    UnityEngine.Runtime.InputDriver.AddPendingWork(() => RequestsUnderWay > 0);
                }
            }
        }

        internal static int Sent()
        {
            Interlocked.Increment(ref requestsUnderWay);
            return Volatile.Read(ref world);
        }

        internal static void Answered() => Interlocked.Decrement(ref requestsUnderWay);

        internal static void Post(int sentInWorld, Action answer)
        {
            if (sentInWorld != Volatile.Read(ref world)) return;
            // Checked again where it runs, on the main thread: a reset may come between the check above and the queueing.
            Action callback = () =>
            {
                if (sentInWorld == Volatile.Read(ref world)) answer();
            };
            // The queue that OnUpdate empties on the main thread (each frame, or a test's pump).
            finished.Enqueue(callback);
        }

        internal static HttpClient GetClient()
        {
            lock (clientLock)
            {
                if (IsCookiesEnabled)
                {
                    return cookieClient ??= Create(new HttpClientHandler { UseCookies = true, CookieContainer = new CookieContainer() });
                }

                return client ??= Create(new HttpClientHandler { UseCookies = false });
            }
        }

        private static HttpClient Create(HttpClientHandler handler)
        {
            handler.AllowAutoRedirect = true;
            return new HttpClient(handler) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        }
    }
}
