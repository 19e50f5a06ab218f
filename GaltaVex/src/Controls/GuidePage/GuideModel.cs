/*
 * Pairs a WPF FrameworkElement with a text string in a plain holder; both properties read and
 * write their backing fields directly, with no validation or change notification.
 */
using System.Runtime.CompilerServices;
using System.Windows;

namespace GaltaVex.Controls.GuidePage
{
	internal class GuideModel
	{
		private FrameworkElement element;

		private string content;

		public FrameworkElement Element
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return element;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				element = value;
			}
		}

		public string Content
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return content;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				content = value;
			}
		}
	}
}
