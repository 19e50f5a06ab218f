using System;
using System.Drawing;

namespace Telrorix.ChatRendering
{
    /// <summary>
    /// 聊天框中的一项。坐标中的 startY 是该项在渲染面上的起始Y。
    /// </summary>
    public interface IChatItem : IDisposable
    {
        ChatMessageType ChatMessageType { get; }

        string MessageID { get; }

        string SpeakerID { get; }

        int RenderHeight { get; }

        /// <summary>
        /// 与下一项之间的空白。
        /// </summary>
        int NextItemSpaceLength { get; }

        event Action<IChatItem> NeedRedraw;

        void Initialize();

        void ChangeSurfaceRenderWidth(int width);

        bool MessageMainBodyContains(int startY, Point pt);

        bool HeadImageContains(int startY, Point pt);

        void Render(ISysRender sysRender, int startY);

        /// <summary>
        /// 返回true表示该按下已被项自身处理（如点击了按钮）。
        /// </summary>
        bool OnMouseDown(bool leftButton, int startY, Point pt);

        void OnMouseMove(int startY, Point pt);

        void OnMouseUp(bool leftButton);

        void OnMouseLeave();

        void Reset();
    }
}
