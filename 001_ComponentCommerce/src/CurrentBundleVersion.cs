/// <summary>
/// Holds the bundle's version string in full and simple forms.
/// </summary>
public static class CurrentBundleVersion
{
    public static readonly string version = "1.3.0";
    public static readonly string simpleVersion = "1.3.0";
}
