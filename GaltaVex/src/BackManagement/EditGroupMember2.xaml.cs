/*
 * Builds a two-level tree for the window, with one header node for each friend catalog of the
 * current user and each friend placed under the header for their catalog. Headers are created
 * first and registered by catalog name, so the friend pass can find the right parent. Friends not
 * found in the cache, or whose catalog has no header, are left out. The finished collection is
 * bound to the grouping control, and clicking a friend's image toggles that model's selection
 * flag.
 */
using ESBasic.ObjectManagement.Managers;
using EvteMex;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TalkBase;
using TalkBase.Client;

namespace GaltaVex.BackManagement
{
    /// <summary>
    /// EditGroupMember2.xaml 的交互逻辑
    /// </summary>
    public partial class EditGroupMember2 : Window
    {
        /// <summary>
        /// Maps each catalog name to its header model; it is filled in the first loop of Initialize
        /// and read in the second, so the headers must exist before friends are added.
        /// </summary>
        ObjectManager<string, GroupingModel> groupingManager;

        /// <summary>
        /// Reads through to the application-wide cache on every access instead of keeping its own
        /// copy.
        /// </summary>
        private BaseGlobalCache<ZaltaVex, OrayGroup, OrayOrganization> clientGlobalCache { get { return App.ResourceCenter.ClientGlobalCache; } }
        private ZaltaVex currentUser { get { return clientGlobalCache.CurrentUser; } }
        /// <summary>
        /// Holds only the catalog headers at the top level; the friends sit in each header's
        /// Children.
        /// </summary>
        public ObservableCollection<GroupingModel> groupingModels { get; set; }

        public EditGroupMember2(OrayGroup _orayGroup, bool isAdd)
        {
            InitializeComponent();

            Initialize(isAdd);
        }
        private void Initialize(bool isAdd)
        {
            groupingModels = new ObservableCollection<GroupingModel>();
            groupingManager = new ObjectManager<string, GroupingModel>();
            var groupNames = currentUser.GetFriendCatalogList();

            GroupingModel model;
            foreach (string name in groupNames)
            {
                var _groupingModel = new GroupingModel();
                _groupingModel.DisplayName = name;
                _groupingModel.IsGrouping = true;
                model = _groupingModel;
                groupingModels.Add(model);
                groupingManager.Add(name, model);
            }

            var friendIds = currentUser.GetAllFriendList();
            foreach (var friendId in friendIds)
            {
                var catalog = currentUser.GetFriendCatalog(friendId);
                var friend = clientGlobalCache.GetUser(friendId);
                // A catalog with no registered header yields null here, and that friend is skipped
                // by the check below.
                GroupingModel _tempModel = groupingManager.Get(catalog);
                if (friend == null || _tempModel == null)
                    continue;

                // Children is created lazily, so a catalog with no friends keeps a null Children.
                if (_tempModel.Children == null)
                    _tempModel.Children = new ObservableCollection<GroupingModel>();


                _tempModel.Children.Add(Converter(friend));
            }

            grouping.ItemsSource = groupingModels;
        }


        /// <summary>
        /// Makes a leaf node with IsGrouping false, copying the user's name and ID and resolving
        /// the online head image from the image index and data.
        /// </summary>
        private GroupingModel Converter(ZaltaVex oray)
        {
            GroupingModel _ZaltaVexGroupingModel;
            _ZaltaVexGroupingModel = new GroupingModel();
            {

                _ZaltaVexGroupingModel.Name = oray.Name;
                _ZaltaVexGroupingModel.IsGrouping = false;
                _ZaltaVexGroupingModel.Id = oray.ID;
                _ZaltaVexGroupingModel.showHeadImageSource = GlobalResourceManager.GetHeadImageOnline(oray.HeadImageIndex, oray.HeadImageData);
            }
            return _ZaltaVexGroupingModel;
        }

        private void Button_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void search_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Button_PreviewMouseDown_1(object sender, MouseButtonEventArgs e)
        {
        }

        private void Button_PreviewMouseDown_2(object sender, MouseButtonEventArgs e)
        {
        }

        private void Image_MouseUp(object sender, MouseButtonEventArgs e)
        {

            Image _Image;
            GroupingModel model;
            _Image = sender as Image;
            model = _Image.DataContext as GroupingModel;
            // Flips the flag on each mouse-up, so clicking the same image twice returns it to its
            // earlier state.
            model.IsSelete = !model.IsSelete;
        }
    }
}
