/*
 * A WPF settings panel that loads stored preferences and the detected camera, microphone and
 * speaker lists into its controls, and writes control changes back to the SystemSettings
 * singleton. The constructor fills every control from the settings, clamps stale device indices,
 * saves, and only then sets isInitialize. After that, the change handlers call UpdateSetUp, which
 * copies every control value into the settings, applies device indices to the multimedia manager
 * and saves. Other buttons open device-test, logout-confirm and hot-key dialogs, and the hot-key
 * dialog's result is persisted. For each device type, the collapsed-or-visible state of its "no
 * device" label is what later tells the code whether that device type has any entries.
 */
namespace GaltaVex.Controls
{
    using Lsj.Util.Win32;
    using OMCS;
    using OMCS.Passive;
    using OMCS.Tools;
    using EvteMex;
    using GaltaVex;
    using GaltaVex.Views;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class SystemSettingBox : UserControl
    {
        /// <summary>
        /// Stays false until the constructor has finished filling the controls, so UpdateSetUp
        /// writes nothing while the initial values are being assigned.
        /// </summary>
        private bool isInitialize;
        /// <summary>
        /// P/Invoke declaration of the user32 SendMessage function, with the last Win32 error kept
        /// for Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("user32", CharSet = CharSet.Auto, SetLastError=true)]
        public static extern int SendMessage(IntPtr hWnd, uint Msg, int wParam, IntPtr lParam);
        /// <summary>
        /// Win32 button message that turns the elevation shield icon on or off when sent through
        /// SendMessage.
        /// </summary>
        public const uint BCM_SETSHIELD = 0x0000160c;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SystemSettingBox()
        {
            this.InitializeComponent();
            HotKeyModel modle = SystemSettings.Singleton.HotKeyData;
            this.hotKeySettingBtn.Content = modle.GetString();
            // Each device list is bound to its combo box. An empty list hides the combo box and
            // shows the matching label in its place.
            List<CameraInformation> cameras = Camera.GetCameras();
            this.skinComboBox_camera.ItemsSource = cameras;
            if (cameras.Any<CameraInformation>())
            {
                this.skinComboBox_camera_lable.Visibility = Visibility.Collapsed;
                this.skinComboBox_camera.Visibility = Visibility.Visible;
            }
            else
            {
                this.skinComboBox_camera_lable.Visibility = Visibility.Visible;
                this.skinComboBox_camera.Visibility = Visibility.Collapsed;
            }
            // A stored index past the end of the list is reset to 0 and saved. For example,
            // WebcamIndex 2 with two cameras becomes 0, and the first camera is selected. With no
            // cameras nothing is selected, so SelectedIndex stays -1.
            if (SystemSettings.Singleton.WebcamIndex < cameras.Count)
            {
                this.skinComboBox_camera.SelectedIndex = SystemSettings.Singleton.WebcamIndex;
            }
            else
            {
                SystemSettings.Singleton.WebcamIndex = 0;
                if (cameras.Count > 0)
                {
                    this.skinComboBox_camera.SelectedIndex = 0;
                }
            }
            #region GaltaVex.Controls.SystemSettingBox.SystemSettingBox
            // Shows a fixed prefix followed by the UpdateVersionTime value.
            this.versionTime.Text = ("公测版" + SystemSettings.UpdateVersionTime);
            // The radio button shows the inverse of ExitWhenCloseMainForm, so when it is checked
            // the setting is false.
            this.skinRadioButton_hide.IsChecked = new bool?(!SystemSettings.Singleton.ExitWhenCloseMainForm);
            this.skinCheckBox_autoRun.IsChecked = new bool?(SystemSettings.Singleton.AutoRun);
            this.skinCheckBox_autoLogin.IsChecked = new bool?(SystemSettings.Singleton.AutoLogin);
            this.skinCheckBox_ring.IsChecked = new bool?(SystemSettings.Singleton.PlayAudio4Message);
            this.skinCheckBox_lastWords.IsChecked = new bool?(SystemSettings.Singleton.LoadLastWordsWhenChatFormOpened);
            List<MicrophoneInformation> microphones = SoundDevice.GetMicrophones();
            this.skinComboBox_mic.ItemsSource = microphones;
            bool flag2 = microphones.Any<MicrophoneInformation>();
            if (flag2)
            {
                this.skinComboBox_mic_lable.Visibility = Visibility.Collapsed;
                this.skinComboBox_mic.Visibility = Visibility.Visible;
            }
            else
            {
                this.skinComboBox_mic_lable.Visibility = Visibility.Visible;
                this.skinComboBox_mic.Visibility = Visibility.Collapsed;
            }
            if (SystemSettings.Singleton.MicrophoneIndex < microphones.Count)
            {
                this.skinComboBox_mic.SelectedIndex = SystemSettings.Singleton.MicrophoneIndex;
            }
            else
            {
                SystemSettings.Singleton.MicrophoneIndex = 0;
                if (microphones.Count > 0)
                {
                    this.skinComboBox_mic.SelectedIndex = 0;
                }
            }
            List<SpeakerInformation> speakers = SoundDevice.GetSpeakers();
            this.skinComboBox_speaker.ItemsSource = speakers;
            bool flag3 = speakers.Any<SpeakerInformation>();
            if (flag3)
            {
                this.speaker_lable.Visibility = Visibility.Collapsed;
                this.skinComboBox_speaker.Visibility = Visibility.Visible;
            }
            else
            {
                this.speaker_lable.Visibility = Visibility.Visible;
                this.skinComboBox_speaker.Visibility = Visibility.Collapsed;
            }
            if (SystemSettings.Singleton.SpeakerIndex < speakers.Count)
            {
                this.skinComboBox_speaker.SelectedIndex = SystemSettings.Singleton.SpeakerIndex;
            }
            else
            {
                SystemSettings.Singleton.SpeakerIndex = 0;
                if (speakers.Count > 0)
                {
                    this.skinComboBox_speaker.SelectedIndex = 0;
                }
            }
            // Saves here so that any index reset above is written out even if the user changes
            // nothing.
            SystemSettings.Singleton.Save();
            // Set last, so a control event raised by the assignments above does not overwrite the
            // settings with a half-filled form.
            this.isInitialize = true;
            #endregion
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateSetUp()
        {
            // Returns without doing anything until construction is complete.
            if (isInitialize)
            {
                // Compares the nullable IsChecked with the stored value before AutoRun is
                // overwritten. For example, stored false with the box checked gives true. Because
                // of lifted comparison, a null IsChecked also counts as a change.
                bool success2 = this.skinCheckBox_autoRun.IsChecked != SystemSettings.Singleton.AutoRun;
                SystemSettings.Singleton.AutoRun = this.skinCheckBox_autoRun.IsChecked.GetValueOrDefault();
                // SelectedIndex is -1 when a list is empty. The multimedia manager is protected
                // from that value because the visible label skips the matching assignment below.
                SystemSettings.Singleton.WebcamIndex = this.skinComboBox_camera.SelectedIndex;
                SystemSettings.Singleton.MicrophoneIndex = this.skinComboBox_mic.SelectedIndex;
                SystemSettings.Singleton.SpeakerIndex = this.skinComboBox_speaker.SelectedIndex;
                // Negating a null IsChecked gives null, which GetValueOrDefault turns into false.
                SystemSettings.Singleton.ExitWhenCloseMainForm = (!this.skinRadioButton_hide.IsChecked).GetValueOrDefault();
                SystemSettings.Singleton.AutoLogin = this.skinCheckBox_autoLogin.IsChecked.GetValueOrDefault();
                SystemSettings.Singleton.PlayAudio4Message = this.skinCheckBox_ring.IsChecked.GetValueOrDefault();
                SystemSettings.Singleton.LoadLastWordsWhenChatFormOpened = this.skinCheckBox_lastWords.IsChecked.GetValueOrDefault();
                // Any exception from the multimedia manager is discarded, so the save below still
                // runs.
                try
                {
                    if (this.skinComboBox_camera_lable.Visibility != Visibility.Visible)
                    {
                        MultimediaManagerFactory.GetSingleton().CameraDeviceIndex = SystemSettings.Singleton.WebcamIndex;
                    }
                    if (this.skinComboBox_mic_lable.Visibility != Visibility.Visible)
                    {
                        MultimediaManagerFactory.GetSingleton().MicrophoneDeviceIndex = SystemSettings.Singleton.MicrophoneIndex;
                    }
                    if (this.speaker_lable.Visibility != Visibility.Visible)
                    {
                        MultimediaManagerFactory.GetSingleton().SpeakerIndex = SystemSettings.Singleton.SpeakerIndex;
                    }
                }
                catch (Exception)
                {
                }
                SystemSettings.Singleton.Save();
                // The auto-run branch runs only when the auto-run box actually changed in this
                // call.
                if (success2)
                {
                    // If isWin7Hight is false, only a tooltip message is shown and nothing is
                    // started.
                    if (!isWin7Hight())
                    {
                        CommonHelper.ShowToolTip("自启动必须使用Administrator账户操作，请以Administrator账户登录,或此账号设置为Administrator并重新启动程序以应用此设置");
                    }
                    else
                    {
                        string Text2 = @"""autoAuthorization"":""{0}""";
                        // AutoRun is formatted as 0 or 1. For example, true yields
                        // "autoAuthorization":"1", which is passed as the argument string to
                        // Process.Start together with the client\config.json path under the
                        // application base directory.
                        string json = string.Format(Text2, Convert.ToInt32(SystemSettings.Singleton.AutoRun));
                        string configPath = AppDomain.CurrentDomain.BaseDirectory + @"\client\config.json";
                        Process.Start(configPath, json);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool isWin7Hight()
        {
            // Returns true when the running OS version is 6.1.0 or higher. For example, 6.0
            // compares lower and gives false, while 10.0 gives true.
            bool flag2 = Environment.OSVersion.Version.CompareTo(new Version("6.1.0")) >= 0;
            return flag2 ? true : false;
        }

        #region TriggerMethod
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            // Pushes the stored indices (not the current control values) to the multimedia manager
            // and saves, skipping any device type whose "no device" label is shown. Failures are
            // discarded, so the test dialog still opens.
            try
            {
                if (this.skinComboBox_camera_lable.Visibility != Visibility.Visible)
                {
                    MultimediaManagerFactory.GetSingleton().CameraDeviceIndex = SystemSettings.Singleton.WebcamIndex;
                }
                if (this.skinComboBox_mic_lable.Visibility != Visibility.Visible)
                {
                    MultimediaManagerFactory.GetSingleton().MicrophoneDeviceIndex = SystemSettings.Singleton.MicrophoneIndex;
                }
                if (this.speaker_lable.Visibility != Visibility.Visible)
                {
                    MultimediaManagerFactory.GetSingleton().SpeakerIndex = SystemSettings.Singleton.SpeakerIndex;
                }
                SystemSettings.Singleton.Save();
            }
            catch (Exception)
            {
            }
            // Blocks the UI thread for 100 ms before the modal DeviceTest window is shown.
            System.Threading.Thread.Sleep(100);
            DeviceTest frm = new DeviceTest();
            frm.ShowDialog();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void btn_logout_Click(object sender, RoutedEventArgs e)
        {
            bool? dialogResult = new MessageBoxWindow("提示", "确任要退出登录吗", ButtonEnum.YesNo).ShowDialog();
            // A null dialog result, such as closing the window, counts as "no".
            bool isCompleted = dialogResult.GetValueOrDefault();
            if (isCompleted)
            {
                // Runs only when the user confirms; the main window handles the return to login.
                App.MainWindow.ReloadLogin();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void hotKeySettingBtn_Click(object sender, RoutedEventArgs e)
        {
            HotKeySetting dialog = new HotKeySetting();

            bool? dialogResult = dialog.ShowDialog();
            bool isCompleted = dialogResult.GetValueOrDefault();

            if (isCompleted)
            {
                // Stores the dialog's inputHotKey, saves it, refreshes the button text from the
                // saved model, and then has the main window register the hot key again.
                SystemSettings.Singleton.HotKeyData = dialog.inputHotKey;
                SystemSettings.Singleton.Save();
                this.hotKeySettingBtn.Content = SystemSettings.Singleton.HotKeyData.GetString();
                App.MainWindow.AppRegisterHotKey();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void skinRadioButton_hide_Checked(object sender, RoutedEventArgs e)
        {
            // Each of these handlers has the same effect: it re-reads every control through
            // UpdateSetUp, not only the one that raised the event.
            UpdateSetUp();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void skinComboBox_camera_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateSetUp();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void skinCheckBox_ring_Checked(object sender, RoutedEventArgs e)
        {
            UpdateSetUp();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void skinCheckBox_ring_Unchecked(object sender, RoutedEventArgs e)
        {
            UpdateSetUp();
        }
        #endregion
    }
}
