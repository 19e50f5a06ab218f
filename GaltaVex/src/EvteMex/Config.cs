namespace EvteMex
{
    /// <summary>
    /// 程序的开关
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// 拨打（音视频、远程）前是否先弹出确认提示
        /// </summary>
        public static bool ShowDialingTip { get; set; } = true;
    }
}
