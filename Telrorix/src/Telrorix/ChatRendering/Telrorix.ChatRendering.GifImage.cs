/*
 * Ordered frames of a GIF. The list is created once and returned directly, so callers fill it in
 * place.
 */
using System.Collections.Generic;

namespace Telrorix.ChatRendering
{
    /// <summary>
    /// GifImage
    /// </summary>
    public class GifImage
    {
        readonly List<GifFrame> gifFrameList;

        public List<GifFrame> Frames
        {
            get { return gifFrameList; }
        }

        public GifImage()
        {
            this.gifFrameList = new List<GifFrame>();
        }
    }
}
