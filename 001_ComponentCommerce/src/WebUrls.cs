/*
 * Builds every server address the studio uses by appending a path to the configured base URL,
 * grouped by the feature that calls it.
 */
namespace Component_Commerce
{
    /// <summary>
    /// Addresses of the studio server's requests, on EnvironmentVariables.URLBase. "{0}" is filled by
    /// the caller (string.Format); ContentGet and LessonDelete get "/" + id appended.
    /// </summary>
    public static class WebUrls
    {
        /// <summary>
        /// Read on every access, so a change to URLBase applies to the next address built.
        /// </summary>
        private static string Base => EnvironmentVariables.URLBase;

        // producers
        public static string ProducersAuthenticatePost => Base + "/producers/authenticate";
        public static string ProducersPasswordChangePost => Base + "/producers/password/change";
        /// <summary>
        /// With string.Format(UsersGet, "42") the address ends in "/users/42". An address with
        /// "{0}" that isn't formatted sends the braces as they are.
        /// </summary>
        public static string ProducersPasswordForgotGet => Base + "/producers/password/forgot/{0}";
        public static string ProducersDelete => Base + "/producers/{0}";
        public static string UsersGet => Base + "/users/{0}";
        /// <summary>
        /// SaveUser and UsersGet share the "/users" path, and SaveUser has no placeholder.
        /// </summary>
        public static string SaveUser => Base + "/users";

        // registrations
        public static string RegistrationsAddPost => Base + "/registrations";
        public static string RegistrationsCheckGet => Base + "/registrations/{0}";

        // buyer requests
        public static string RequestsGet => Base + "/requests";
        public static string RequestsAcceptPost => Base + "/requests/accept";

        // contents
        public static string ContentsAdd => Base + "/contents/add";
        public static string ContentsGet => Base + "/contents/state/{0}";
        public static string ContentGet => Base + "/contents/get";
        public static string ChangeContentStatus => Base + "/contents/status";
        /// <summary>
        /// Submitting and publishing content use separate addresses under "/contents".
        /// </summary>
        public static string AproveSubmit => Base + "/contents/submit";
        public static string AprovePublished => Base + "/contents/publish";
        public static string ContentsUploadPost => Base + "/contents/upload";
        /// <summary>
        /// CheckContentRemoval takes a value in "{0}", unlike ContentsDelete, which has no
        /// placeholder.
        /// </summary>
        public static string CheckContentRemoval => Base + "/contents/removal/{0}";
        public static string ContentsDelete => Base + "/contents/delete";
        public static string LessonDelete => Base + "/lessons/delete";

        // albums and their tracks
        public static string Albums => Base + "/albums";
        public static string AlbumsGet => Base + "/albums/{0}";
        /// <summary>
        /// AlbumsGet and AlbumsDelete build the same address.
        /// </summary>
        public static string AlbumsDelete => Base + "/albums/{0}";
        public static string PublishAlbums => Base + "/albums/publish";
        public static string Tracks => Base + "/tracks";
        public static string ReorderTracks => Base + "/tracks/reorder";
        /// <summary>
        /// The tracks of one album are fetched by putting a value for the album in place of "{0}".
        /// </summary>
        public static string TracksGetAll => Base + "/tracks/album/{0}";

        // teachers' classes: the tree (GET), a new node (POST), a node's values (PUT), a node removed (DELETE)
        public static string Classes => Base + "/classes";

        // terms, notifications, stats, help
        public static string TermsGet => Base + "/terms";
        public static string TermsAcceptPost => Base + "/terms/accept";
        /// <summary>
        /// Notifications and stats are fetched with a value in "{0}", while marking notifications
        /// read has no placeholder.
        /// </summary>
        public static string NotificationsGet => Base + "/notifications/{0}";
        public static string NotificationsReadPost => Base + "/notifications/read";
        public static string StatsGet => Base + "/stats/{0}";
        public static string HelpGet => Base + "/help";
    }
}
