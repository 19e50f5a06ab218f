namespace GaltaVex.ScreenCapturears
{
    /// <summary>
    /// 当前绘制工具
    /// </summary>
    public enum DrawStyle
    {
        None = 0,
        Rectangle,
        Ellipse,
        Arrow,
        Line,
        Text
    }

    /// <summary>
    /// 选区的拖动点
    /// </summary>
    public enum SizeGrip
    {
        None = 0,
        Top,
        Bottom,
        Left,
        Right,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        All
    }

    /// <summary>
    /// 工具栏相对选区的停靠位置
    /// </summary>
    public enum DrawToolsDockStyle
    {
        /// <summary>
        /// 选区下方
        /// </summary>
        Bottom = 0,
        /// <summary>
        /// 选区上方
        /// </summary>
        Top,
        /// <summary>
        /// 选区内的底部（上下都放不下时）
        /// </summary>
        BottomUp
    }

    /// <summary>
    /// 绘制操作的类型
    /// </summary>
    public enum OperateType
    {
        DrawRectangle = 0,
        DrawEllipse,
        DrawArrow,
        DrawLine,
        DrawText
    }
}
