using System.Windows;
using TalkBase;
using TalkBase.Client;

namespace GaltaVex.Views
{
    public partial class MainWindow : Window, IUnitInfoProvider, ITwinkleNotifySupporter
    {
        #region 直播
        /// <summary>
        /// 群聊天框的播放按钮：该群成为当前会话，打开右侧的直播播放区（推流与权限都按当前会话的群）。
        /// </summary>
        internal void ShowFilePlayer(string groupID)
        {
            this.PageDataContext.CurChatID = groupID;
            // 群的直播地址由 ChangeGroupLiveUrl 存在群的业务信息（GroupBusinessInfo.StreamUrl）中
            EvteMex.OrayGroup group = App.ResourceCenter.ClientGlobalCache.GetGroup(groupID, false);
            GroupBusinessInfo business = string.IsNullOrEmpty(group.BusinessInfo) ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<GroupBusinessInfo>(group.BusinessInfo);
            this.OnConfigVideo(business == null ? this.Video_url : business.StreamUrl);
        }
        #endregion
    }
}
