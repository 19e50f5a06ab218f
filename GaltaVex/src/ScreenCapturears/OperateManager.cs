using System.Collections.Generic;

namespace GaltaVex.ScreenCapturears
{
    /// <summary>
    /// 一次绘制操作：类型、画笔颜色和内容（矩形为 Drawing.Rectangle，椭圆为 Rect，箭头和线为 Drawing.Point[]，文字为 DrawTextData）
    /// </summary>
    public class OperateObject
    {
        public OperateObject(OperateType type, System.Drawing.Color selectedBrush, object operateContent)
        {
            this.Type = type;
            this.SelectedBrush = selectedBrush;
            this.OperateContent = operateContent;
        }

        public OperateType Type { get; private set; }

        public System.Drawing.Color SelectedBrush { get; private set; }

        public object OperateContent { get; private set; }
    }

    /// <summary>
    /// 文字操作的内容：文字和它所在的框
    /// </summary>
    public class DrawTextData
    {
        public DrawTextData(string text, System.Drawing.Rectangle coorRec)
        {
            this.Text = text;
            this.CoorRec = coorRec;
        }

        public string Text { get; private set; }

        public System.Drawing.Rectangle CoorRec { get; private set; }
    }

    /// <summary>
    /// 截屏中已完成的绘制操作，按先后顺序保存，用于重绘和撤销
    /// </summary>
    public static class OperateManager
    {
        private static readonly List<OperateObject> operateList = new List<OperateObject>();

        public static IEnumerable<OperateObject> OperateList
        {
            get { return operateList; }
        }

        public static void AddOperate(OperateType type, System.Drawing.Color selectedBrush, object operateContent)
        {
            operateList.Add(new OperateObject(type, selectedBrush, operateContent));
        }

        /// <summary>
        /// 撤销最后一次操作，没有操作时返回 false
        /// </summary>
        public static bool RedoOperate()
        {
            if (operateList.Count == 0)
            {
                return false;
            }
            operateList.RemoveAt(operateList.Count - 1);
            return true;
        }

        public static void Clear()
        {
            operateList.Clear();
        }
    }
}
