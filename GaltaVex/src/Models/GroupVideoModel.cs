namespace GaltaVex.Models
{
    /// <summary>
    /// 群视频中的一个成员
    /// </summary>
    public class GroupVideoModel
    {
        public string Name { get; set; }
    }
}
