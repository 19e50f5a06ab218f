/*
 * Blacklists one member in several groups at once. The constructor takes a blacklist entry and
 * uses its member ID as the target. The left list is filled with cached groups that contain the
 * target, where the target is neither creator nor administrator and the current user is one of
 * those. Clicking a left row copies it into the right list, a row button removes it again, and
 * typing filters the left list. Confirming sends one blacklist entry per chosen group, drops the
 * target from that group's member list and then closes the window.
 */
using EvteMex;
using GaltaVex.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using TalkBase;

namespace GaltaVex.Views
{
    /// <summary>
    /// GroupBlackManager.xaml 的交互逻辑
    /// </summary>
    public partial class GroupBlackManager : Window
    {
        private TalkBase.Client.ResourceCenter<EvteMex.ZaltaVex, EvteMex.OrayGroup, EvteMex.OrayOrganization> resourceCenter;
        /// <summary>
        /// 左侧（可选的群）
        /// </summary>
        private BindingList<OrayGroupPlus> groupPlusLeft;
        /// <summary>
        /// 右侧（选择的群）
        /// </summary>
        private BindingList<OrayGroupPlus> groupPlus;

        private OrayGroupBlacklist orayGroupBlacklist;
        /// <summary>
        /// 目标成员ID
        /// </summary>
        private string destID;

        public string UserID
        {
            get
            {
                return App.ResourceCenter.CurrentUserID;
            }
        }

        /// <summary>
        /// InitializeComponent has to run before Initialize, because Initialize assigns ItemsSource
        /// on listBoxLeft and listBox.
        /// </summary>
        public GroupBlackManager(EvteMex.OrayGroupBlacklist _orayGroupBlacklist)
        {
            InitializeComponent();


            this.orayGroupBlacklist = _orayGroupBlacklist;
            this.destID = orayGroupBlacklist.MemberID;
            this.Initialize();
        }

        /// <summary>
        /// 确定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With nothing chosen this returns early, but the finally block still closes the
                // window.
                if (this.groupPlus.Count < 1)
                {
                    return;
                }
                foreach (OrayGroupPlus item in this.groupPlus)
                {
                    // Every group gets its own entry with the same member and reason from the
                    // constructor's entry, and the current user as operator.
                    var blacklist = new OrayGroupBlacklist()
                    {
                        GroupID = item.ID,
                        MemberID = this.destID,
                        OperatorID = App.MainWindow.MyID,
                        Reason = this.orayGroupBlacklist.Reason,
                    };

                    App.ResourceCenter.ClientOutter.AddGroupBlacklist(blacklist);//操作某人

                    var orayGroup = App.ResourceCenter.ClientGlobalCache.GetGroup(item.ID, false);
                    List<string> memeberList = orayGroup.MemberList;

                    // The target is removed and the creator is kept in the list before it is
                    // submitted; e.g. members [A, B, T] with creator A become [A, B].
                    memeberList.Remove(this.destID);
                    if (!memeberList.Contains(orayGroup.CreatorID))
                    {
                        memeberList.Add(orayGroup.CreatorID);
                    }

                    App.ResourceCenter.ClientOutter.ChangeGroupMembers(item.ID, memeberList);
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop, so groups handled before it keep their blacklist and
                // member changes, and the window still closes.
                GlobalResourceManager.Logger.Log(ex, "Error in GroupBlackManager.btn_ok_Click", ESBasic.Loggers.ErrorLevel.Standard);
            }
            finally
            {
                this.Close();
            }
        }

        /// <summary>
        /// 取消
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="clearSel">是否清除已经选择的数据，默认：true</param>
        public void Initialize(bool clearSel = true)
        {
            try
            {
                this.resourceCenter = App.ResourceCenter;

                this.groupPlusLeft = new BindingList<OrayGroupPlus>();

                // Groups are sorted by name, so the left list shows them in alphabetical order.
                var groups = App.ResourceCenter.ClientGlobalCache.GetAllGroups()
                                          .OrderBy(x => x.Name).ToList();
                foreach (var orayGroup in groups)
                {
                    if (orayGroup == null)
                        continue;

                    if (!orayGroup.MemberList.Contains(this.destID))
                        continue;

                    // Creator and administrators are treated as one set: the target must hold
                    // neither role, and the current user must hold one of them.
                    var admins = orayGroup.GetAdministratorIDList();
                    admins.Add(orayGroup.CreatorID);

                    if (admins.Contains(this.destID))
                        continue;

                    bool isAdmin = admins.Contains(App.MainWindow.MyID);
                    if (!isAdmin)
                        continue;

                    this.groupPlusLeft.Add(new OrayGroupPlus(orayGroup));
                }

                listBoxLeft.ItemsSource = groupPlusLeft;

                // Passing false rebuilds only the left list and keeps the right list; the search
                // box uses this when it is cleared.
                if (clearSel)
                {
                    this.groupPlus = new BindingList<OrayGroupPlus>();
                    listBox.ItemsSource = this.groupPlus;
                }
            }
            catch (Exception ex)
            {
                GlobalResourceManager.Logger.Log(ex, "Error in GroupBlackManager.Initialize", ESBasic.Loggers.ErrorLevel.Standard);
            }
        }


        private void Button_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            //右侧 
            
            OrayGroupPlus remove = (e.Source as FrameworkElement).DataContext as OrayGroupPlus;
            // The button's DataContext is the row's group, which is taken out of the chosen list
            // before the count label is refreshed.
            groupPlus.Remove(remove);
            listBox.ItemsSource = groupPlus;

            this.SetMemberCount();
        }

        private void txb_input_TextChanged(object sender, TextChangedEventArgs e)
        {
            string key = txb_input.Text.Trim();
            if (string.IsNullOrEmpty(key))
            {
                Initialize(false);
                return;
            }

            // Filtering works on the list's current contents, so each keystroke narrows it
            // further; only an empty box rebuilds it. After RemoveAt, i-- makes the item that
            // moved into index i get checked; e.g. removing index 2 of 5 means index 2 is tested
            // again.
            for (int i = 0; i < groupPlusLeft.Count; i++)
            {
                OrayGroup group = groupPlusLeft[i];
                // string.Contains is an ordinal, case-sensitive match.
                if (!group.DisplayName.Contains(key))
                {
                    groupPlusLeft.RemoveAt(i);
                    i--;
                }
            }

            // Chosen groups that match the key are moved to the top of the left list, or inserted
            // there if the filter had already removed them.
            for (int j = 0; j < groupPlus.Count; j++)
            {
                OrayGroupPlus selected = groupPlus[j];
                if (selected.DisplayName.Contains(key))
                {
                    groupPlusLeft.Remove(selected);
                    groupPlusLeft.Insert(0, selected);
                }
            }

            listBoxLeft.ItemsSource = groupPlusLeft;
            listBox.ItemsSource = groupPlus;
        }

        private void Grid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var group = (e.Source as FrameworkElement).DataContext as OrayGroupPlus;

            // Groups are compared by ID, so clicking a row that is already chosen changes nothing.
            foreach (var g in listBox.ItemsSource)
            {
                var temp = (OrayGroupPlus)g;
                if (temp.ID == group.ID)
                    return;
            }

            groupPlus.Add(group);
            listBox.ItemsSource = groupPlus;
            this.SetMemberCount();
        }
        private void SetMemberCount()
        {
            // The label shows the number of groups in the right list and is updated after each add
            // or remove.
            tb_selectedCount.Text = string.Format("已经选择{0}个群", groupPlus.Count);
        }

        private void Button_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove lets the borderless window be moved by dragging this grid while the left
            // button is held.
            this.DragMove();
        }
    }
}
