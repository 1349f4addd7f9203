namespace Component_MusicView.Viewer
{
    /// <summary>
    /// Note names shown under the score. The values are the settings' button indices (Indian,
    /// Western, None), which the player casts to this type.
    /// </summary>
    public enum ScoreNoteNameMode
    {
        Indian = 0,
        Western = 1,
        None = 2
    }
}
