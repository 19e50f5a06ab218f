using System;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;

namespace TalkBase
{
    /// <summary>
    /// 登录成功后服务器下发的初始选项（JSON），以及本地记下的主窗体大小。
    /// </summary>
    [Serializable]
    public class InitialOptions
    {
        /// <summary>
        /// 当前用户是否管理员。
        /// </summary>
        public bool IsAdmin { get; set; }

        /// <summary>
        /// 是否启用组织架构（通讯录）。
        /// </summary>
        public bool OrgEnabled { get; set; }

        /// <summary>
        /// 敏感词库版本；小于 0 表示不启用敏感词。
        /// </summary>
        public int SensitiveWordVersion { get; set; } = -1;

        /// <summary>
        /// 是否已做过新手引导。
        /// </summary>
        public bool IsDoGuide { get; set; }

        /// <summary>
        /// 标题只显示软件名称。
        /// </summary>
        public bool ShowSoftNameOnly { get; set; }

        /// <summary>
        /// 是否允许群成员被禁言。
        /// </summary>
        public bool AllowMemberBanned { get; set; }

        /// <summary>
        /// 服务器是否停用了音视频通话。
        /// </summary>
        public bool StopCall { get; set; }

        /// <summary>
        /// 停用音视频通话的原因。
        /// </summary>
        public string StopCallMsg { get; set; }

        public Size MainFormSize { get; set; }

        /// <summary>
        /// 保存 InitialOptions.xml 的文件夹：应用保存其设置的文件夹（由应用给出；程序目录可能是只读的）。
        /// </summary>
        public static string SaveDir;

        /// <summary>
        /// 保存到 SaveDir 下的 InitialOptions.xml。
        /// </summary>
        public void Save()
        {
            string path = Path.Combine(SaveDir, "InitialOptions.xml");
            using (FileStream stream = new FileStream(path, FileMode.Create))
            {
                new XmlSerializer(typeof(InitialOptions)).Serialize(stream, this);
            }
        }
    }
}
