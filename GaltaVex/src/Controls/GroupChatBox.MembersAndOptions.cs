/*
 * Drives the member list and option controls of a group chat box. It refreshes a member's entry
 * under a lock and offers to add a member as a friend. It selects tree rows on click, sends
 * dropped files or images, and toggles the do-not-disturb and pinned-chat options. It dissolves or
 * leaves the group, edits the group name, and shows or hides header buttons as the member list
 * scrolls. The option toggles keep three things in step: the in-memory lists on App.MainWindow,
 * the recent list's colouring, and the lists persisted through ResourceManager.
 */
using ESBasic.Loggers;
using ESPlus.FileTransceiver;
using EvteMex;
using GaltaVex.BackManagement;
using GaltaVex.Controller;
using GaltaVex.Models;
using GaltaVex.Views;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TalkBase;
using TalkBase.Client;
using TalkBase.Client.Application;

namespace GaltaVex.Controls
{
	public partial class GroupChatBox : UserControl, IGroupChatForm<ZaltaVex>, IChatForm<ZaltaVex>, IOwnerChatForm
	{
		/// <summary>
		/// Replaces a member's entry by deleting it and re-adding a fresh copy built from the same
		/// user. Both steps run while holding this.locker, so other code that locks it never sees
		/// the member missing in between.
		/// </summary>
		public void UpdateUser(ZaltaVex zaltaVex)
		{
			object obj = this.locker;
			bool flag = false;
			try
			{
				// The ref flag records whether the lock was actually taken, so the finally block
				// only exits a monitor it entered.
				Monitor.Enter(obj, ref flag);
				this.DeleteUser(zaltaVex.UserID);
				this.AddUser(this.GetUserPlus4Member(zaltaVex), false);
			}
			finally
			{
				if (flag)
				{
					Monitor.Exit(obj);
				}
			}
		}

		private void AddFriend_Click(object sender, RoutedEventArgs e)
		{
			// A user whose status is Hide gets no response from this button.
			bool flag = App.ResourceCenter.ClientGlobalCache.CurrentUser.UserStatus == UserStatus.Hide;
			if (!flag)
			{
				ZaltaVex zaltaVex = (e.Source as FrameworkElement).DataContext as ZaltaVex;
				try
				{
					bool flag2 = App.ResourceCenter.ResourceManager.IsMyFriends(zaltaVex.UserID);
					if (flag2)
					{
						MessageBoxWindow.Show(TalkBase.StringResource.TalkString2(7158));
					}
					else
					{
						// Whether the cache already held an item for this user is read before the
						// dialog opens. If the dialog does not end with a true result, the
						// relation is removed only when that item existed beforehand.
						bool itemExsit = App.ResourceCenter.ClientGlobalCache.GetItemExsit(zaltaVex);
						AddFriendWindow addFriendWindow = new AddFriendWindow(zaltaVex.UserID);
						// Both the value ShowDialog returns and DialogResult must be true; a null
						// in either counts as false.
						bool flag4 = addFriendWindow.ShowDialog().GetValueOrDefault() && addFriendWindow.DialogResult.GetValueOrDefault();
						if (flag4)
						{
							MessageBoxWindow.Show(TalkBase.StringResource.TalkString2(32420));
						}
						else
						{
							bool flag5 = itemExsit;
							if (flag5)
							{
								App.ResourceCenter.ClientGlobalCache.RemoveRelation(zaltaVex);
							}
						}
					}
				}
				catch (Exception ex)
				{
					GlobalResourceManager.Logger.Log(ex, TalkBase.StringResource.TalkString2(32432), ErrorLevel.Fatal);
					MessageBoxWindow.Show(ex.Message);
				}
			}
		}

		private void treeView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Handling the preview event selects the row before the tree view's own mouse handling
			// runs.
			MouseSelect(e, true);
		}

		/// <summary>
		/// Selects (or deselects) the member row under the mouse.
		/// </summary>
		private void MouseSelect(MouseButtonEventArgs e, bool isSelected)
		{
			// Climbs the visual tree from the element that was hit to the nearest enclosing
			// TreeViewItem. A source that is not a Visual ends the climb with null, so nothing is
			// selected in that case.
			DependencyObject source = e.OriginalSource as DependencyObject;
			while (source != null && !(source is TreeViewItem))
			{
				source = source is System.Windows.Media.Visual ? System.Windows.Media.VisualTreeHelper.GetParent(source) : null;
			}
			TreeViewItem item = source as TreeViewItem;
			if (item != null)
			{
				item.IsSelected = isSelected;
			}
		}

		public void DropSendFiles(string filePath)
		{
			// Dropped files are ignored entirely while the client is not connected.
			bool flag = !App.ResourceCenter.Connected;
			if (!flag)
			{
				try
				{
					// Folders are rejected before the image check; only files are sent by drop.
					bool flag2 = System.IO.Directory.Exists(filePath);
					if (flag2)
					{
						MessageBoxWindow.Show(TalkBase.StringResource.TalkString2(29812));
					}
					else
					{
						// Files that pass the image check go out as image messages in the chat;
						// all other files go through the file transfer engine.
						bool flag3 = CommonHelper.IsRealImage(filePath);
						if (flag3)
						{
							this.chatPanel2.SendImageMessage(filePath, null);
						}
						else
						{
							SendingFileParas sendingPara = new SendingFileParas(20480, 0);
							Guid newGuid = Guid.NewGuid();
							string text = newGuid.ToString();
							// The transfer is tagged "groupID,currentUserID,guid", for example
							// "g1,u7,<new guid>", and the same guid string is also passed as the
							// final argument.
							App.ResourceCenter.RapidPassiveEngine.FileOutter.BeginSendFile(null, filePath, this.currentGroup.GroupID + "," + App.ResourceCenter.CurrentUserID + "," + text, sendingPara, text);
						}
					}
				}
				catch (Exception ex)
				{
					GlobalResourceManager.Logger.Log(ex, TalkBase.StringResource.TalkString2(32492), ErrorLevel.Fatal);
					MessageBoxWindow.Show(ex.Message);
				}
			}
		}

		private void Disturb_Checked(object sender, RoutedEventArgs e)
		{
			// Skips when the unit is already listed or the control is not yet initialized. This
			// keeps a check made during setup from writing the list again or adding a duplicate.
			bool flag = App.MainWindow.DontDisTurbList.Contains(this.UnitID) || !this.Isinitialize;
			if (!flag)
			{
				App.MainWindow.DontDisTurbList.Add(this.UnitID);
				App.ResourceCenter.ResourceManager.WriteDontDisturbList(this.UnitID);
				App.MainWindow.recentListBox.FillColorBack(this.UnitID);
			}
		}

		private void Disturb_UnChecked(object sender, RoutedEventArgs e)
		{
			// Only acts after initialization, so restoring the box's unchecked state during setup
			// does not touch the lists.
			bool isinitialize = this.Isinitialize;
			if (isinitialize)
			{
				App.MainWindow.DontDisTurbList.Remove(this.UnitID);
				App.MainWindow.recentListBox.FillColorBack(this.UnitID);
				App.ResourceCenter.ResourceManager.RemoveDontDisturbList(this.UnitID);
			}
		}

		private void TopChat_UnChecked(object sender, RoutedEventArgs e)
		{
			bool isinitialize = this.Isinitialize;
			if (isinitialize)
			{
				App.MainWindow.TopChatList.Remove(this.UnitID);
				App.MainWindow.recentListBox.FillColor(this.UnitID, false);
				App.ResourceCenter.ResourceManager.RemoveTopChatList(this.UnitID);
			}
		}

		private void TopChat_Checked(object sender, RoutedEventArgs e)
		{
			// Same guard as the do-not-disturb toggle: nothing happens before initialization or
			// when the unit is already pinned.
			bool flag = !this.Isinitialize || App.MainWindow.TopChatList.Contains(this.UnitID);
			if (!flag)
			{
				App.MainWindow.TopChatList.Add(this.UnitID);
				App.MainWindow.recentListBox.FillColor(this.UnitID, true);
				App.ResourceCenter.ResourceManager.WriteTopChatList(this.UnitID);
			}
		}

		private void TextBlock_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// The group's creator is offered to dissolve the group; any other member is
				// offered to leave it. In either branch, a hidden user gets no response.
				bool flag = this.currentGroup.CreatorID == App.ResourceCenter.CurrentUserID;
				bool flag2 = flag;
				if (flag2)
				{
					bool isHide = App.ResourceCenter.ClientGlobalCache.CurrentUser.UserStatus == UserStatus.Hide;
					if (isHide)
					{
						return;
					}
					MessageBoxWindow w = new MessageBoxWindow(TalkBase.StringResource.TalkString2(32548), string.Format(TalkBase.StringResource.TalkString2(32558), this.currentGroup.Name), ButtonEnum.YesNo);
					bool? flag3 = w.ShowDialog();
					// Proceeds only when the dialog returned true and the Yes button was chosen.
					bool flag4 = flag3.GetValueOrDefault() && w.ButtonResult == ButtonResult.Yes;
					if (flag4)
					{
						App.ResourceCenter.ResourceManager.DeleteGroup(this.currentGroup.GroupID);
						List<string> list = new List<string>();
						list.Add(this.currentGroup.GroupID);
						// The dissolved group is passed to CommonHelper.UpdateGroup as a one-item
						// list.
						CommonHelper.UpdateGroup(list);
						MessageBoxWindow.Show(string.Format(TalkBase.StringResource.TalkString2(14872), this.currentGroup.Name));
					}
				}
				else
				{
					bool isHide = App.ResourceCenter.ClientGlobalCache.CurrentUser.UserStatus == UserStatus.Hide;
					if (isHide)
					{
						return;
					}
					MessageBoxWindow w2 = new MessageBoxWindow(TalkBase.StringResource.TalkString2(14930), string.Format(TalkBase.StringResource.TalkString2(32584), this.currentGroup.Name), ButtonEnum.YesNo);
					bool? flag5 = w2.ShowDialog();
					bool flag6 = flag5.GetValueOrDefault() && w2.ButtonResult == ButtonResult.Yes;
					if (flag6)
					{
						App.ResourceCenter.ResourceManager.QuitGroup(this.currentGroup.GroupID);
						MessageBoxWindow.Show(string.Format(TalkBase.StringResource.TalkString2(14972), this.currentGroup.Name));
						// After leaving, the group is removed from the recent and group lists, and
						// its chat form is closed before it is deleted.
						App.MainWindow.recentListBox.RemoveUnit(this.currentGroup.GroupID);
						App.MainWindow.GroupListBox.RemoveGroup(this.currentGroup.GroupID);
						MainWindow.ChatFormController.CloseForm(this.currentGroup.GroupID);
						MainWindow.ChatFormController.DeleteForm(this.currentGroup.GroupID);
					}
				}
				// Reached after either branch, including when the user declined, but not after a
				// hidden-status return or an exception.
				App.MainWindow.Activate();
			}
			catch (Exception ex)
			{
				MessageBoxWindow.Show(TalkBase.StringResource.TalkString2(14898) + ex.Message);
			}
		}

		private void accounce4Panel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			bool flag = App.ResourceCenter.ClientGlobalCache.CurrentUser.UserStatus == UserStatus.Hide;
			if (!flag)
			{
				// The group comes from the clicked element's DataContext; anything other than an
				// OrayGroupPlus is ignored.
				OrayGroupPlus orayGroupPlus = (e.Source as FrameworkElement).DataContext as OrayGroupPlus;
				bool flag2 = orayGroupPlus == null;
				if (!flag2)
				{
					// Only the group's creator may open the name editor; everyone else gets a
					// message instead.
					bool flag3 = orayGroupPlus.CreatorID != App.ResourceCenter.CurrentUserID;
					if (flag3)
					{
						MessageBoxWindow.Show(TalkBase.StringResource.TalkString2(32614));
					}
					else
					{
						EditGroupName editGroupName = new EditGroupName(orayGroupPlus.GroupID);
						editGroupName.ShowDialog();
					}
				}
			}
		}

		private void Disturb_MouseDown(object sender, MouseButtonEventArgs e)
		{
		}

		private void treeView_ScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			// Scrolling past 10 hides the three header buttons, and scrolling back below 10 shows
			// them again. An offset of exactly 10.0 leaves them unchanged, for example 12 hides
			// them, 3 shows them and 10 does nothing.
			bool flag = e.VerticalOffset > 10.0;
			if (flag)
			{
				bool flag2 = this.EditGroupMemberBtn.Visibility == Visibility.Visible;
				if (flag2)
				{
					this.EditGroupMemberBtn.Visibility = Visibility.Collapsed;
					this.ExportDocument.Visibility = Visibility.Collapsed;
					this.GlobalBanned.Visibility = Visibility.Collapsed;
				}
			}
			else
			{
				bool flag3 = e.VerticalOffset < 10.0;
				bool flag4 = flag3;
				if (flag4)
				{
					bool flag5 = this.EditGroupMemberBtn.Visibility == Visibility.Collapsed;
					if (flag5)
					{
						this.EditGroupMemberBtn.Visibility = Visibility.Visible;
						this.ExportDocument.Visibility = Visibility.Visible;
						this.GlobalBanned.Visibility = Visibility.Visible;
					}
				}
			}
		}

		private void btn_groupPalyer_Click(object sender, RoutedEventArgs e)
		{
			// Stretches the chat area across two grid columns and collapses the member list to
			// make room before the main window shows the file player for this group.
			this.chatBoxGrid.SetValue(Grid.ColumnSpanProperty, 2);
			this.memberListBorder.Visibility = Visibility.Collapsed;
			App.MainWindow.ShowFilePlayer(this.currentGroup.GroupID);
		}
	}
}
