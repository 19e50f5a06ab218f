/*
 * A modal dialog for choosing a department: it opens centred on the current user's organization,
 * shows that unit's full name, and follows selections made in the embedded organization view. The
 * public DepartmentID field holds the choice, so it stays readable after the dialog closes with a
 * true or false DialogResult.
 */
using EvteMex;
using GaltaVex.Models;
using System.Windows;
using System.Windows.Input;
using TalkBase;
using TalkBase.Client;

namespace GaltaVex.Views
{
    /// <summary>
    /// OrgWindow.xaml 的交互逻辑
    /// </summary>
    public partial class OrgWindow : Window
    {
        ResourceCenter<ZaltaVex, OrayGroup, OrayOrganization> resourceCenter;
        public string DepartmentID;

        public OrgWindow()
        {
            // Assigned before Initialize, which reads the client cache through this field.
            resourceCenter = App.ResourceCenter;
            this.InitializeComponent();
            this.Initialize();
        }
        /// <summary>
        /// 初始化窗口
        /// </summary>
        void Initialize()
        {
            // Centres using XAML-set Width and Height, so InitializeComponent must run first; a
            // 1920-wide area and 600-wide window give Left = 660.
            Rect p = SystemParameters.WorkArea;
            Left = (p.Right - this.Width) / 2;
            Top = (p.Bottom - this.Height) / 2;

            DepartmentID = (string)resourceCenter.ClientGlobalCache.CurrentUser.OrgID;
            tb_orgFullName.Text = resourceCenter.ClientGlobalCache.OrganizationManager.GetOrgFullName(DepartmentID);
            orgView.Initialize((ResourceCenter<ZaltaVex, OrayGroup, OrayOrganization>)resourceCenter, this, false);
            orgView.UnhandleOrgItemChange += new ESBasic.CbGeneric<GaltaVex.Models.OrgItemLevel>(OrgView_UnhandleOrgItemChange);
        }

        private void OrgView_UnhandleOrgItemChange(OrgItemLevel orgItemLevel)
        {
            // A null level keeps the previous DepartmentID, but the name is still refreshed.
            if (orgItemLevel != null)
            {
                DepartmentID = (string)orgItemLevel.ID;
            }
            tb_orgFullName.Text = resourceCenter.ClientGlobalCache.OrganizationManager.GetOrgFullName(DepartmentID);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            // True tells the opener that DepartmentID holds the confirmed choice.
            this.DialogResult = true;
            this.Close();
        }
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held, which this event guarantees.
            this.DragMove();
        }
        private void Button_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
