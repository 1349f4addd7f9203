using System.Collections.Generic;
using Component_Vector;

namespace Component_Gakufu
{
	/// <summary>
	/// Draws the brace or bracket for each staff group and widens the measure's left margin to fit
	/// the widest one.
	/// </summary>
	public static class BracesRenderer 
	{
		public static void Render(MeasureView measureView, MusicFont musicFont, PartsData staves)
		{
			var braceGroups = staves.BraceGroups;
			var abstractions = new List<VectorItem>();
			var maxGroupMargin = 0.0f;

            foreach (var brace in braceGroups)
            {
				var firstStaff = staves[brace.Offset];
				var lastStaff = staves[brace.Offset + brace.Count - 1];

				var top = firstStaff.Top;

				// Bad, but we need to differentiate tab staves to normal staff
				if (firstStaff.Lines == 1)
				{
					top -= musicFont.SpaceHeight;
				}

				var height = (lastStaff.Bottom - firstStaff.Top);

				// Bad, but we need to differentiate tab staves to normal staff
				if (firstStaff.Lines == 1)
				{
					height += musicFont.SpaceHeight;
				}

				// Bad, but we need to differentiate tab staves to normal staff
				if (lastStaff.Lines == 1)
				{
					height += musicFont.SpaceHeight;
				}

				if (brace.Type != null && brace.Type.Value != Component_MusicXml.GroupSymbolValue.none)
				{
					VectorItem item = null;
					if (brace.Type.Value == Component_MusicXml.GroupSymbolValue.brace)
					{
						item = new BraceView(musicFont, height);
					}
					else if (brace.Type.Value == Component_MusicXml.GroupSymbolValue.bracket)
					{
						item = new BracketView(musicFont, height);
					}
					else
					{
						// Group symbols other than brace and bracket draw nothing and add no
						// margin.
						continue;
					}

					item.Position.y = top;

					abstractions.Add(item);
					measureView.VectorCanvas.Add(item);

					// 4 units of padding are kept between the symbol and the staff.
					var width = item.LeftWidth + 4.0f;
					if (width > maxGroupMargin)
                    {
						maxGroupMargin = width;
                    }
				}
            }

			// Shift shape positions
            if (maxGroupMargin > 0)
            {
				measureView.AddLeftMargin(maxGroupMargin);

				foreach (var shape in abstractions)
				{
					// Symbols are drawn at x 0 first, then moved by the margin so they sit inside
					// the new left space.
					shape.Position.x += maxGroupMargin;
				}
            }
		}
	}
}
