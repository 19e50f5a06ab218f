/*
 * Displays frames passed to SetImage and shows how many arrived per second. Each SetImage call
 * converts the bitmap, increments a counter and requests a redraw. A one-second timer copies that
 * counter into the displayed value and resets it. OnRender draws the latest image stretched to the
 * control's size and, while ShowFPS is true, the count in blue text.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EvteMex;

namespace GaltaVex.Controls
{
	/// <summary>
	/// VideoPanel.xaml 的交互逻辑
	/// </summary>
	public partial class VideoPanel : UserControl
	{
		private System.Timers.Timer timer;

		private ImageSource imageSource;

		private volatile int fps_show = 0;

		private volatile int fps_temp;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public VideoPanel()
		{
			InitializeComponent();
			timer = new System.Timers.Timer();
			timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);
			timer.Interval = 1000.0;
			timer.Start();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// System.Timers.Timer raises Elapsed on a thread-pool thread, so both counters are
			// volatile; for example, 30 SetImage calls within one interval make OnRender show 30.
			fps_show = fps_temp;
			fps_temp = 0;
		}

		public bool ShowFPS { get; set; } = true;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetImage(System.Drawing.Bitmap img)
		{
			imageSource = (ImageSource)ExtenseMethod.Bitmap2ImageSource(img);
			fps_temp++;
			InvalidateVisual();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);
			drawingContext.DrawImage(imageSource, new Rect(0.0, 0.0, base.ActualWidth, base.ActualHeight));
			bool flag = ShowFPS;
			if (!flag)
			{
				return;
			}
			FormattedText text = GetFormattedText($"FPS：{fps_show}");
			drawingContext.DrawText(text, new System.Windows.Point(100.0, 100.0));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private FormattedText GetFormattedText(string str)
		{
			return new FormattedText(str, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface(CommonHelper.DefaultFont.Name), 14.0, new SolidColorBrush(global::System.Windows.Media.Colors.Blue));
		}
	}
}
