public static class VersionHelper
{
    public static string GetVersionNumber()
    {
        return CurrentBundleVersion.simpleVersion;
    }

    public static string GetSimplifiedVersionNumber(string version)
    {
        return ChangeToThreeNumberedVersion(version);
    }

    public static string ChangeToThreeNumberedVersion(string version)
    {
        string[] versionNumberParts = version.Split('.');
        if (versionNumberParts.Length > 3)
            version = string.Join(".", versionNumberParts, 0, 3);
        else if (versionNumberParts.Length < 3)
        {
            // The array length stays fixed while the string grows, so "2.1" (two parts) gets
            // exactly one ".0".
            for (int i = 0; i < 3 - versionNumberParts.Length; i++)
            {
                version += ".0";
            }
        }

        return version;
    }
}
