/*
 * Lists the recordings kept in isolated storage and plays the selected one through a MediaElement,
 * with a slider and elapsed and remaining time labels refreshed by a timer. Selecting a row
 * highlights it, stops playback, opens its file and sets up the time labels; a row's play button
 * then toggles between play, pause and continue. The flags isPlay and isPause, the current button,
 * the open stream and the highlighted row are shared by every handler. Before a file is deleted,
 * uploaded or transferred, or the back key is pressed, playback is stopped and the media source
 * and its stream are released, so the file is no longer held open.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using VoiceRecorder.Object;
using Microsoft.Xna.Framework.Audio;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Resources;

namespace VoiceRecorder
{
    public partial class VoiceList : PhoneApplicationPage
    {
        IsolatedStorageFile myIsolatedStorage = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication();
        /// <summary>
        /// The row currently drawn in the highlight color; it is reset to white when another row is
        /// selected.
        /// </summary>
        VoiceRecordObj prevVrObj;

        /// <summary>
        /// isPlay stays true from a play until a stop, including while paused, and isPause is true
        /// only while paused; together they tell a pause apart from a stop.
        /// </summary>
        bool isPlay = false;
        bool isPause = false;
        /// <summary>
        /// The play button of the row being played, whose background image shows play or pause.
        /// </summary>
        System.Windows.Controls.Button curBtn;

        Stream stream;
        SoundEffectInstance soundInstance;
        DispatcherTimer positionTimer = new DispatcherTimer();
        /// <summary>
        /// Added to the remaining time in updateCurTime.
        /// </summary>
        TimeSpan oneSecond = new TimeSpan(0, 0, 1);
        /// <summary>
        /// Full length as "-mm:ss", shown again by resetTime after each stop.
        /// </summary>
        string endTimeStr = String.Empty;

        public ObservableCollection<VoiceRecordObj> vrList { get; set; }
        public VoiceList()
        {
            InitializeComponent();
            initMediaEvent();
            this.BackKeyPress += new EventHandler<System.ComponentModel.CancelEventArgs>(voiceList_BackKeyPress);
            getFileList();
        }
        /// <summary>
        /// 获取文件列表
        /// </summary>
        public void getFileList()
        {
            // The application settings file lives in the same store, so its name is skipped below.
            string[] fileNames = myIsolatedStorage.GetFileNames();
            // With one name or none, the else branch clears the list and shows the empty-list
            // text.
            if (fileNames.Length > 1)
            {
                vrList = new ObservableCollection<VoiceRecordObj>();
                // Sorting and then reversing puts the names in descending order, so the name that
                // sorts last is listed first.
                Array.Sort(fileNames);
                Array.Reverse(fileNames);
                foreach (string name in fileNames)
                {
                    if (name != "__ApplicationSettings")
                    {
                        VoiceRecordObj vrObj = new VoiceRecordObj();
                        vrObj.FileFullName = name;
                        // Fields are taken by position from the '_'-separated name: part 0 is the
                        // date, part 1 the time and part 3 the length. A name with fewer than four
                        // parts makes index 3 throw.
                        vrObj.FileDate = name.Split('_')[0];
                        vrObj.FileTime = name.Split('_')[1];
                        vrObj.FileTimeLength = UtilObj.formatFileTime(name.Split('_')[3]);
                        string customFileName = UtilObj.getFileCustomName(name);
                        vrObj.FileName = UtilObj.formatFileName(customFileName);
                        vrObj.FontColor = "White";
                        vrList.Add(vrObj);
                    }
                }
            }
            else
            {
                if (vrList != null)
                {
                    vrList.Clear();
                }
                isListTextBlock.Visibility = Visibility.Visible;
            }
            // vrList stays null when no list has been built yet, which leaves the list box empty.
            voiceListBox.ItemsSource = vrList;
            // No row is selected after a rebuild, so the three application bar buttons that act on
            // a selection are disabled.
            SetButtonStates(false, false, false);//刷新列表后 菜单为不可用状态
        }
        private void initMediaEvent()
        {
            myMediaElement.MediaOpened += new RoutedEventHandler(myMediaElement_MediaOpened);
            myMediaElement.MediaEnded += new RoutedEventHandler(myMediaElement_MediaEnded);
            positionTimer.Tick += new EventHandler(positionTimer_Tick);
        }
        private void playVoiceFile_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Button btn = (System.Windows.Controls.Button)sender;
            // Selecting a different row runs voiceListBox_SelectionChanged, which also stops
            // playback and opens that row's file.
            voiceListBox.SelectedItem = btn.DataContext;
            // Pressing another row's button while the media is not stopped first stops it, which
            // resets the old button's image and clears isPlay, so the branch below starts the new
            // file.
            if (curBtn != null
                && curBtn != btn
                && myMediaElement.CurrentState != MediaElementState.Stopped)
            {//一首歌播放结束后 停止操作 改变curBtn会导致 playButton背景图不一致问题
                mediaStop();
                curBtn = btn;
            }
            string filePath = btn.Tag.ToString();
            // Once a file has been started, the same button toggles between pause and continue
            // according to the media element's state. A press while the media is still opening
            // also calls Play.
            if (!isPlay)//音频不属于播放状态
            {
                curBtn = btn;//记录当前操作的播放按钮
                setCurFile(filePath);
                mediaPlay();
            }
            else
            {
                if (myMediaElement.CurrentState == MediaElementState.Playing)
                {
                    mediaPause();
                }
                else if (myMediaElement.CurrentState == MediaElementState.Paused)
                {
                    mediaContinue();
                }
                else if (myMediaElement.CurrentState == MediaElementState.Opening)
                {
                    mediaContinue();
                }
            }
        }
        private void voiceDetail_Click(object sender, RoutedEventArgs e)
        {
            mediaStop();
            System.Windows.Controls.Button btn = (System.Windows.Controls.Button)sender;
            voiceListBox.SelectedItem = btn.DataContext;
            string filePath = btn.Tag.ToString();
            string uri = String.Format("/VoiceRecorder;component/VoiceDetail.xaml?fileFullName={0}", Uri.EscapeDataString(filePath));
            NavigationService.Navigate(new Uri(uri, UriKind.Relative));
        }
        /// <summary>
        /// On failure a message is shown and the media element keeps whatever source it had before.
        /// </summary>
        private void setCurFile(string path)
        {
            using (IsolatedStorageFile m_IsolatedStorage = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    // The stream is kept in a field, because the media element reads from it for
                    // as long as it is the source; the one it replaces is closed first.
                    if (stream != null)
                    {
                        stream.Close();
                    }
                    stream = m_IsolatedStorage.OpenFile(path, FileMode.Open, FileAccess.Read);
                    myMediaElement.SetSource(stream);
                }
                catch (Exception)
                {
                    MessageBox.Show("文件打开失败！请刷新列表后重试！", "提示", MessageBoxButton.OK);
                }
            }
        }
        private void mediaPlay()
        {
            positionTimer.Start();
            myMediaElement.Play();
            // The button shows the pause image while audio is playing.
            changeBtnBg(curBtn, "pause");
            isPlay = true;
            isPause = false;
        }
        private void mediaContinue()
        {
            positionTimer.Start();
            myMediaElement.Play();
            changeBtnBg(curBtn, "pause");
            isPlay = true;
            isPause = false;
        }
        /// <summary>
        /// Resets the slider, both flags, the button image and the time labels, so the next press
        /// of any play button loads and starts its file again.
        /// </summary>
        private void mediaStop()
        {
            if (myMediaElement != null)
            {
                myMediaElement.Stop();
                positionTimer.Stop();
                this.mediaSlider.Value = 0;
                isPlay = false;
                isPause = false;
                changeBtnBg(curBtn, "play");

                resetTime();
            }
        }
        private void mediaPause()
        {
            if (myMediaElement != null)
            {
                myMediaElement.Pause();
                positionTimer.Stop();
                changeBtnBg(curBtn, "play");
                // isPlay stays true, so the next press of the same button takes the Paused branch
                // and continues.
                isPause = true;
            }
        }
        void myMediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            mediaStop();
        }
        void myMediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            // Runs after SetSource finishes opening; if play was pressed in the meantime, Play is
            // called again.
            initPlayTime();

            if (isPlay && !isPause)
            {
                myMediaElement.Play();
            }

        }
        private void initPlayTime()
        {
            // The slider works in whole milliseconds, so an 83.5 second file gives a Maximum of
            // 83500 and the label "-01:23". The mm format shows only the minutes component, so a
            // 65 minute file shows "05:00".
            this.mediaSlider.Maximum = (int)myMediaElement.NaturalDuration.TimeSpan.TotalMilliseconds;
            endTimeStr = "-" + myMediaElement.NaturalDuration.TimeSpan.ToString(@"mm\:ss");

            updateTimeText("00:00", endTimeStr);
        }
        void positionTimer_Tick(object sender, EventArgs e)
        {
            // Moves the slider to the media position on each tick, in the same millisecond units
            // as Maximum.
            this.mediaSlider.Value = (int)myMediaElement.Position.TotalMilliseconds;
            updateCurTime();
        }
        private void MenuItemShowFile_Click(object sender, RoutedEventArgs e)
        {
            // Takes the file name from the menu item's Tag, then stops playback and selects the
            // row before opening the detail page.
            MenuItem btn = (MenuItem)sender;
            string filePath = btn.Tag.ToString();
            mediaStop();
            voiceListBox.SelectedItem = btn.DataContext;
            string uri = String.Format("/VoiceRecorder;component/VoiceDetail.xaml?fileFullName={0}", Uri.EscapeDataString(filePath));
            NavigationService.Navigate(new Uri(uri, UriKind.Relative));
        }
        private void MenuItemDeleteFile_Click(object sender, RoutedEventArgs e)
        {
            MenuItem btn = (MenuItem)sender;
            string filePath = btn.Tag.ToString();
            MessageBoxResult mr = MessageBox.Show("确定删除该语音记录？", "提示", MessageBoxButton.OKCancel);
            if (mr == MessageBoxResult.OK)
            {
                deleteFile(filePath);
            }
        }
        private void appbarDelete_Click(object sender, EventArgs e)
        {
            // Reads the file from the list's current selection rather than from a Tag.
            VoiceRecordObj vrObj = (VoiceRecordObj)voiceListBox.SelectedItem;
            string filePath = vrObj.FileFullName;
            MessageBoxResult mr = MessageBox.Show("确定删除该语音记录？", "提示", MessageBoxButton.OKCancel);
            if (mr == MessageBoxResult.OK)
            {
                deleteFile(filePath);
            }
        }
        private void appbarUpload_Click(object sender, EventArgs e)
        {
            mediaStop();
            releaseMediaSource();
            VoiceRecordObj vrObj = (VoiceRecordObj)voiceListBox.SelectedItem;
            string filePath = vrObj.FileFullName;
            string uri = String.Format("/VoiceRecorder;component/Share.xaml?fileFullName={0}", Uri.EscapeDataString(filePath));
            NavigationService.Navigate(new Uri(uri, UriKind.Relative));
        }
        /// <summary>
        /// Playback is stopped and the source released before the delete, so the file is not held
        /// open by the media element. If the file no longer exists, nothing changes and no message
        /// is shown.
        /// </summary>
        private void deleteFile(string fileFullName)
        {
            mediaStop();
            releaseMediaSource();
            using (IsolatedStorageFile m_IsolatedStorage = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    if (m_IsolatedStorage.FileExists(fileFullName))
                    {
                        m_IsolatedStorage.DeleteFile(fileFullName);
                        // The deleted row was highlighted through prevVrObj; clearing it stops the
                        // rebuilt list from recoloring an object that is no longer shown.
                        prevVrObj = null;
                        updateTimeText("00:00", "00:00");
                        // Rebuilding the list also disables the selection buttons, since no row is
                        // selected afterwards.
                        getFileList();
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show("文件删除失败！请刷新列表后重试！", "提示", MessageBoxButton.OK);
                }
            }
        }
        private void voiceListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (prevVrObj != null)
            {
                // Only one row is highlighted at a time: the previous row returns to white before
                // the new one takes the blue color.
                prevVrObj.FontColor = "White";
            }
            VoiceRecordObj vrObj = (VoiceRecordObj)voiceListBox.SelectedItem;
            if (vrObj != null)
            {
                vrObj.FontColor = "#FF1BA1E2";
                prevVrObj = vrObj;
                mediaStop();
                // The file is opened as soon as a row is selected, so the slider range and the
                // remaining time label are ready before play is pressed.
                setCurFile(vrObj.FileFullName);
                initPlayTime();
            }

            // Enable the Delete and Upload buttons.
            SetButtonStates(true, true, true);
        }
        /// <summary>
        /// Buttons are addressed by their position in the application bar, so the order of the
        /// bar's buttons must match these three parameters.
        /// </summary>
        private void SetButtonStates(bool deleteEnabled, bool uploadEnabled, bool transferEnabled)
        {
            (this.ApplicationBar.Buttons[0] as ApplicationBarIconButton).IsEnabled = deleteEnabled;
            (this.ApplicationBar.Buttons[1] as ApplicationBarIconButton).IsEnabled = uploadEnabled;
            (this.ApplicationBar.Buttons[2] as ApplicationBarIconButton).IsEnabled = transferEnabled;
        }
        private void changeBtnBg(Button btn, string type)
        {
            if (btn != null)
            {
                ImageBrush ib = new ImageBrush();
                System.Windows.Media.Imaging.BitmapImage bi = null;
                // Only "play" and "pause" set an image; any other value leaves bi null and the
                // next line throws.
                if (type.Equals("play"))
                {
                    bi = new System.Windows.Media.Imaging.BitmapImage(new Uri("Images/play.png", UriKind.Relative));
                }
                else if (type.Equals("pause"))
                {
                    bi = new System.Windows.Media.Imaging.BitmapImage(new Uri("Images/appbar.transport.pause.rest.png", UriKind.Relative));
                }
                // IgnoreImageCache makes the image load again instead of reusing a cached copy.
                bi.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreImageCache;
                ib.ImageSource = bi;
                btn.Background = ib;
            }
        }
        private void voiceList_BackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The back navigation is not cancelled; the handler only stops playback and releases
            // the file before the page is left.
            mediaStop();
            releaseMediaSource();
        }
        //刷新列表
        private void refreshList_Click(object sender, EventArgs e)
        {
            getFileList();
        }
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            this.setSysTray("正在加载列表...");
        }
        private void setSysTray(string text)
        {
            ProgressIndicator progInd = new ProgressIndicator();
            progInd.Text = text;
            progInd.IsIndeterminate = true;
            progInd.IsVisible = true;
            SystemTray.SetProgressIndicator(this, progInd);
        }

        private void mediaSlider_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Seeks to where the slider was released, and resumes only if playback was running and
            // not paused. The timer is then restarted in every case.
            TimeSpan ts = TimeSpan.FromMilliseconds(mediaSlider.Value);
            myMediaElement.Position = ts;
            if (isPlay && !isPause)
            {
                myMediaElement.Play();
            }
            positionTimer.Start();
        }
        private void mediaSlider_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // While the slider is dragged, the timer is stopped so its ticks do not pull the thumb
            // back. The media is paused and seeked to follow the thumb.
            positionTimer.Stop();
            myMediaElement.Pause();
            TimeSpan ts = TimeSpan.FromMilliseconds(mediaSlider.Value);
            myMediaElement.Position = ts;
            updateCurTime();
        }

        private void updateCurTime()
        {
            string sT;
            string lT;
            // No labels are changed during the first second. For example, with a duration of 83.5
            // s and a position of 10.2 s, the labels read "00:10" and "-01:14" (83.5 + 1 - 10.2 =
            // 74.3 s).
            if (myMediaElement.Position.TotalSeconds >= 1)
            {//防止 最后不足一秒的进度时间出现错误
                sT = myMediaElement.Position.ToString(@"mm\:ss");
                lT = "-" + (myMediaElement.NaturalDuration.TimeSpan + oneSecond - myMediaElement.Position).ToString(@"mm\:ss");
                updateTimeText(sT, lT);
            }
        }
        private void resetTime()
        {
            updateTimeText("00:00", endTimeStr);
        }
        private void updateTimeText(string startText, string endText)
        {
            startTime.Text = startText;
            leftTime.Text = endText;
        }
        /// <summary>
        /// 释放MediaElement源
        /// </summary>
        private void releaseMediaSource()
        {
            // Clearing the source and closing its stream let go of the open file before it is
            // deleted or handed to another page.
            myMediaElement.Source = null;
            if (stream != null)
            {
                stream.Close();
            }
            // Both labels are zeroed, because the length of the released file no longer applies.
            updateTimeText("00:00", "00:00");
        }
        private void fileTrans_Click(object sender, EventArgs e)
        {
            mediaStop();
            releaseMediaSource();
            VoiceRecordObj vrObj = (VoiceRecordObj)voiceListBox.SelectedItem;
            string filePath = vrObj.FileFullName;
            // The file name is escaped so any character in it survives as one query-string value
            // for the transfer page.
            string uri = String.Format("/VoiceRecorder;component/FileTransfer.xaml?fileFullName={0}", Uri.EscapeDataString(filePath));
            NavigationService.Navigate(new Uri(uri, UriKind.Relative));
        }

        private void fileTranSet_Click(object sender, EventArgs e)
        {
            // Opens the settings page that stores the transfer host and port.
            NavigationService.Navigate(new Uri("/VoiceRecorder;component/FileTransSetting.xaml", UriKind.Relative));
        }

    }
}
