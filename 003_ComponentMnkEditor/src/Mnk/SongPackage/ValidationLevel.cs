namespace Mnk.SongPackage {
    /// <summary>
    /// How much a finding matters: any Error makes the package invalid, a Warning does not.
    /// </summary>
    public enum ValidationLevel {
        Warning,
        Error
    }
}
