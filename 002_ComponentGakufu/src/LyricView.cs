/*
 * Shows one lyric syllable as text in the font's lyric font at 0.45 scale, padded with four spaces
 * on each side and linked to the note view it belongs to.
 */
namespace Component_Gakufu
{
    using Component_Vector;
    using UnityEngine;

    public class LyricView : VectorText
	{
		private const string Padding = "    ";

		public readonly NoteView NoteView;

		public LyricView(MusicFont musicFont, string text, NoteView noteView, Color? color = null) : base(musicFont.LyricFont, Padding + text + Padding, 0.45f)
		{
			this.NoteView = noteView;
			this.Color = color;
		}

		/// <summary>
		/// These three properties are not set by the constructor and are filled in by callers
		/// afterwards.
		/// </summary>
		public int LaneIndex { get; set; }

		public float? OverrideY { get; set; }

		public StaffData Staff { get; set; }
	}
}
