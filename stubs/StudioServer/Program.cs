// Stand-in for the studio's web server: the command-line start (address from STUDIO_SERVER_URL).
using System;

namespace StudioServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var url = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("STUDIO_SERVER_URL");
            if (string.IsNullOrEmpty(url))
            {
                url = StudioServerHost.DefaultUrl;
            }

            var host = StudioServerHost.Start(url);
            Console.WriteLine("Studio server stand-in listening on " + host.Address + " (Ctrl+C stops it)");
            host.WaitForShutdown();
        }
    }
}
