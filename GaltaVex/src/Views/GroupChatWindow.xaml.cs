using ESBasic;
using System.Runtime.CompilerServices;
using System.Windows;
using TalkBase;

namespace GaltaVex.Views
{
    public partial class GroupChatWindow : Window
    {
        #region 事件
        public event CbGeneric<string> ExitGroupClicked;
        public event CbGeneric<IGroup> DeleteGroupClicked;
        #endregion

        /// <summary>
        /// NoInlining keeps the JIT from inlining this constructor into its callers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GroupChatWindow()
        {
            // Builds the window's content from its XAML markup; named elements stay null until
            // this call runs.
            InitializeComponent();
        }
    }
}
