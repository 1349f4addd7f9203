namespace Mnk.SongPackage {
    /// <summary>
    /// One finding of the validator: what it is about (Title) and what to do (Content).
    /// </summary>
    public class SongPackageValidationResult {
        public SongPackageValidationResult(ValidationLevel level, string title, string content) {
            Level = level;
            Title = title;
            Content = content;
        }

        public string Content { get; private set; }

        public ValidationLevel Level { get; private set; }

        public string Title { get; private set; }
    }
}
