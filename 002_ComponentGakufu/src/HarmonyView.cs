/*
 * Shows a harmony symbol as text in the font's harmony font at 0.55 scale, padded with four spaces
 * on each side and tagged with its staff index and an optional colour.
 */
using Component_Vector;
using UnityEngine;

namespace Component_Gakufu
{
	public class HarmonyView : VectorText
	{
		private const string Padding = "    ";
		public readonly int StaffIndex;

		public HarmonyView(MusicFont musicFont, string text, int staffIndex, Color? color) : base(musicFont.HarmonyFont, Padding + text + Padding, 0.55f)
		{
			this.StaffIndex = staffIndex;
			this.Color = color;
		}
	}
}
