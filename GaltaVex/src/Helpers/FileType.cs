namespace GaltaVex
{
    /// <summary>
    /// 按扩展名区分的文件类型
    /// </summary>
    public enum FileType
    {
        None,
        Txt,
        Word,
        Excel,
        PPT,
        PDF,
        Rar,
        Image,
        Music,
        Video,
        Exe,
        Other
    }
}
