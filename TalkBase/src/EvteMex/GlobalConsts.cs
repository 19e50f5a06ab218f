namespace EvteMex
{
    public static class GlobalConsts
    {
        /// <summary>
        /// 选择图片文件时的过滤条件。
        /// </summary>
        public const string ImageExtensions = "(*.bmp;*.jpg;*.gif;*.png;*.jpeg)|*.bmp;*.jpg;*.gif;*.png;*.jpeg";
    }
}
