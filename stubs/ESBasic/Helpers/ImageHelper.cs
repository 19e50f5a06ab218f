// Stand-in for ESBasic (the maker's closed library): building a bitmap from raw RGB24 frame data, and an image's bytes.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace ESBasic.Helpers
{
    public static class ImageHelper
    {
        /// <summary>
        /// 用 RGB24 数据（每行 width*3 字节，逐行相连）构造位图；数据不足时返回 null。
        /// </summary>
        public static Bitmap ConstructRGB24Bitmap(byte[] coreData, int width, int height)
        {
            int rowLength = width * 3;
            if (coreData == null || width <= 0 || height <= 0 || coreData.Length < rowLength * height)
            {
                return null;
            }
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            for (int row = 0; row < height; row++)
            {
                Marshal.Copy(coreData, row * rowLength, new IntPtr(data.Scan0.ToInt64() + (long)row * data.Stride), rowLength);
            }
            bitmap.UnlockBits(data);
            return bitmap;
        }

        /// <summary>
        /// 图片转为字节（PNG 格式）。
        /// </summary>
        public static byte[] Convert(Image image)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }
    }
}
