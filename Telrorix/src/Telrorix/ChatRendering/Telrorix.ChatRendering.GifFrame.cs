/*
 * Holds one decoded GIF frame: an untyped image object handed unchanged to the renderer, its
 * display delay, and its size as doubles that GifChatItem truncates to int.
 */
using System;

namespace Telrorix.ChatRendering
{
    /// <summary>
    /// GifFrame。
    /// 注意:上层一旦user chat一个Gif文件(传递通过配置目录生成的路径字符串)，
    /// 则上层需先用UCV degif该文件获得GifImage,然后才能生成GifChatItem(以GifImage实例作为构造参数)
    /// </summary>
    public class GifFrame
    {
        object img;
        TimeSpan delay; //两帧图片显示间的延迟

        public object Img
        {
            get { return this.img; }
            set { this.img = value; }
        }

        public TimeSpan Delay
        {
            get { return this.delay; }
            set { this.delay = value; }
        }

        public double Width
        {
            get;
            set;
        }

        public double Height
        {
            get;
            set;
        }
    }
}
