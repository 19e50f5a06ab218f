/*
 * A group file-sharing window that hosts a file panel and connects its callbacks to the local
 * chat-record store, the contact cache and the group's chat form. The constructor hands the panel
 * its engine and parent window and subscribes handlers before and after calling Initialize. A
 * download asks the user for a save path and passes the work to the group chat panel's HTTP file
 * controller. When a download finishes, its path, size, name and state are written back into the
 * local record. On closing, the panel gets a chance to release its resources.
 */
using EvteMex;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using TalkBase;
using TalkBase.Client.Application;
using System.Windows;
using ESBasic.Loggers;
using ESFramework;
using ESFramework.Boost.Helpers;
using ESFramework.Boost.NetworkDisk.Passive;
using Telrorix.ChatRendering;
using ESPlus.Rapid;
using GaltaVex.Controller;
using GaltaVex.Controls;
using GaltaVex.Controls.Disk;
using System.Windows.Forms;

namespace GaltaVex.Views
{
    public partial class GroupFileShare
    {
        /// <summary>
        /// Set once by the constructor and used for every chat-form lookup and record query in this
        /// window.
        /// </summary>
        private string groupID;

        /// <summary>
        /// Read anew on each access rather than cached in a field.
        /// </summary>
        private ISqliteChatRecordPersister CurrentChatRecordGetter => App.ResourceCenter.LocalChatRecordPersister;

        public GroupFileShare(string _groupID)
        {
            InitializeComponent();
            this.groupID = _groupID;
            this.groupFilePanel.rapidPassiveEngine = App.PassiveEngine;
            this.groupFilePanel.parentWindow = this;
            this.groupFilePanel.helper.GetFileTypeImg += this.NDiskBrowser_GetFileTypeImg;
            this.groupFilePanel.helper.GetSenderName += this.Helper_GetSenderName;
            this.groupFilePanel.UpdateRecords += this.GroupFileDisk_UpdateRecords;
            groupFilePanel.FileDownLoad += this.GroupFileDisk_FileDownLoad;  //下载
            // The four handlers above are attached before Initialize runs; the completion and
            // hand-over handlers are attached after it.
            groupFilePanel.Initialize(App.ResourceCenter.CurrentUserID, groupID, App.PassiveEngine.FileOutter, new NDiskOutter(App.PassiveEngine.FileOutter, App.PassiveEngine.CustomizeOutter), GlobalResourceManager.Logger);
            groupFilePanel.FileDownloadCompleted += this.GroupFileDisk_FileDownloadCompleted;
            groupFilePanel.SendFileHandOver += this.GroupFileDisk_SendFileHandOver;
        }

        /// <summary>
        /// Returns null if the dialog is cancelled or any step throws (the exception is logged);
        /// otherwise returns the downloader created by the chat box. The form is requested with
        /// true here, unlike TheRecordIsShow, which passes false.
        /// </summary>
        private HttpDownloader GroupFileDisk_FileDownLoad(string msgID, string name)
        {
            try
            {
                string savePath = null;

                SaveFileDialog file = new SaveFileDialog();
                file.FileName = name;
                file.RestoreDirectory = true;
                if (file.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    savePath = file.FileName;
                }

                if (null != savePath)
                {
                    IOwnerChatForm OnwerForm =
                        MainWindow.ChatFormController.GetForm(groupID, true) as IOwnerChatForm;
                    return ((ChatPanel)OnwerForm.GetChatPanel()).chatBox.FileController4RenderOfHttp.ReceiveFile(
                        msgID, savePath);
                }
            }
            catch (Exception ex)
            {
                GlobalResourceManager.Logger.Log(ex, "群文件网络下载时", ErrorLevel.Standard);
            }

            return null;
        }

        internal void RefreshFiles()
        {
            this.groupFilePanel.RefreshFiles();
        }

        /// <summary>
        /// Returns false when no chat form is returned for the group.
        /// </summary>
        internal bool TheRecordIsShow(string msgID)
        {
            IOwnerChatForm Owner 
                = MainWindow.ChatFormController.GetForm(this.groupID, false) as IOwnerChatForm;
            if (null != Owner)
            {
                return ((ChatPanel)Owner.GetChatPanel()).TheRecordIsShow(msgID);
            }
            return false;
        }

        private List<ChatMessageRecord> GroupFileDisk_UpdateRecords()
        {
            // 2147483647 is int.MaxValue, so the single page is not limited by a small count.
            ChatRecordPage page = this.CurrentChatRecordGetter.GetGroupChatRecordPage4Type(2L, this.groupID, 2147483647, 0, null);
            List<ChatMessageRecord> list = new List<ChatMessageRecord>();
            list.AddRange(page.Content);
            // Sorts ascending by the time re-parsed from its string form; OrderBy is stable, so
            // records with equal times keep their page order.
            list = Enumerable.ToList(Enumerable.OrderBy(list, r => DateTime.Parse(r.OccureTime.ToString())));
            return list;
        }

        private void GroupFileDisk_SendFileHandOver()
        {
            try
            {
                // If the form is not a GroupChatBox, or is null, the resulting exception is caught
                // and logged below.
                IOwnerChatForm frm = MainWindow.ChatFormController.GetForm(this.groupID, true) as IOwnerChatForm;
                ((GroupChatBox)frm).SendFileOrFolder(false);
            }
            catch (Exception ex)
            {
                GlobalResourceManager.Logger.Log(ex, "导出群文件返回", ErrorLevel.Standard);
            }
        }

        private string Helper_GetSenderName(string unitID)
        {
            IUnit unit = App.ResourceCenter.ClientGlobalCache.GetUnit(unitID);
            if (null == unit)
            {
                // Unknown units get an empty name instead of null.
                return "";
            }
            else
            {
                return unit.DisplayName;
            }
        }

        private void GroupFileDisk_FileDownloadCompleted(string msgID, string fileSavePath, ulong fileSize)
        {
            // For example, a save path of C:\x\a.txt gives a.txt, which replaces the record's
            // content string.
            string fileName = System.IO.Path.GetFileName(fileSavePath);
            App.ResourceCenter.LocalChatRecordPersister.UpdateRecordSourceFileUrl(msgID, fileSavePath);
            App.ResourceCenter.LocalChatRecordPersister.UpdateRecordSourceFileSize(msgID, fileSize);
            App.ResourceCenter.LocalChatRecordPersister.UpdateRecordContentString(
                msgID, fileName);

            // The transfer state is set to DownLoaded only after path, size and name have been
            // stored.
            App.ResourceCenter.LocalChatRecordPersister.UpdateRecordFileTransState(msgID, FileTransState.DownLoaded);
        }

        private ImageSource NDiskBrowser_GetFileTypeImg(string source)
        {
            return (ImageSource)CommonHelper.GetFileIconBitmap(source);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Runs after base handling whether or not a handler set e.Cancel.
            this.groupFilePanel.BeforeDispose();
        }
    }
}
