namespace EvteMex.Controls
{
    partial class ChatRecordImage
    {
        /// <summary>
        /// 清空上一次绘制留下的尺寸；图片尺寸由构造函数随后计算。
        /// </summary>
        private void SetSize()
        {
            this.height = 0;
            this.AllSize = System.Windows.Rect.Empty;
        }
    }
}
