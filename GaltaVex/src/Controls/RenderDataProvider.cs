/*
 * Supplies the chat renderer with speaker names, avatars, file icons, emotions and save paths for
 * one conversation. The unit passed to the constructor is the conversation itself, either a user
 * or a group, and it decides whether speaker names can be replaced by group nicknames. Most
 * lookups go through the client's global cache and fall back to the raw ID, or to null, when the
 * cache has no matching unit. Resource bitmaps for the call icons are passed through a
 * Bitmap2ImageSource helper.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EvteMex;
using Telrorix.ChatRendering;
using TalkBase;
using System.ComponentModel;
using TalkBase.Client;
using System.Runtime.InteropServices;

namespace GaltaVex.Controls
{
    /// <summary>
    /// 聊天界面框架要求的数据提供类。
    /// </summary>
    class RenderDataProvider : IRenderDataProvider
    {
        /// <summary>
        /// Frees the GDI handle that Bitmap.GetHbitmap creates. SetLastError lets a Win32Exception
        /// report the failure code.
        /// </summary>
        [DllImport("gdi32.dll", SetLastError = true)]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Stored as object and cast back to IUnit on each use. It is the conversation being
        /// rendered, not the speaker.
        /// </summary>
        private object chatIUnit;
        public RenderDataProvider(IUnit unit)
        {
            chatIUnit = unit;
        }

        #region IRenderDataProvider 成员

        /// <summary>
        /// 获取说话人的显示名称，
        /// 如果是群成员，显示群昵称（如果有的话）
        /// 否则，显示个人昵称
        /// </summary>
        /// <param name="speakerID"></param>
        /// <returns></returns>
        public string GetSpeakerDisplayName(string speakerID)
        {
            // Name precedence, lowest to highest, is the raw ID, then the cached unit's
            // DisplayName, then a non-empty group nickname. For example, speaker "u1" with display
            // name "Tom" and group card "Tommy" shows as "Tommy" in a group chat and as "Tom" in a
            // one-to-one chat.
            var strSpeakerName = speakerID;
            var speakerIUnit_ = App.ResourceCenter.ClientGlobalCache.GetUnit(speakerID);
            bool gotSpeakerIUnit = speakerIUnit_ != null;
            if (gotSpeakerIUnit)
            {
                strSpeakerName = speakerIUnit_.DisplayName;//②对方昵称
            }

            bool isChatGroup = !((IUnit)chatIUnit).IsUser;
            if (isChatGroup)
            {
                // The group is looked up by the conversation's ID, not the speaker's. A missing
                // group, dictionary or entry leaves the earlier name in place.
                GroupBase senderOrayGroup = App.ResourceCenter.ClientGlobalCache.GetGroup(((IUnit)chatIUnit).ID, false);
                if (senderOrayGroup != null)
                {
                    Dictionary<string, string> nickNameDicationary = senderOrayGroup.NickNameDicationary;
                    if (nickNameDicationary != null)
                    {
                        if (nickNameDicationary.ContainsKey(speakerID))
                        {
                            var nickName = nickNameDicationary[speakerID];//获取群名片
                            bool gotNickName = !string.IsNullOrEmpty(nickName);
                            if (gotNickName)
                            {
                                strSpeakerName = nickName;
                            }
                        }
                    }
                }
            }

            return strSpeakerName;
        }

        /// <summary>
        /// 获取说话人的名字。
        /// </summary>
        /// <param name="userID"></param>
        /// <returns></returns>
        public string GetUserName(string userID)
        {
            var s = App.ResourceCenter.ClientGlobalCache.GetUnit(userID);
            // Returns the ID itself when the cache has no such unit.
            string userName = userID;
            if (s != null)
            {
                userName = s.Name;
            }
            return userName;
        }


        public object GetUserHeadImage(string speakerID)
        {
            var iUnit = App.ResourceCenter.ClientGlobalCache.GetUnit(speakerID);
            // Unknown speakers get null rather than a default avatar.
            if (iUnit == null)
            {
                return null;
            }

            return GlobalResourceManager.GetHeadImage(iUnit);
        }


        public static ImageSource Bitmap2ImageSource(object bitmap)
        {
            // GetHbitmap allocates an unmanaged GDI bitmap that garbage collection does not free.
            // It is deleted right after CreateBitmapSourceFromHBitmap copies it, and a failed
            // delete throws with the last Win32 error.
            var hBitmap = ((System.Drawing.Bitmap)bitmap).GetHbitmap();
            var retval = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

            var canDeleteObj = DeleteObject(hBitmap);
            if (!canDeleteObj)
            {
                throw new Win32Exception();
            }

            return retval;
        }
        public object GetImageOfFileType(string fileExtendName)
        {
            return EvteMex.CommonHelper.GetFileIconBitmap(fileExtendName);
        }
        /// <summary>
        /// 获取已经收到的文件下载到本地后的路径，fileName是文件名
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public string GetFilePathToSave(string fileName)
        {
            return EvteMex.CommonHelper.GetFilePath(fileName);
        }

        /// <summary>
        /// 获取表情字典。
        /// </summary>
        public Dictionary<int, object> GetEmotions()
        {
            // Keys are list positions, so emotion 0 is the first image in EmotionList. The
            // dictionary is rebuilt on each call.
            Dictionary<int, object> emData = new Dictionary<int, object>();
            List<ImageSource> emotions = GlobalResourceManager.EmotionList;
            for (int i = 0; i < emotions.Count; i++)
            {
                emData.Add(i, emotions[i]);
            }
            return emData;
        }

        /// <summary>
        /// 获取消息发送失败提示图片。
        /// </summary>
        /// <returns></returns>
        public object GetImageOfSendFailed()
        {
            return null;
        }

        public object GetImageOfVideoCall()
        {
            return ExtenseMethod.Bitmap2ImageSource(Properties.Resources.videoCall);
        }

        public object GetImageOfAudioCall()
        {
            return ExtenseMethod.Bitmap2ImageSource(Properties.Resources.audioCall);
        }
        #endregion
    }
}
