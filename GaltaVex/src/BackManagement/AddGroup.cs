/*
 * Runs a window for creating a group: it lists the signed-in user's friends (minus that user),
 * lets them be picked one by one or through a search filter, and sends the picks to the server as
 * a new group. Three view models back three tree views (all friends, search hits and picked
 * people), and each holds one expanded group whose list the private properties read at index 0.
 * Picking a contact adds a copy to the picked list, and unpicking finds entries again by ID in
 * every list to reset their state image.
 */
using ESBasic.Loggers;
using ESPlus.Rapid;
using OMCS;
using EvteMex;
using GaltaVex;
using GaltaVex.Models;
using GaltaVex.ViewModels;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Lsj.Util.Win32;
using TalkBase.Client;

namespace GaltaVex.BackManagement
{
	public partial class AddGroup : Window
	{
		private string groupID;

		private object locker = new object();

		/// <summary>
		/// Builds a fresh list of IDs on each read, so its Count is the number of picked contacts
		/// at that moment.
		/// </summary>
		private List<string> SelID
		{
			get
			{
				List<string> list = new List<string>();
				foreach (RecentContactModel current in this.SelRecentList)
				{
					list.Add(current.ID);
				}
				return list;
			}
		}

		private ObservableObject<RecentContactModel> SelRecentList
		{
			get
			{
				return this.SelDataContext.RecentListModels[0].RecentList;
			}
			// Setting a new list shows the send button again when the list is empty and hides it
			// otherwise.
			set
			{
				this.SelDataContext.RecentListModels[0].RecentList = value;
				if (this.SelDataContext.RecentListModels[0].RecentList.Count == 0)
				{
					if (this.surfaceSendBtn.Visibility == Visibility.Collapsed)
					{
						this.surfaceSendBtn.Visibility = Visibility.Visible;
					}
				}
				else
				{
					if (this.surfaceSendBtn.Visibility == Visibility.Visible)
					{
						this.surfaceSendBtn.Visibility = Visibility.Collapsed;
					}
				}
			}
		}

		private ObservableObject<RecentContactModel> RecentList
		{
			get
			{
				return this.RecentDataContext.RecentListModels[0].RecentList;
			}
			set
			{
				this.RecentDataContext.RecentListModels[0].RecentList = value;
			}
		}

		private ObservableObject<RecentContactModel> SearchUserList
		{
			get
			{
				return this.SearchUserContext.RecentListModels[0].RecentList;
			}
			set
			{
				this.SearchUserContext.RecentListModels[0].RecentList = value;
			}
		}

		private RecentListViewModel RecentDataContext
		{
			get;
			set;
		}

		private RecentListViewModel SearchUserContext
		{
			get;
			set;
		}

		private RecentListViewModel SelDataContext
		{
			get;
			set;
		}

		public AddGroup()
		{
			this.Cursor = Cursors.Wait;
			this.InitializeComponent();
			// The default group name comes from the current month, day, hour, minute and second,
			// and the group ID from the current user ID plus minute and second.
			string text = string.Concat(new string[]
			{
				DateTime.Now.Month.ToString(""),
				DateTime.Now.Day.ToString(""),
				DateTime.Now.Hour.ToString(""),
				DateTime.Now.Minute.ToString(""),
				DateTime.Now.Second.ToString("")
			});
			this.groupName.Text = "" + text;
			this.groupID = string.Concat(new string[]
			{
				"",
				App.ResourceCenter.CurrentUserID,
				"",
				DateTime.Now.Minute.ToString(""),
				DateTime.Now.Second.ToString("")
			});
			this.Initialize();
			this.Cursor = Cursors.Arrow;
		}

		/// <summary>
		/// The three contexts must be built before RecentList is used, since its getter reads
		/// RecentListModels[0] of the recent context.
		/// </summary>
		private void Initialize()
		{
			this.RecentDataContext = new RecentListViewModel();
			this.RecentDataContext = this.InitDataContext(this.RecentDataContext);
			this.SearchUserContext = new RecentListViewModel();
			this.SearchUserContext = this.InitDataContext(this.SearchUserContext);
			this.SelDataContext = new RecentListViewModel();
			this.SelDataContext = this.InitDataContext(this.SelDataContext);
			List<ZaltaVex> allUser = App.MainWindow.friendListBox.GetAllUser();
			// The current user is taken out of the list so they cannot pick themselves; if not
			// found, Find gives null and Remove does nothing.
			ZaltaVex zaltaVex = allUser.Find(y => y.ID == App.PassiveEngine.CurrentUserID);
			allUser.Remove(zaltaVex);
			foreach (ZaltaVex current in allUser)
			{
				this.RecentList.Add(new RecentContactModel(current, true));
			}
			this.BindSource();
		}

		/// <summary>
		/// Adds exactly one expanded group with an empty contact list; every list property in the
		/// window relies on this single entry at index 0.
		/// </summary>
		private RecentListViewModel InitDataContext(RecentListViewModel viewModel)
		{
			viewModel.RecentListModels = new ObservableObject<RecentListModel>();
			RecentListModel recentListModel = new RecentListModel();
			recentListModel.IsExpanded = true;
			viewModel.RecentListModels.Add(recentListModel);
			viewModel.RecentListModels[0].RecentList = new ObservableObject<RecentContactModel>();
			return viewModel;
		}

		/// <summary>
		/// Passing false collapses the send button as a side effect; the copy keeps only ID, names
		/// and head image, so picked entries are separate objects from those in the friend list.
		/// </summary>
		private RecentContactModel ConvertContact(RecentContactModel recentContact, bool isShowBtn = true)
		{
			bool flag = !isShowBtn;
			if (flag)
			{
				this.surfaceSendBtn.Visibility = Visibility.Collapsed;
			}
			RecentContactModel model = new RecentContactModel();
			model.ID = recentContact.ID;
			model.Name = recentContact.Name;
			model.CommentName = recentContact.CommentName;
			model.HeadImageData = recentContact.HeadImageData;
			model.HeadImageIndex = recentContact.HeadImageIndex;
			return model;
		}

		private void BindSource()
		{
			this.myRecentTreeView.DataContext = this.RecentDataContext;
			this.SelTreeView.DataContext = this.SelDataContext;
			this.searchUserTreeView.DataContext = this.SearchUserContext;
			ExtenseMethod.ExpandFirstNode(this.myRecentTreeView);
		}

		private void TreeViewItem_MouseEnter(object sender, MouseEventArgs e)
		{
		}

		private void TreeViewItem_PreviewMouseDown_First(object sender, MouseButtonEventArgs e)
		{
		}

		private void TreeViewItem_PreviewMouseDown_Level1(object sender, MouseButtonEventArgs e)
		{
		}

		private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
		{
			this.DragMove();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			App.MainWindow.AddGroup = null;
			this.Close();
		}

		/// <summary>
		/// Toggles a contact: if it is already picked, its image is reset and its copy is found by
		/// ID and removed; otherwise it is marked and a copy is put at the front, so the newest
		/// pick shows first.
		/// </summary>
		private void TreeViewItem_MouseDown(object sender, MouseButtonEventArgs e)
		{
			RecentContactModel contact = (e.Source as FrameworkElement).DataContext as RecentContactModel;
			if (contact.IsSelete)
			{
				contact.StateImgaeSource = contact.IsNotSeleteImage;
				RecentContactModel recentContactModel = this.SelRecentList.Find(y => y.ID == contact.ID);
				if (recentContactModel != null)
				{
					this.SelRecentList.Remove(recentContactModel);
				}
			}
			else
			{
				contact.StateImgaeSource = contact.IsSeleteImage;
				this.SelRecentList.Insert(0, this.ConvertContact(contact, false));
			}
			this.selectCount.Text = "已选：" + this.SelID.Count.ToString() + "人";
		}

		/// <summary>
		/// Removes a picked contact by the ID held in the clicked TextBlock's Tag, then resets the
		/// state image of the matching entry in the friend list and, while search results show, in
		/// the search list too.
		/// </summary>
		private void Button_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			TextBlock textBlock = (TextBlock)sender;
			string id = textBlock.Tag.ToString();
			RecentContactModel selModel = this.SelRecentList.Find(y => y.ID == id);
			if (selModel != null)
			{
				this.SelRecentList.Remove(selModel);
			}
			RecentContactModel recentContactModel = this.RecentList.Find(y => y.ID == id);
			if (recentContactModel != null)
			{
				recentContactModel.StateImgaeSource = recentContactModel.IsNotSeleteImage;
			}
			if (this.searchGrid.Visibility == Visibility.Visible)
			{
				RecentContactModel searchModel = this.SearchUserList.Find(y => y.ID == id);
				if (searchModel != null)
				{
					searchModel.StateImgaeSource = searchModel.IsNotSeleteImage;
				}
			}
			// With nothing left picked the counter shows zero and the send button comes back.
			if (this.SelID.Count == 0)
			{
				this.selectCount.Text = "已选：0";
				this.surfaceSendBtn.Visibility = Visibility.Visible;
				return;
			}
			this.selectCount.Text = "已选：" + this.SelID.Count.ToString() + "人";
		}

		private void CancelBtn_MouseDown(object sender, MouseButtonEventArgs e)
		{
			App.MainWindow.AddGroup = null;
			this.Close();
		}

		/// <summary>
		/// Leaves at once if the client is offline or the name is blank after trimming.
		/// </summary>
		private void SendBtn_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if (!App.WhetherOnline())
			{
				return;
			}
			if (this.groupID.Length == 0)
			{
				CommonHelper.ShowToolTip("此群已存在");
				return;
			}
			if (this.groupName.Text.Trim().Length == 0)
			{
				CommonHelper.ShowToolTip("群名称输入错误");
				return;
			}
			try
			{
				this.Cursor = Cursors.Wait;
				// The member list always starts with the current user, followed by the picked IDs
				// in pick order, newest first.
				List<string> list = new List<string>();
				list.Add(App.PassiveEngine.CurrentUserID);
				list.AddRange(this.SelID);
				App.ResourceCenter.ClientOutter.CreateGroup(this.groupID, this.groupName.Text.Trim(), "", list, false);
				CommonHelper.ShowToolTip("群创建成功，请到群管理中查看");
				// After creating the group the group panel of the main window is reloaded and
				// redrawn, and the main window's reference to this window is cleared.
				App.MainWindow.BackMain.groupBack.InitializeGroup(null);
				App.MainWindow.BackMain.groupBack.GroupRender_UISafe(0, false, false);
				App.MainWindow.AddGroup = null;
			}
			catch (Exception ex)
			{
				GlobalResourceManager.Logger.Log(ex, "创建群组失败", ErrorLevel.Standard);
				CommonHelper.ShowToolTip(ex.Message);
			}
			finally
			{
				this.Cursor = Cursors.Arrow;
				this.Close();
			}
		}

		/// <summary>
		/// An empty or all-space query hides the search grid and brings back the full list.
		/// </summary>
		private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			string text = this.SearchTextBox.Text.Trim();
			if (string.IsNullOrEmpty(text))
			{
				this.searchGrid.Visibility = Visibility.Collapsed;
				this.myRecentGrid.Visibility = Visibility.Visible;
				return;
			}
			// Each change rebuilds the hit list from scratch by scanning every friend.
			this.SearchUserList = new ObservableObject<RecentContactModel>();
			if (this.searchGrid.Visibility == Visibility.Collapsed)
			{
				this.searchGrid.Visibility = Visibility.Visible;
				this.myRecentGrid.Visibility = Visibility.Collapsed;
			}
			// A friend matches if the query is part of its ID, its DisplayName, or its CommentName
			// (its Name when CommentName is empty); Contains is case sensitive, so "ab" matches
			// the ID "ab12" but not "AB12".
			foreach (RecentContactModel current in this.RecentList)
			{
				string textToFind = current.Name;
				if (!string.IsNullOrEmpty(current.CommentName))
				{
					textToFind = current.CommentName;
				}
				if (current.ID.Contains(text) || current.DisplayName.Contains(text) || textToFind.Contains(text))
				{
					// Hits are the same objects as in the friend list, so marking one in the
					// search view also marks it in the full list.
					this.SearchUserList.Add(current);
				}
			}
			this.searchUserTreeView.ItemsSource = this.SearchUserList;
		}

		private void Grid_MouseDown_1(object sender, MouseButtonEventArgs e)
		{
			this.DragMove();
		}

		private void Button_Click_1(object sender, RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
