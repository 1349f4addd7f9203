// Stand-in for the studio's web server: the HTTP routes (ASP.NET minimal API) over StudioStore.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace StudioServer
{
    /// <summary>The form fields of a request; a missing field reads as "".</summary>
    public sealed class Form
    {
        private readonly Dictionary<string, string> values;

        public Form(Dictionary<string, string> values)
        {
            this.values = values;
        }

        public string this[string key] => values.TryGetValue(key, out var value) && value != null ? value : "";

        public bool Has(string key) => values.ContainsKey(key);

        public IEnumerable<string> Keys => values.Keys;
    }

    /// <summary>A running server: its address and data.</summary>
    public sealed class StudioServerHost : IAsyncDisposable
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";

        private readonly WebApplication app;

        private StudioServerHost(WebApplication app, StudioStore store)
        {
            this.app = app;
            Store = store;
        }

        public StudioStore Store { get; }

        /// <summary>The address it listens on, e.g. http://127.0.0.1:5080 (port 0 in the url picks a free one).</summary>
        public string Address => app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();

        public static StudioServerHost Start(string url, StudioStore store = null)
        {
            store ??= StudioStore.CreateSeeded();
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = 512L * 1024 * 1024);
            builder.Services.Configure<FormOptions>(o =>
            {
                o.ValueLengthLimit = int.MaxValue;
                o.MultipartBodyLengthLimit = long.MaxValue;
            });
            var app = builder.Build();
            Map(app, store);
            app.StartAsync().GetAwaiter().GetResult();
            return new StudioServerHost(app, store);
        }

        public void WaitForShutdown() => app.WaitForShutdown();

        public async ValueTask DisposeAsync()
        {
            await app.StopAsync();
            await app.DisposeAsync();
        }

        private delegate Reply Handler(Account caller, Form form, HttpContext context);

        private static void Map(WebApplication app, StudioStore store)
        {
            // Answers without a producer (no Personal-Token needed).
            void Open(string method, string path, Func<Form, HttpContext, Reply> handler) =>
                app.MapMethods(path, new[] { method }, (HttpContext context) => Answer(store, context, false, (_, form, c) => handler(form, c)));

            // Answers for the producer whose Personal-Token the request carries.
            void User(string method, string path, Handler handler) =>
                app.MapMethods(path, new[] { method }, (HttpContext context) => Answer(store, context, true, handler));

            string R(HttpContext c, string name) => (string)c.Request.RouteValues[name];
            string Address(HttpContext c) => c.Request.Scheme + "://" + c.Request.Host;

            // 011's WebAPI
            Open("GET", "/genres/", (f, c) => store.NamedList(store.Genres, "genre"));
            Open("GET", "/languages/listAll", (f, c) => store.NamedList(store.Languages, "language"));
            Open("GET", "/tags/getAll", (f, c) => store.NamedList(store.Tags, "title"));

            // 001's WebApi (paths of WebUrls)
            Open("POST", "/producers/authenticate", (f, c) => store.Authenticate(f));
            Open("POST", "/producers/password/forgot/{email}", (f, c) => store.ForgotPassword(R(c, "email")));
            User("POST", "/producers/password/change", (u, f, c) => store.ChangePassword(u, f));
            User("DELETE", "/producers/{id}", (u, f, c) => store.DeleteProducer(u, R(c, "id"), f));
            User("GET", "/users/{email}", (u, f, c) => store.GetUser(u, R(c, "email")));
            User("PUT", "/users", (u, f, c) => store.SaveUser(u, f));

            Open("GET", "/registrations/{email}", (f, c) => store.CheckRegistration(R(c, "email")));
            Open("POST", "/registrations", (f, c) => store.Register(f));

            User("POST", "/requests", (u, f, c) => store.ListRequests(f));
            User("POST", "/requests/accept", (u, f, c) => store.AcceptRequest(u, f));

            User("POST", "/contents/add", (u, f, c) => store.AddContent(u, f));
            User("GET", "/contents/state/{state}", (u, f, c) => store.ListContents(u, R(c, "state")));
            User("GET", "/contents/get/{id}", (u, f, c) => store.GetContent(R(c, "id")));
            User("POST", "/contents/status", (u, f, c) => store.ChangeStatus(u, f));
            User("POST", "/contents/submit", (u, f, c) => store.ApproveSubmit(u, f));
            User("PUT", "/contents/publish", (u, f, c) => store.Publish(u, f));
            User("POST", "/contents/upload", (u, f, c) => store.Upload(u, f));
            User("GET", "/contents/removal/{id}", (u, f, c) => store.CheckRemoval(u, R(c, "id")));
            User("PUT", "/contents/delete", (u, f, c) => store.DeleteContent(u, f["id"], false));
            User("POST", "/lessons/delete/{id}", (u, f, c) => store.DeleteContent(u, R(c, "id"), true));

            User("GET", "/albums", (u, f, c) => store.ListAlbums(u));
            User("POST", "/albums", (u, f, c) => store.SaveAlbum(u, f, false, Address(c)));
            User("PUT", "/albums", (u, f, c) => store.SaveAlbum(u, f, true, Address(c)));
            User("DELETE", "/albums/{id}", (u, f, c) => store.DeleteAlbum(u, R(c, "id")));
            User("POST", "/albums/publish", (u, f, c) => store.PublishAlbum(u, f));

            User("POST", "/tracks", (u, f, c) => store.AddTracks(u, f));
            User("PUT", "/tracks", (u, f, c) => store.UpdateTrack(u, f));
            User("DELETE", "/tracks", (u, f, c) => store.DeleteTrack(u, f));
            User("POST", "/tracks/reorder", (u, f, c) => store.ReorderTrack(u, f));
            User("GET", "/tracks/album/{id}", (u, f, c) => store.ListTracks(u, R(c, "id")));

            User("GET", "/classes", (u, f, c) => store.ListClasses(u));
            User("POST", "/classes", (u, f, c) => store.AddClassNode(u, f));
            User("PUT", "/classes", (u, f, c) => store.UpdateClassNode(u, f));
            User("DELETE", "/classes", (u, f, c) => store.DeleteClassNode(u, f));

            User("POST", "/terms/accept", (u, f, c) => store.AcceptTerms(u, f));
            Open("GET", "/terms", (f, c) => store.Terms());
            Open("GET", "/help", (f, c) => store.Help());
            User("GET", "/stats/{email}", (u, f, c) => store.Stats(u, R(c, "email")));

            User("POST", "/notifications/read", (u, f, c) => store.ReadNotification(u, f));
            User("POST", "/notifications/{email}", (u, f, c) => store.ListNotifications(u, R(c, "email"), f));

            // Package files named by a content's dorderia_file ("../files/<id>.mnk").
            app.MapGet("/files/{id}.mnk", (HttpContext context) =>
            {
                var bytes = store.File((string)context.Request.RouteValues["id"]);
                return bytes == null ? Results.NotFound() : Results.Bytes(bytes, "application/octet-stream");
            });

            // Album covers, at the address an album's coverURI answers.
            app.MapGet("/covers/{id}.jpg", (HttpContext context) =>
            {
                var bytes = store.Cover((string)context.Request.RouteValues["id"]);
                return bytes == null ? Results.NotFound() : Results.Bytes(bytes, "image/jpeg");
            });
        }

        private static async Task Answer(StudioStore store, HttpContext context, bool needsUser, Handler handler)
        {
            var values = new Dictionary<string, string>();
            if (context.Request.HasFormContentType)
            {
                var form = await context.Request.ReadFormAsync();
                foreach (var pair in form)
                {
                    values[pair.Key] = pair.Value.ToString();
                }
            }

            Reply reply;
            Account caller = null;
            if (!store.IsSigned(context.Request.Headers["X-Authorization"]))
            {
                reply = Reply.Error(Codes.InvalidProducer);
            }
            else if (needsUser && (caller = store.ByToken(context.Request.Headers["Personal-Token"])) == null)
            {
                reply = Reply.Error(Codes.InvalidProducer);
            }
            else
            {
                reply = handler(caller, new Form(values), context);
            }

            context.Response.ContentType = "application/json; charset=utf-8";
            await context.Response.WriteAsync(store.Serialize(reply));
        }
    }
}
