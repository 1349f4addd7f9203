/// <summary>
/// Builds the base URLs for backend calls. The current environment picks one base per API, and each
/// base keeps only its path, while the scheme, host and port come from the STUDIO_SERVER_URL
/// setting or a built-in default.
/// </summary>
public enum EnvironmentType
{
    Production,
    Test,
    RC,
    PS,
    Development
}

public static class EnvironmentVariables
{
    /// <summary>
    /// Fixed at Production, so the switches below always take their first case.
    /// </summary>
    public static EnvironmentType currentEnvironment => EnvironmentType.Production;

    /// <summary>
    /// Setting STUDIO_SERVER_URL: where the studio's server is (default http://127.0.0.1:5080). The
    /// base addresses below keep their paths and take scheme, host and port from it.
    /// </summary>
    public static string ServerURL
    {
        get
        {
            var url = System.Environment.GetEnvironmentVariable("STUDIO_SERVER_URL");
            // An unset or empty setting falls back to the default. A trailing slash is trimmed so
            // that appending a path never doubles it: a setting ending in "/" and the path "/v1"
            // join with a single slash.
            return string.IsNullOrEmpty(url) ? "http://127.0.0.1:5080" : url.TrimEnd('/');
        }
    }

    private static string WithServerHost(string url)
    {
        // The per-environment bases carry no path, so AbsolutePath is "/", which trims to empty
        // and leaves just ServerURL. A base that cannot be parsed would make the Uri constructor
        // throw.
        return ServerURL + new System.Uri(url).AbsolutePath.TrimEnd('/');
    }

    private static readonly string Production_DalnodexURLBase = "http://api.vendor.example";
    private static readonly string Test_DalnodexURLBase = "http://api.test.vendor.example";
    private static readonly string RC_DalnodexURLBase = "http://api.rc.vendor.example";
    private static readonly string PS_DalnodexURLBase = "http://api.ps.vendor.example";
    private static readonly string Development_DalnodexURLBase = "http://api.dev.vendor.example";

    public static string DalnodexURLBase
    {
        get
        {
            switch (currentEnvironment)
            {
                case EnvironmentType.Production:
                    return WithServerHost(Production_DalnodexURLBase);
                case EnvironmentType.Test:
                    return WithServerHost(Test_DalnodexURLBase);
                case EnvironmentType.RC:
                    return WithServerHost(RC_DalnodexURLBase);
                case EnvironmentType.PS:
                    return WithServerHost(PS_DalnodexURLBase);
                case EnvironmentType.Development:
                    return WithServerHost(Development_DalnodexURLBase);
                default:
                    // Reached only for values outside the enum, such as an integer cast to
                    // EnvironmentType.
                    return "";
            }
        }
    }

    private static readonly string Production_URLBase = "https://api.studio.vendor.example";
    private static readonly string Test_URLBase = "http://api.studio.test.vendor.example";
    private static readonly string RC_URLBase = "http://api.studio.rc.vendor.example";
    private static readonly string PS_URLBase = "http://api.studio.ps.vendor.example";
    private static readonly string Development_URLBase = "http://api.studio.dev.vendor.example";

    public static string URLBase
    {
        get
        {
            switch (currentEnvironment)
            {
                case EnvironmentType.Production:
                    return WithServerHost(Production_URLBase);
                case EnvironmentType.Test:
                    return WithServerHost(Test_URLBase);
                case EnvironmentType.RC:
                    return WithServerHost(RC_URLBase);
                case EnvironmentType.PS:
                    return WithServerHost(PS_URLBase);
                case EnvironmentType.Development:
                    return WithServerHost(Development_URLBase);
                default:
                    return "";
            }
        }
    }
}
