namespace Component_MusicView.Viewer
{
    /// <summary>
    /// The room of one column of a measure: a symbol Center wide with Left and Right beside it,
    /// standing for the time from DisplacementStart to DisplacementEnd (fractions of the measure).
    /// </summary>
    public class MusicViewMeasureBucket
    {
        public float Center;
        public float DisplacementEnd;
        public float DisplacementStart;
        public float Left;
        public float MinPadding;
        public float Right;

        public float Size
        {
            get { return Left + Center + Right; }
        }
    }
}
