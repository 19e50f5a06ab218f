using System.Drawing;
using System.Windows.Forms;

namespace GaltaVex.ScreenCapturers.Internals
{
	internal static class RegionHelper
	{
		/// <summary>
		/// Replaces the control's clip region with one built from rect's path; a non-Control
		/// argument makes the cast null and throws NullReferenceException.
		/// </summary>
		public static void CreateRegion(object control, Rectangle rect)
		{
			using (var hrgn = GraphicsPathHelper.CreatePath(rect, 8, RoundStyle.All, false))
			{
				var oldRegion = (control as Control).Region;

				var found = oldRegion != null;

				// Disposes the previous region before replacing it, so its resources are freed
				// now.
				if (found)
				{
					oldRegion.Dispose();
				}

				(control as Control).Region = new Region(hrgn);
			}
		}
	}
}
