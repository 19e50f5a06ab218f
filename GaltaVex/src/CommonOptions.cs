/*
 * Holds process-wide login options built once in the static constructor, plus a voice or video
 * call identifier, and reads the server-set call-disable flag and message from those options.
 */
using GaltaVex.Controls;
using GaltaVex.Views;
using TalkBase;
using EvteMex;

namespace GaltaVex
{
    internal static class CommonOptions
    {
        static CommonOptions()
        {

            //初始化登陆参数           
            var initialOptions = new TalkBase.InitialOptions();
            initialOptions.IsAdmin = false; //是否是管理员
            initialOptions.OrgEnabled = true; //是否显示通讯录

            InitialOptions = initialOptions;
            TalkBase.InitialOptions.SaveDir = SystemSettings.SystemSettingsDir;

            CallingID4VideoOrVoice = string.Empty;
        }

        /// <summary>
        /// Static field initializers run before the static constructor body, so this null is
        /// replaced by an empty string on first use of the class.
        /// </summary>
        public static object CallingID4VideoOrVoice = null;

        public static TalkBase.InitialOptions InitialOptions = null;

        /// <summary>
        /// 服务器登录时下发的：是否停用了音视频通话。
        /// </summary>
        public static bool StopCall
        {
            get { return InitialOptions.StopCall; }
        }

        /// <summary>
        /// 服务器登录时下发的：停用音视频通话的原因。
        /// </summary>
        public static string StopCallMsg
        {
            get { return InitialOptions.StopCallMsg; }
        }


    }
}
