/*
 * Keeps the chat client's per-user preferences in one serializable object that is read from a
 * binary file in the user's documents folder on first access. If the file is missing or cannot be
 * read, the object falls back to built-in defaults. Static paths for the settings file, the
 * sensitive-word file and the per-user image, file and audio folders all derive from
 * SystemSettingsDir. The media paths stay empty until CreatePersonDirectory runs for a user. Save
 * writes the current instance back to disk, and UserChanged swaps in a fresh default instance
 * without reading the file.
 */
using ESBasic.Helpers;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Input;

namespace GaltaVex
{
    [Serializable]
    public class SystemSettings
    {
        public const int SmsCodeCountdown = 90;
        public static string VersionToken = "ORAYCNOCSNETVERSION";
        public static bool addPromptTone = true;

        /// <summary>
        /// 是否是测试版
        /// </summary>
        public static bool isTestVersion = false;

        public const string TwinkleNotifyIcon = "TwinkleNotifyIcon";

        public static string UpdateVersionTime = "20200424";
        /// <summary>
        /// Static initializers run in textual order, so UpdateVersionTime must stay above this
        /// line, and this line above every path built from it; moved lower, the concatenation would
        /// see null. The result ends with a backslash, which the paths built from it depend on.
        /// </summary>
        public static string SystemSettingsDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\OrayNetwork\\" + UpdateVersionTime + "\\Sample\\ChatClient\\";
        
        /// <summary>
        /// The single file that Save writes and Load reads; it lives directly in SystemSettingsDir.
        /// </summary>
        private static string SystemSettingsFilePath = SystemSettingsDir + "SystemSettings.dat";
        
        public static string Url = "https://iapi.chatservice.example";

        /// <summary>
        /// These three stay empty until CreatePersonDirectory assigns them, so the matching getters
        /// return string.Empty before a user's folders exist.
        /// </summary>
        private static string personalImageStoragePath = string.Empty;
        private static string personalFileStoragePath = string.Empty;
        private static string personalAudioStoragePath = string.Empty;
        public static string SesitiveWordStoragePath = SystemSettingsDir + "SensitiveWords.dat";
        
        private static SystemSettings singleton = null;
        /// <summary>
        /// Loads lazily on first read. A null from Load (no file, or a read or cast error) falls
        /// through to a default instance. After that the field is non-null, so the file is not read
        /// again until the process restarts.
        /// </summary>
        public static SystemSettings Singleton
        {
            get
            {
                if (null == singleton)
                {
                    singleton = Load();
                }

                if (null == singleton)
                {
                    singleton = new SystemSettings();
                }

                return singleton;
            }
        }

        public static string PersonalImageStoragePath
        {
            get
            {
                return personalImageStoragePath;
            }
        }

        public static string PersonalFileStoragePath
        {
            get
            {
                return personalFileStoragePath;
            }
        }

        public static string PersonalAudioStoragePath
        {
            get
            {
                return personalAudioStoragePath;
            }
        }

        /// <summary>
        /// Only touches static state despite being an instance method; CreateDirectory also builds
        /// any missing parent folders, so a single call covers the whole path.
        /// </summary>
        public void CreateSystemDirectory()
        {
            bool notExist = !System.IO.Directory.Exists(SystemSettingsDir);
            if (!notExist)
            {
                return;
            }

            System.IO.Directory.CreateDirectory(SystemSettingsDir); //会创建路径中的所有文件夹
        }

        /// <summary>
        /// Builds one folder per user per month for each media kind and records it in the static
        /// fields. Because the month is part of the path, a later call in a new month points new
        /// files at a new folder. Older folders are left in place.
        /// </summary>
        public void CreatePersonDirectory(string userID)
        {
            // Two-digit year followed by two-digit month, so the value changes once a month.
            string date = DateTime.Now.ToString("yyMM");
            // SystemSettingsDir already ends in a backslash and the format adds another, so the
            // stored path carries a doubled separator between the base folder and PersonalImage.
            personalImageStoragePath = string.Format(@"{0}\PersonalImage\{1}\{2}\", SystemSettingsDir, userID, date);
            if (!System.IO.Directory.Exists(personalImageStoragePath))
            {
                System.IO.Directory.CreateDirectory(personalImageStoragePath); //会创建路径中的所有文件夹
            }

            personalFileStoragePath = string.Format(@"{0}\PersonalFile\{1}\{2}\", SystemSettingsDir, userID, date);
            if (!System.IO.Directory.Exists(personalFileStoragePath))
            {
                System.IO.Directory.CreateDirectory(personalFileStoragePath); //会创建路径中的所有文件夹
            }

            personalAudioStoragePath = string.Format(@"{0}\PersonalAudio\{1}\{2}\", SystemSettingsDir, userID, date);
            if (!System.IO.Directory.Exists(personalAudioStoragePath))
            {
                System.IO.Directory.CreateDirectory(personalAudioStoragePath); //会创建路径中的所有文件夹
            }
        }

        /// <summary>
        /// Private, so instances come only from Singleton, UserChanged or reading the settings
        /// file. hotKeyData is left null here on purpose, and HotKeyData builds its default on
        /// first read.
        /// </summary>
        private SystemSettings()
        {
            showLargeIcon = true;
            hotKeyData = null;
            autoRun = false;
            exitWhenCloseMainForm = false;
            webcamIndex = 0;
            microphoneIndex = 0;
            speakerIndex = 0;
            playAudio4Message = true;
            loginUserInfoList = new List<LoginUserInfo>();
            lastLoginUserID = "";
            lastLoginPwdMD5 = "";
            rememberPwd = false;
            autoLogin = false;
            font = new Font("微软雅黑", 9);
            fontColor = Color.Black;
            chatFormSize = new System.Drawing.Size(920, 680);
            mainFormSize = new System.Drawing.Size(920, 680);
            mainFormLocation = new Point(0, 0);
            loadLastWordsWhenChatFormOpened = true;
            chatFormTopMost = false;
            sendNeedCtrl = false;
            combineChatbox = false;
            hideFormWhenCaptureScreen = false;
        }

        /// <summary>
        /// Drops the current instance without saving it. Since the field is then non-null, the next
        /// Singleton read returns these defaults rather than whatever the file holds.
        /// </summary>
        public static void UserChanged()
        {
            singleton = new SystemSettings();
        }

        public int SensitiveWordVersion { get; set; }

        private bool autoRun;

        public bool AutoRun
        {
            get
            {
                return autoRun;
            }
            set
            {
                autoRun = value;
            }
        }

        private int webcamIndex;

        public int WebcamIndex
        {
            get
            {
                return webcamIndex;
            }
            set
            {
                webcamIndex = value;
            }
        }

        private int microphoneIndex;

        public int MicrophoneIndex
        {
            get
            {
                return microphoneIndex;
            }
            set
            {
                microphoneIndex = value;
            }
        }

        private int speakerIndex;
        public int SpeakerIndex
        {
            get
            {
                return speakerIndex;
            }
            set
            {
                speakerIndex = value;
            }
        }

        private bool exitWhenCloseMainForm;

        public bool ExitWhenCloseMainForm
        {
            get
            {
                return exitWhenCloseMainForm;
            }
            set
            {
                exitWhenCloseMainForm = value;
            }
        }

        private bool playAudio4Message;

        public bool PlayAudio4Message
        {
            get
            {
                return playAudio4Message;
            }
            set
            {
                playAudio4Message = value;
            }
        }
               
        /// <summary>
        /// Null until first read or until a caller assigns it; the getter then fills in
        /// Control+Shift+A and keeps that object, so later changes made through it persist.
        /// </summary>
        private HotKeyModel hotKeyData;
        
        public HotKeyModel HotKeyData
        {
            get
            {
                if (hotKeyData == null)
                {
                    hotKeyData = new HotKeyModel();
                    hotKeyData.SetFsModifiers("Control, Shift");
                    hotKeyData.SetVk(Key.A);
                }

                return hotKeyData;
            }
            set
            {
                hotKeyData = value;
            }
        }
     
        private List<LoginUserInfo> loginUserInfoList;

        public List<LoginUserInfo> LoginUserInfoList
        {
            get
            {
                return loginUserInfoList;
                
            }
            set
            {
                loginUserInfoList = value;
            }
        }

        /// <summary>
        /// Upserts by user ID. A matching entry is updated in place and keeps its existing Orderby,
        /// because the method returns before numbering. A new entry gets one more than the highest
        /// Orderby present, so with entries ordered 1 and 3 it becomes 4. On an empty list it gets
        /// 1, and a null list is first replaced with an empty one.
        /// </summary>
        public void AddLoginUserInfo(string loginUserID, bool rememberPwd, string loginPwdMD5)
        {
            if (loginUserInfoList == null)
            {
                loginUserInfoList = new List<LoginUserInfo>();
            }

            // Exact string equality, so IDs differing only in case become separate entries.
            LoginUserInfo loginUserInfo = loginUserInfoList.FirstOrDefault(p => p.loginUserID == loginUserID);
            if (loginUserInfo != null)
            {
                loginUserInfo.loginUserID = loginUserID;
                loginUserInfo.rememberPwd = rememberPwd;
                loginUserInfo.loginPwdMD5 = loginPwdMD5;
                return;
            }
            else
            {
                loginUserInfo = new LoginUserInfo();
                loginUserInfo.loginUserID = loginUserID;
                loginUserInfo.rememberPwd = rememberPwd;
                loginUserInfo.loginPwdMD5 = loginPwdMD5;
            }
            
            int maxOrderby = 1;//originate from 1
            bool notEmptyList = loginUserInfoList.Any();
            if(notEmptyList)
            {
                maxOrderby = loginUserInfoList.Max(p => p.Orderby) + 1;
            }

            loginUserInfo.Orderby = maxOrderby;
            loginUserInfoList.Add(loginUserInfo);
        }

        private string lastLoginUserID;

        public string LastLoginUserID
        {
            get
            {
                return lastLoginUserID;
            }
            set
            {
                lastLoginUserID = value;
            }
        }

        private string lastLoginPwdMD5;

        public string LastLoginPwdMD5
        {
            get
            {
                return lastLoginPwdMD5;
            }
            set
            {
                lastLoginPwdMD5 = value;
            }
        }

        private bool rememberPwd;

        public bool RememberPwd
        {
            get
            {
                return rememberPwd;
            }
            set
            {
                rememberPwd = value;
            }
        }

        private bool autoLogin;

        public bool AutoLogin
        {
            get
            {
                return autoLogin;
            }
            set
            {
                autoLogin = value;
            }
        }

        private bool showLargeIcon;

        public bool ShowLargeIcon
        {
            get
            {
                return showLargeIcon;
            }
            set
            {
                showLargeIcon = value;
            }
        }

        private Font font;

        /// <summary>
        /// The constructor always sets a font, so the null branch only covers a null assigned
        /// through the setter or restored from the file.
        /// </summary>
        public Font Font
        {
            get
            {
                if (null == font)
                {
                    font = new Font("微软雅黑", 9);
                }

                return font;
            }
            set
            {
                font = value;
            }
        }

        private Color fontColor;

        public Color FontColor
        {
            get
            {
                return fontColor;
            }
            set
            {
                fontColor = value;
            }
        }

        private Size chatFormSize;

        /// <summary>
        /// An all-zero Size counts as unset and is replaced with 920 by 680 on read. A genuine 0x0
        /// value therefore can never be kept.
        /// </summary>
        public Size ChatFormSize
        {
            get
            {
                if (chatFormSize == new Size())
                {
                    chatFormSize = new System.Drawing.Size(920, 680);
                }

                return chatFormSize;
            }
            set
            {
                chatFormSize = value;
            }
        }

        private Size mainFormSize;

        public Size MainFormSize
        {
            get
            {
                if (mainFormSize == new Size())
                {
                    mainFormSize = new System.Drawing.Size(920, 680);
                }

                return mainFormSize;
            }
            set
            {
                mainFormSize = value;
            }
        }

        private Point mainFormLocation;

        /// <summary>
        /// The constructor stores (0,0), which equals new Point(), so the first read always
        /// replaces it. On a work area 1920 wide that gives x = 1920 - 291 - 20 = 1609 and y = 40.
        /// A window really saved at (0,0) is moved the same way.
        /// </summary>
        public Point MainFormLocation
        {
            get
            {
                if (mainFormLocation == new Point())
                {
                    mainFormLocation = new System.Drawing.Point((int)System.Windows.SystemParameters.WorkArea.Width - 291 - 20, 40);
                }

                return mainFormLocation;
            }
            set
            {
                mainFormLocation = value;
            }

        }

        private bool loadLastWordsWhenChatFormOpened;

        public bool LoadLastWordsWhenChatFormOpened
        {
            get
            {
                return loadLastWordsWhenChatFormOpened;
            }
            set
            {
                loadLastWordsWhenChatFormOpened = value;
            }
        }

        private bool chatFormTopMost;

        public bool ChatFormTopMost
        {
            get
            {
                return chatFormTopMost;
            }
            set
            {
                chatFormTopMost = value;
            }
        }

        private bool sendNeedCtrl;

        /// <summary>
        /// Backed by a field with a shorter name, sendNeedCtrl; rename both together if either
        /// changes.
        /// </summary>
        public bool SendNeedCtrlKey
        {
            get
            {
                return sendNeedCtrl;
            }
            set
            {
                sendNeedCtrl = value;
            }
        }

        private bool combineChatbox;

        public bool CombineChatbox
        {
            get
            {
                return combineChatbox;
            }
            set
            {
                combineChatbox = value;
            }
        }

        private bool hideFormWhenCaptureScreen;

        public bool HideFormWhenCaptureScreen
        {
            get
            {
                return hideFormWhenCaptureScreen;
            }
            set
            {
                hideFormWhenCaptureScreen = value;
            }
        }

        /// <summary>
        /// Serializes the whole instance, including the login list and hot key, but none of the
        /// static paths. CreateSystemDirectory is the method here that creates the folder this file
        /// goes into.
        /// </summary>
        public void Save()
        {
            byte[] buff = ESBasic.Helpers.SerializeHelper.SerializeObject(this);
            ESBasic.Helpers.FileHelper.WriteBuffToFile(buff, SystemSettingsFilePath);
        }
        
        /// <summary>
        /// Returns null both when the file is absent and on any exception, including a failed cast
        /// if the file holds another type. In the exception case the message is first shown as a
        /// tooltip, and the caller then uses defaults.
        /// </summary>
        private static SystemSettings Load()
        {
            try
            {
                if (!System.IO.File.Exists(SystemSettingsFilePath))
                {
                    return null;
                }

                byte[] bs = ESBasic.Helpers.FileHelper.ReadFileReturnBytes(SystemSettingsFilePath);
                object obj = ESBasic.Helpers.SerializeHelper.DeserializeBytes(bs, 0, bs.Length);
                return (SystemSettings)obj;
            }
            catch (Exception ex)
            {
                EvteMex.CommonHelper.ShowToolTip(ex.Message);
                return null;
            }
        }
    }
}
