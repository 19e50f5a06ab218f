/*
 * Converts images between encoded byte arrays, GDI+ Bitmaps and WPF ImageSources, and computes
 * scaled-down sizes. A WPF source becomes a Bitmap in three steps: allocate a 32-bit Bitmap of the
 * same pixel size, lock its buffer, and copy the source pixels straight into it. The byte
 * conversion then re-encodes that Bitmap as PNG. The BitmapSource conversion hands the Bitmap back
 * to WPF through a GDI bitmap handle. GetBitmapMaxSize is pure arithmetic and shares no state with
 * the other methods.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Runtime.CompilerServices;

namespace GaltaVex.Helpers
{
    public class BitmapHelper
    {
        /// <summary>
        /// Frees the GDI handle returned by Bitmap.GetHbitmap, which the garbage collector does not
        /// release.
        /// </summary>
        [DllImport("gdi32")]
        private static extern int DeleteObject(IntPtr o);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Bitmap Convert(byte[] bytes)
        {
            // Null or empty input yields null rather than a Bitmap, so callers must check the
            // result.
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }
            // The stream is not disposed, because a GDI+ Bitmap built from a stream needs that
            // stream open for the Bitmap's lifetime.
            MemoryStream memoryStream = new MemoryStream(bytes);
            Bitmap bitmap = new Bitmap(memoryStream);
            return bitmap;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] ImageSource2Byte(System.Windows.Media.ImageSource imageSource)
        {
            // The cast throws InvalidCastException for any ImageSource that is not a BitmapSource.
            BitmapSource bitmapSource = (BitmapSource)imageSource;
            Bitmap bitmap = new Bitmap(bitmapSource.PixelWidth, bitmapSource.PixelHeight, PixelFormat.Format32bppPArgb);
            BitmapData bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(Point.Empty, bitmap.Size), ImageLockMode.WriteOnly, PixelFormat.Format32bppPArgb);
            // Int32Rect.Empty copies the whole source, and the buffer size passed is rows times
            // the locked stride, so the Bitmap's row padding is respected.
            bitmapSource.CopyPixels(System.Windows.Int32Rect.Empty, bitmapData.Scan0, bitmapData.Height * bitmapData.Stride, bitmapData.Stride);
            bitmap.UnlockBits(bitmapData);
            // Reuses the PNG encoding, so the bytes returned are an encoded image, not raw pixels.
            return Bitmap2Byte(bitmap);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Bitmap ImageSource2Bitmap(System.Windows.Media.ImageSource imageSource)
        {
            BitmapSource bitmapSource = (BitmapSource)imageSource;
            Bitmap bitmap = new Bitmap(bitmapSource.PixelWidth, bitmapSource.PixelHeight, PixelFormat.Format32bppPArgb);
            BitmapData bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(Point.Empty, bitmap.Size), ImageLockMode.WriteOnly, PixelFormat.Format32bppPArgb);
            bitmapSource.CopyPixels(System.Windows.Int32Rect.Empty, bitmapData.Scan0, bitmapData.Height * bitmapData.Stride, bitmapData.Stride);
            bitmap.UnlockBits(bitmapData);
            return bitmap;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Bitmap ImageSource2Bitmap2Rgb(System.Windows.Media.ImageSource imageSource)
        {
            BitmapSource bitmapSource = (BitmapSource)imageSource;
            Bitmap bitmap = new Bitmap(bitmapSource.PixelWidth, bitmapSource.PixelHeight, PixelFormat.Format32bppRgb);
            BitmapData bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(Point.Empty, bitmap.Size), ImageLockMode.WriteOnly, PixelFormat.Format32bppPArgb);
            bitmapSource.CopyPixels(System.Windows.Int32Rect.Empty, bitmapData.Scan0, bitmapData.Height * bitmapData.Stride, bitmapData.Stride);
            bitmap.UnlockBits(bitmapData);
            return bitmap;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] Bitmap2Byte(Bitmap bitmap)
        {
            byte[] result;
            MemoryStream memoryStream = new MemoryStream();
            try
            {
                bitmap.Save(memoryStream, ImageFormat.Png);
                result = new byte[memoryStream.Length];
                // Save leaves the position at the end of the stream, so it is rewound before the
                // encoded bytes are read back.
                memoryStream.Seek(0L, SeekOrigin.Begin);
                memoryStream.Read(result, 0, (int)memoryStream.Length);
                return result;
            }
            finally
            {
                memoryStream?.Dispose();
            }
        }

        /// <summary>
        /// 最大边缩小成不超过maxSize，如果原始边就小，直接返回原始Size
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static System.Drawing.Size GetBitmapMaxSize(System.Drawing.Size originSize, int maxSize)
        {
            // When both sides are within the limit, the original dimensions are returned
            // unchanged.
            if (originSize.Width <= maxSize && originSize.Height <= maxSize)
            {
                return new System.Drawing.Size(originSize.Width, originSize.Height);
            }
            int a;
            int b;
            // The longer side is clamped to maxSize and the other is scaled by the same ratio
            // using integer division, e.g. 800x400 with maxSize 200 gives 200x100. Equal sides
            // take the else branch, so 300x300 gives 200x200.
            bool flag = originSize.Width > originSize.Height;
            if (flag)
            {
                a = maxSize;
                b = maxSize * originSize.Height / originSize.Width;
            }
            else
            {
                b = maxSize;
                a = maxSize * originSize.Width / originSize.Height;
            }
            return new System.Drawing.Size(a, b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BitmapSource ImageSourceToBitmapSource(System.Windows.Media.ImageSource imageSource)
        {
            Bitmap bitmap = ImageSource2Bitmap(imageSource);
            // CreateBitmapSourceFromHBitmap copies the pixels into the new source, so the handle
            // can be deleted right after the call.
            IntPtr o = bitmap.GetHbitmap();
            BitmapSource source = (BitmapSource)System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(o, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(bitmap.Width, bitmap.Height));
            DeleteObject(o);
            return source;
        }
    }
}
