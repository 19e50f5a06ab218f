/*
 * Shows a topmost, full-screen snapshot of the primary screen. The constructor builds the XAML UI,
 * and Init sizes the window to the primary screen in WPF units. It then captures the desktop into
 * bit, shows it in backImg and gives screenDraw a reference to this window. Escape closes the
 * window, and closing restores App.MainWindow to its normal state.
 */
namespace GaltaVex.Views{
using System;
using System.Windows;
using System.Windows.Input;
using System.Runtime.CompilerServices;
using System.Drawing;

/// <summary>
/// ScreenCapturerWindow.xaml 的交互逻辑
/// </summary>
public partial class ScreenCapturerWindow : System.Windows.Window, IDisposable
{	internal System.Drawing.Rectangle rectangle;
    internal System.Drawing.Bitmap cutBit;
    /// <summary>
    /// Desktop snapshot in device pixels, sized from the current display mode.
    /// </summary>
    internal System.Drawing.Bitmap bit;

	[MethodImpl(MethodImplOptions.NoInlining)]
    public ScreenCapturerWindow()
    {	InitializeComponent();
        // Init must follow InitializeComponent because it uses backImg and screenDraw, which the
        // XAML creates.
        Init();
        this.KeyDown += new System.Windows.Input.KeyEventHandler(ScreenCapturerWindow_KeyDown);
        this.Closing += new System.ComponentModel.CancelEventHandler(ScreenCapturerWindow_Closing);
    }
	[MethodImpl(MethodImplOptions.NoInlining)]
    private void ScreenCapturerWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {App.MainWindow.WindowState = System.Windows.WindowState.Normal; }
	[MethodImpl(MethodImplOptions.NoInlining)]
    private void ScreenCapturerWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {bool isEsc;
        // Other keys are ignored.
        isEsc = e.Key == Key.Escape;
        if(isEsc)
            {this.Close();
            }}
	[MethodImpl(MethodImplOptions.NoInlining)]
    private void Init()
    {this.Topmost = true;
        this.ShowInTaskbar = false;
        this.Width = System.Windows.SystemParameters.PrimaryScreenWidth;
        this.Height = System.Windows.SystemParameters.PrimaryScreenHeight;
        this.Left =0;
        this.Top =0;
        // Casting truncates fractional WPF sizes, so a width of 1536.6 becomes 1536.
        rectangle = new System.Drawing.Rectangle(0, 0,(int) this.Width, (int) this.Height);
        GetDestopImage();
        // Runs after the snapshot is in place.
        screenDraw.screen = this;
    }
	[MethodImpl(MethodImplOptions.NoInlining)]
    internal void GetDestopImage()
    {var size = GetPrimaryScreenBounds();
        bit = new System.Drawing.Bitmap(size.Width, size.Height);
        using(Graphics g = Graphics.FromImage(bit))
        {g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
            // Copies the region from the screen origin, the primary screen's top-left corner.
            g.CopyFromScreen(0, 0, 0, 0, size);
        }
        // Sizing the image to WPF units stretches the pixel bitmap to fill the window.
        this.backImg.Width = SystemParameters.PrimaryScreenWidth;
        this.backImg.Height = SystemParameters.PrimaryScreenHeight;
        this.backImg.Source = (bit as System.Drawing.Image).GetImageSource();
    }
	[MethodImpl(MethodImplOptions.NoInlining)]
    internal System.Drawing.Size GetPrimaryScreenBounds()
    {try
        {var dm = ScreenResolution.GetCurrentResolution();
            return new System.Drawing.Size(dm.dmPelsWidth, dm.dmPelsHeight);
        }catch
        {return new System.Drawing.Size(1920, 1080);
        }}
	[MethodImpl(MethodImplOptions.NoInlining)]
    public void Dispose()
    {}
}

}
