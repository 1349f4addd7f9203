/*
 * Places barline views on a measure's vector canvas and changes the measure's padding, width and
 * margins to make room for them. Render adds a left barline only when the measure data has one. It
 * always adds a right barline, using a regular one when the data has none, then widens the measure
 * and shifts the next measure. ConvertToSystemStart swaps any existing left barline for a
 * system-start one. When that barline is a dotted heavy-light one and the measure has a header, it
 * also adds a regular barline and moves the repeat barline past the header.
 */
using UnityEngine;
using Component_MusicXml;

namespace Component_Gakufu
{
	public static class BarlinesRenderer
	{
		public static void ConvertToSystemStart(MeasureView measureView, MusicFont musicFont, PartsData staves)
		{
			if (measureView.LeftBarline != null)
			{
				// Removes the padding the previous left barline added, so the replacement's width
				// is not counted on top of it.
				measureView.AddLeftPadding(-measureView.LeftBarline.Size.x);
				measureView.VectorCanvas.Remove(measureView.LeftBarline);
				measureView.LeftBarline = null;
			}

			var barline1 = measureView.MeasureData.Barlines.Left;
			BarlineView barlineView1 = null;
			
			if (barline1 != null)
			{
				barlineView1 = new BarlineView(musicFont, barline1.BarStyle ?? BarStyle.regular, barline1.Repeat, staves, isSystemStart:true);
			}
			else
			{
				barlineView1 = new BarlineView(musicFont, BarStyle.regular, null, staves, isSystemStart:true);
			}
			
			barlineView1.Position = new Vector2(measureView.leftMargin - barlineView1.OffsetLeft, 0);
			measureView.VectorCanvas.Add(barlineView1);

			measureView.AddLeftPadding(barlineView1.Size.x);
			measureView.LeftBarline = barlineView1;
			
			if (barlineView1.BarStyle == BarStyle.heavy_light && barlineView1.HasDots)
			{
				if (measureView.Header != null)
				{
					var spaceHeight = musicFont.SpaceHeight;
					measureView.AddLeftPadding(spaceHeight);
					measureView.Header.Position.x -= spaceHeight;

					var otherBarlineView = new BarlineView(musicFont, BarStyle.regular, null, staves, isSystemStart:true);
					otherBarlineView.Position = new Vector2(measureView.leftMargin - otherBarlineView.OffsetLeft, 0);
					measureView.VectorCanvas.Add(otherBarlineView);
					
					// Moves the repeat barline right past the header while the header moves left.
					// With header width 3, barline width 1 and SpaceHeight 0.25, the barline
					// shifts 4.25 and the header ends 1.25 left of where it began. The regular
					// barline added above stays at the margin.
					barlineView1.Position.x += measureView.Header.Size.x + barlineView1.Size.x + spaceHeight;
					measureView.Header.Position.x -= barlineView1.Size.x;
				}
			}
		}

		public static void Render(MeasureView measureView, MusicFont musicFont, PartsData staves, bool isSystemStart)
		{
			{
				var barline = measureView.MeasureData.Barlines.Left;

				if (barline != null)
				{
					var barlineView = new BarlineView(musicFont, barline.BarStyle ?? BarStyle.regular, barline.Repeat, staves, isSystemStart);
					barlineView.Position = new Vector2(measureView.leftMargin - barlineView.OffsetLeft, 0);
					measureView.VectorCanvas.Add(barlineView);

					measureView.AddLeftPadding(barlineView.Size.x);
					measureView.LeftBarline = barlineView;
				}
			}

			{
				BarlineView barlineView = null;
				var barline = measureView.MeasureData.Barlines.Right;

				if (barline != null)
				{
					barlineView = new BarlineView(musicFont, barline.BarStyle ?? BarStyle.regular, barline.Repeat, staves, isSystemStart:false);
				}
				else
				{
					barlineView = new BarlineView(musicFont, BarStyle.regular, null, staves, isSystemStart:false);
				}

				measureView.RightBarline = barlineView;
				// Positioned from the width before this barline is counted, so it follows all
				// existing content. Width and rightMargin then grow by its size.
				barlineView.Position = new Vector2(measureView.Width + barlineView.OffsetRight, 0);
				measureView.VectorCanvas.Add(barlineView);

				var leftMargin = barlineView.Size.x;
				measureView.Width += leftMargin;
				measureView.rightMargin += leftMargin;

				if (measureView.NextMeasureView != null)
				{
					// The next measure is shifted by the negated width just added to this one.
					measureView.NextMeasureView.MoveBeforeMeasureGroup(-leftMargin);
				}
			}
		}
	}
}
