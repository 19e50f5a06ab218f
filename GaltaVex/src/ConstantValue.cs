namespace GaltaVex
{
    /// <summary>
    /// 把 RichTextBox 的 FlowDocument 存成 XAML 后，其中元素的名字
    /// </summary>
    internal static class ConstantValue
    {
        public const string Paragraph = "Paragraph";

        public const string Run = "Run";
    }
}
