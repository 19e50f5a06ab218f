/*
 * Declares how the chat client gets, looks up, focuses and closes its windows. Per-unit chat forms
 * come back as IOwnerChatForm, while record, notify, confirm, control, add-friend and group video
 * windows come back as WPF Window. Most members are keyed by a unit ID or video group ID string,
 * and separate bool members answer whether a window exists.
 */
using ESBasic;
using GaltaVex.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Forms;
using TalkBase;
using TalkBase.Client.Application;
using ESFramework;
using ESPlus.Rapid;
using ESFramework.Boost;
using System.Collections.Concurrent;

namespace GaltaVex.Controller
{
    public interface IChatFormController
    {
        /// <summary>
        /// Handlers receive a WPF UserControl paired with an IUnit; this is the only event the
        /// contract exposes.
        /// </summary>
        event CbGeneric<System.Windows.Controls.UserControl, IUnit>  FormCreated;

        /// <summary>
        /// 窗体模式
        /// </summary>
        ChatFormMode ChatFormMode { get; }

        /// <summary>
        /// 获得 聊天记录窗体
        /// </summary>
        /// <param name="unitID"></param>
        /// <returns></returns>
        System.Windows.Window GetChatRecordForm(string unitID);

        /// <summary>
        /// 与unitID聊天的窗体 多个只有显示第一个窗体
        /// </summary>
        /// <param name="unitID"></param>
        /// <param name="isShow">只有isShow=true且不存在时才创建。</param>
        IOwnerChatForm GetForm(string unitID, bool isShow);
        /// <summary>
        /// isCreate defaults to true, so a caller that omits it asks for creation;
        /// IsExistAssistantForm reports presence separately.
        /// </summary>
        IOwnerChatForm GetFileAssistantForm(Boolean isCreate=true);
        Boolean IsExistAssistantForm();

        /// <summary>
        /// 获得系统通知窗体
        /// </summary>
        /// <returns></returns>
        System.Windows.Window GetNotifyForm();


        System.Windows.Window GetComfirmForm();

        System.Windows.Window GetControlForm();


        /// <summary>
        /// 获得添加好友的窗体
        /// </summary>
        /// <param name="unitID"></param>
        /// <returns></returns>
        System.Windows.Window GetAddFriendForm(string unitID);

        /// <summary>
        /// 获得视频窗体
        /// </summary>
        /// <returns></returns>
        System.Windows.Window GetNewGroupVideoCallForm(string videoGroupID,string groupName, string requestorID,List<string> memberIDList);
        System.Windows.Window GetGroupVideoCallForm(string videoGroupID);
        bool ExistGroupVideoCallForm();


        /// <summary>
        /// 获得视频窗体
        /// </summary>
        /// <returns></returns>
        Window GetNewGroupVideoChatForm(string videoGroupID);
        /// <summary>
        /// memberList is optional and defaults to null, unlike the required memberIDList of
        /// GetNewGroupVideoCallForm.
        /// </summary>
        Window GetCustomizeGroupVideoChatForm(string videoGroupID, List<string> memberList = null);
        Window GetCustomizeGroupVideoChatFormOld(string videoGroupID);
        Window GetGroupVideoChatForm(string videoGroupID);
        /// <summary>
        /// 会议 videoGroupID 已打开的群视频窗体；没有时为 null，不新建。
        /// </summary>
        Window GetExistedGroupVideoChatForm(string videoGroupID);
        /// <summary>
        /// Unlike GetExistedGroupVideoChatForm, this check takes no video group ID.
        /// </summary>
        bool ExistGroupVideoChatForm();
        bool IsExistNotifyForm();

        bool isExistForm(string unitID);

        /// <summary>
        /// DeleteForm and CloseForm have the same unitID-only signature, so callers choose between
        /// them by name alone.
        /// </summary>
        void DeleteForm(string unitID);

        void CloseForm(string unitID);

        void CloseAllForms();

        /// <summary>
        /// 判断一个Form是否存在
        /// </summary>
        /// <param name="unitID"></param>
        /// <returns></returns>
        IOwnerChatForm GetExistedForm(string unitID);

        /// <summary>
        /// 当前打开的聊天窗体
        /// </summary>
        List<IOwnerChatForm> GetAllForms();

        /// <summary>
        /// 群窗体
        /// </summary>
        /// <returns></returns>
        List<IOwnerChatForm> GetAllGroupForms();

        /// <summary>
        /// Returns the concrete GroupChatBox for a group ID rather than the IOwnerChatForm type
        /// that GetAllGroupForms uses.
        /// </summary>
        GroupChatBox GetGroupForms4ID(string groupID);

        /// <summary>
        /// 激活一个窗体
        /// </summary>
        /// <param name="unitID"></param>
        /// <param name="createNew"></param>
        void FocusOnForm(string unitID, bool createNew);



        void OnNewMessage(string unitID);

        /// <summary>
        /// This is the only bulk teardown member that takes a list of unit IDs, named noClearID;
        /// CloseAllForms takes no arguments.
        /// </summary>
        void DestructWindows(List<string> noClearID);
    }
}
