/*
 * Supplies the WPF chat boxes and windows that the base separate-chat controller requests through
 * its factory overrides. Friend chat boxes are built on the application dispatcher when the caller
 * is a background thread. The notify window is cached on the main window and reused, while the
 * other factories shown create a new instance on each call. The org chat and control form
 * factories return null.
 */
using System.Collections.Generic;
using System.Threading;
using EvteMex;
using GaltaVex.Controls;
using TalkBase.Client.Application;
using System.Windows;

namespace GaltaVex.Controller
{
    public class SeperateController : SeperateChatFormController<ZaltaVex, OrayGroup, OrayOrganization>
    {
        
        public SeperateController()
            : base()
        {

        }


        protected override IOwnerChatForm NewFriendChatForm(string friendID)
        {
            FriendChatBox flatChat = null;
            if (!Thread.CurrentThread.IsBackground)
            {
                flatChat = new   FriendChatBox(friendID);
            }
            else
            {
                // Dispatcher.Invoke is synchronous, so flatChat is assigned before the return
                // below, and the control is created on the dispatcher's thread as WPF requires.
                Application.Current.Dispatcher.Invoke(() => { flatChat = new FriendChatBox(friendID); });
            }
            return flatChat;
        }

        protected override IOwnerChatForm NewGroupChatForm(string groupID)
        {
            return new GroupChatBox(groupID);
        }

        private void groupChatForm_GroupMemberClicked(string unitID)
        {
           base.FocusOnForm(unitID, true);
            
        }

        protected override IOwnerChatForm NewOrgChatForm(string orgID)
        {
            return null;
        }

        protected override IOwnerChatForm NewFileAssistantForm()
        {             
            return new FileAssistantBox();
        }

        protected override Window NewNotifyForm()
        {
            // Creates the notify window lazily and stores it on the main window, so later calls
            // return the same instance.
            if (App.MainWindow.notify == null)
                App.MainWindow.notify =new GaltaVex.Views.NotifyWindow();
            var notifyForm = App.MainWindow.notify;
            return notifyForm;
        }

        protected override Window NewComfirmForm()
        {
            GaltaVex.Views.ComfirmWindow comfiredForm = new GaltaVex.Views.ComfirmWindow();
            return comfiredForm;
        }

        protected override Window NewControlForm()
        {
            return null;
            
        }

        protected override Window NewAddFriendForm(string unitID)
        {
            GaltaVex.Views.AddFriendWindow addForm = new GaltaVex.Views.AddFriendWindow(unitID);           
            return addForm;
        }
               
        protected override Window NewGroupVideoCallForm(string videoGroupID,string groupName, string requestorID, List<string> memberIDList)
        {

            // The requestor ID is resolved through the client cache, so the call window receives
            // the user object rather than the raw ID.
            var requestor = App.ResourceCenter.ClientGlobalCache.GetUser(requestorID);
            return new Views.GroupVideoCallWindow(App.ResourceCenter, videoGroupID, groupName, requestor, memberIDList);
            
        }        
        protected override Window NewGroupVideoChatForm(string videoGroupID)
        {
            return new Views.GroupVideoChatWindow();
           
        }
    }
}
