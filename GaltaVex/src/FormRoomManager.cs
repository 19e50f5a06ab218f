/*
 * Switches the main window to the recent-chats list, refreshes the user's entry there with their
 * latest text, then gets their chat form by user ID. The argument must be both a TalkBase.UserBase
 * and a TalkBase.IUnit, or a cast throws InvalidCastException.
 */
using System.Runtime.CompilerServices;
using System.Windows;

namespace GaltaVex
{
	/// <summary>
	/// 聊天窗体管理器
	/// </summary>
	internal class FormRoomManager
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void JumpChatRoom(object user)
		{
			string userID = (string)((TalkBase.UserBase)user).ID;
			App.MainWindow.CheckPalyerIsWantCollapsed(userID);
			App.MainWindow.RecentBtn.IsChecked = true;
			App.MainWindow.settingControl.Visibility = Visibility.Collapsed;
			// The click handler is invoked directly, with null sender and arguments.
			App.MainWindow.Click_Open_RecentListBox(null, null);
			string lastWords = (string)((TalkBase.NetCore.Client.ILastWordsComputer)((GaltaVex.Controller.Event2ChatListBridge<EvteMex.ZaltaVex, EvteMex.OrayGroup, EvteMex.OrayOrganization>)App.MainWindow.Event2ChatListBridge).LastWordsComputer).GetLastWords((TalkBase.IUnit)user);
			App.MainWindow.recentListBox.LastWordChanged((TalkBase.IUnit)user, lastWords, true);
			TalkBase.Client.Application.IOwnerChatForm ownerChatForm = (TalkBase.Client.Application.IOwnerChatForm)GaltaVex.Views.MainWindow.ChatFormController.GetForm(userID, true);
		}
	}
}
