using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace GaltaVex.Controls.Disk;

/// <summary>
/// Adds a DrawingContext extension that draws text in one fixed typeface.
/// </summary>
public static class ExpandMethod
{
	private const string FontFamilyName = "FONT_FAMILY_NAME";

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static void DrawString(this DrawingContext g, string textToFormat, double emSize, Brush foreground, Point origin)
	{
		// FormattedText rejects a null string, so null becomes empty text, which draws nothing.
		if (textToFormat == null)
		{
			textToFormat = "";
		}
		// Text is laid out with the current UI culture, left to right, at the given size and
		// brush.
		FormattedText formattedText = new FormattedText(textToFormat, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface(FontFamilyName), emSize, foreground);
		formattedText.Trimming = TextTrimming.None;
		g.DrawText(formattedText, origin);
	}
}
