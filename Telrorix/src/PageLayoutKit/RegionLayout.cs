/*
 * Holds a fixed layout description (an enabled flag, integer width and height, and float
 * rectangles), set once by the constructor and read back through getter methods.
 */
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

namespace PageLayoutKit
{
    internal class RegionLayout
    {
        /// <summary>
        /// Never hides these fields from debugger variable windows.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool isEnabled;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int width;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int height;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly RectangleF[] regions;

        internal RegionLayout
        (
            bool isEnabled,
            int width,
            int height,
            RectangleF[] regions
        )
        {
            this.isEnabled = isEnabled;
            this.width = width;
            this.height = height;
            // The caller's array is kept as is, not copied, so later element changes show here.
            this.regions = regions;
        }

        internal bool IsEnabled() => isEnabled;

        internal int GetWidth() => width;

        internal int GetHeight() => height;

        /// <summary>
        /// Returns the stored array itself; readonly fixes only the reference, so callers writing
        /// elements change this layout.
        /// </summary>
        internal RectangleF[] GetRegions() => regions;
    }
}
