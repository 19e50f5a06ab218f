namespace GaltaVex.Models
{
    /// <summary>
    /// 群视频窗体列表中的一项
    /// </summary>
    public class GroupVideoModel
    {
        public string Name { get; set; }
    }
}
