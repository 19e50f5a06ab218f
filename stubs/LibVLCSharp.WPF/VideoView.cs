// Stand-in for LibVLCSharp.WPF's VideoView: a plain WPF control with the members the app uses;
// it shows no video.
using System;
using System.Windows.Controls;
using LibVLCSharp.Shared;

namespace LibVLCSharp.WPF
{
    public class VideoView : ContentControl, IDisposable
    {
        /// <summary>
        /// 该视图所显示的播放器（赋值前为 null）；替身不绘制画面。
        /// </summary>
        public MediaPlayer MediaPlayer { get; set; }

        public void Dispose()
        {
            // 没有占用任何绘制资源；播放器归调用方所有，不在此释放。
        }
    }
}
