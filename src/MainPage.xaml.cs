/*
 * Records microphone audio into an in-memory WAV stream and saves it to isolated storage. Pressing
 * record writes a 44-byte PCM header (unless resuming after a pause) and starts the microphone.
 * Each BufferReady then appends one second of samples, while a 33 ms timer pumps
 * FrameworkDispatcher.Update so that those events are raised. A one-second timer adds up elapsed
 * time and unlocks pause and stop. Stop patches the header sizes, saves the stream under a name
 * built from its duration and opens the recording list. isPause, the stream and totalTime are the
 * state shared by these handlers.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using VoiceRecorder.Object;

namespace VoiceRecorder
{
    public partial class MainPage : PhoneApplicationPage
    {

        #region 全局变量

        /// <summary>
        /// Filled by the microphone on each BufferReady; recordButton_Click sizes it to hold
        /// exactly one BufferDuration of samples.
        /// </summary>
        byte[] buffer;
        BitmapImage blankImage;
        BitmapImage microphoneImage;
        BitmapImage speakerImage;

        /// <summary>
        /// Elapsed-time clock: each tick adds the real time since previousTick to totalTime, so the
        /// display stays accurate even if ticks arrive late.
        /// </summary>
        DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        TimeSpan totalTime = new TimeSpan(0);
        DateTime previousTick = DateTime.MinValue;

        Microphone microphone = Microphone.Default;
        /// <summary>
        /// Holds the whole recording, header first; it is kept across pauses so that resumed audio
        /// is appended to the same data.
        /// </summary>
        MemoryStream stream = new MemoryStream();

        /// <summary>
        /// Set when recording is paused with its audio kept; it tells the next record press to
        /// append instead of restarting, and saveRecord clears it.
        /// </summary>
        Boolean isPause = false;
        /// <summary>
        /// Mirrors the allowIdleRecord setting; when false, locking the phone pauses recording.
        /// </summary>
        Boolean isLockRec = false;

        #endregion

        #region 基础方法

        public MainPage()
        {
            // lockCheck runs before loadSettings because on first use it writes allowIdleRecord,
            // which loadSettings then copies into isLockRec.
            InitializeComponent();
            // 首次使用时询问是否允许锁屏录音
            lockCheck();
            // 加载用户设置
            loadSettings();
            // 计时设置
            timer.Tick += Timer_Tick;
            // UI刷新
            DispatcherTimer dt = new DispatcherTimer();
            // XNA's Microphone raises BufferReady only while FrameworkDispatcher.Update is being
            // pumped; this timer does that about 30 times a second for the page's lifetime.
            dt.Interval = TimeSpan.FromMilliseconds(33);
            dt.Tick += new EventHandler(dt_Tick);
            dt.Start();
            // 录音设置
            microphone.BufferReady += new EventHandler<EventArgs>(microphone_BufferReady);
            // 其他界面设置
            blankImage = new BitmapImage(new Uri("Images/blank.png", UriKind.RelativeOrAbsolute));
            microphoneImage = new BitmapImage(new Uri("Images/microphone.png", UriKind.RelativeOrAbsolute));
            speakerImage = new BitmapImage(new Uri("Images/speaker.png", UriKind.RelativeOrAbsolute));
        }

        //加载用户设置
        private void loadSettings()
        {
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

            bool allowIdle;
            // When the key is absent, isLockRec keeps its default of false.
            if (settings.TryGetValue<bool>("allowIdleRecord", out allowIdle))
            {
                isLockRec = allowIdle;
            }
        }

        // 手机锁屏监听
        private void frame_Obscured(object sender, ObscuredEventArgs e)
        {
            // Only a screen lock triggers the pause, and only when lock-screen recording was
            // declined.
            if (e.IsLocked && !isLockRec)
            {
                RecordPause();
            }
        }
        // 手机解锁监听
        private void frame_Unobscured(object sender, EventArgs e)
        {
        }

        //定时刷新界面
        void dt_Tick(object sender, EventArgs e)
        {
            try
            {
                // Exceptions from the update are swallowed, so the tick never passes them on to
                // the app's unhandled-exception handler.
                FrameworkDispatcher.Update();
            }
            catch
            {
            }

        }
        // 录音设备准备完毕
        void microphone_BufferReady(object sender, EventArgs e)
        {
            // Copies the latest second of samples out of the microphone and appends the whole
            // buffer to the recording stream.
            microphone.GetData(buffer);
            stream.Write(buffer, 0, buffer.Length);
        }

        #endregion

        #region 点击事件

        // 录音：按钮点击事件
        private void recordButton_Click(object sender, EventArgs e)
        {

            setSysTray("正在录音...");
            showRecImgs();
            // 1s内控件锁定
            if (totalTime.Seconds < 1)
            {
                // Before the first second has elapsed, every button is locked; ShowCurrentTime
                // enables stop and pause once totalTime reaches one second.
                SetButtonStates(recordEnabled: false, stopEnabled: false, pauseEnabled: false);
            }
            else
            {
                SetButtonStates(recordEnabled: false, stopEnabled: true, pauseEnabled: true);
            }

            // 记录开始录音时间
            previousTick = DateTime.UtcNow;
            // previousTick is reset just before the timer starts, so time spent paused is not
            // added to totalTime.
            StartTimer();

            // One-second buffers: for example, at a 16000 Hz rate with 16-bit samples,
            // GetSampleSizeInBytes gives 32000 bytes per BufferReady.
            microphone.BufferDuration = TimeSpan.FromMilliseconds(1000);
            try
            {
                buffer = new byte[microphone.GetSampleSizeInBytes(microphone.BufferDuration)];
            }
            catch (Exception)
            {
                MessageBox.Show("声音获取失败，请重试！", "提示", MessageBoxButton.OK);
            }
           
            //暂停后如果之前有录制，继续录制
            if (isPause)
            {
                // When resuming, the stream keeps its contents and new audio is appended after the
                // existing data.
                stream.SetLength(stream.Length);
            }
            else
            {
                // For a fresh recording, earlier contents are discarded before a new header is
                // written.
                stream.SetLength(0);
            }
            if (!isPause)
            {
                // The header is written with zero sizes; UpdateWavHeader fills them in on stop.
                WriteWavHeader(stream, microphone.SampleRate);
            }
            microphone.Start();
        }

        //停止按钮：停止设备播放、录音
        private void stopButton_Click(object sender, EventArgs e)
        {
            if (microphone.State == MicrophoneState.Started)
            {
                ResetContents();
                // Header sizes are patched before saving, so the file reports the final data
                // length, including audio recorded across pauses.
                UpdateWavHeader(stream);
                microphone.Stop();
                saveRecord();
            }
            else if (microphone.State == MicrophoneState.Stopped)
            {
                ResetContents();
                UpdateWavHeader(stream);
                microphone.Stop();
                saveRecord();
            }
            // Whichever branch ran, the page returns to the idle state with only record enabled.
            SetButtonStates(recordEnabled: true, stopEnabled: false, pauseEnabled: false);
        }

        // 暂停按钮
        private void pauseButton_Click(object sender, EventArgs e)
        {
            RecordPause();
        }

        //暂停录音方法，对应于自动暂停与手动暂停
        private void RecordPause()
        {
            setSysTray("录音已暂停");
            //停止录制
            if (microphone.State == MicrophoneState.Started)
            {
                // Stopping the microphone ends BufferReady events but keeps the stream, and
                // isPause makes the next record press append to it.
                microphone.Stop();
                isPause = true;
                StopTimer();
            }
            // The buttons are set even when the microphone was not running, so an automatic pause
            // on lock also leaves record and stop available.
            SetButtonStates(recordEnabled: true, pauseEnabled: false, stopEnabled: true);
        }

        //计时与录音率
        private void timeCounter()
        {

        }
        private void voiceRate()
        {
            int d = microphone.SampleRate;
        }

        //按钮控制
        private void SetButtonStates(bool recordEnabled, bool stopEnabled, bool pauseEnabled)
        {
            (base.ApplicationBar.Buttons[0] as ApplicationBarIconButton).IsEnabled = recordEnabled;
            (base.ApplicationBar.Buttons[1] as ApplicationBarIconButton).IsEnabled = stopEnabled;
            (base.ApplicationBar.Buttons[2] as ApplicationBarIconButton).IsEnabled = pauseEnabled;
            // Expects the application bar to hold record, stop and pause as its first three
            // buttons; the on-page microphone button follows the record state.
            microphoneBtn.IsEnabled = recordEnabled;
        }

        //保存文件
        private void saveRecord()
        {
            setSysTray("正在保存...");
            // The duration is computed from the full stream length, header included, and its tick
            // count is passed to FileCreater.creatFileName to build the file name.
            TimeSpan ts = microphone.GetSampleDuration((int)stream.Length);
            String wavName = FileCreater.creatFileName(ts.Ticks.ToString());
            byte[] bt = stream.ToArray();
            using (IsolatedStorageFile isolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    // FileMode.Create overwrites any existing file with the same name.
                    using (IsolatedStorageFileStream fileStream = new IsolatedStorageFileStream(wavName, System.IO.FileMode.Create, isolatedStorage))
                    {
                        fileStream.Write(bt, 0, bt.Length);
                        fileStream.Close();
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show("文件写入失败！", "提示", MessageBoxButton.OK);
                }
            }
            // Clearing isPause makes the next recording start a new stream instead of appending to
            // the saved one.
            isPause = false;
            hideRecImgs();
            NavigationService.Navigate(new Uri("/VoiceRecorder;component/VoiceList.xaml", UriKind.Relative));
        }

        //写wav文件头文件
        public void WriteWavHeader(Stream stream, Int32 sampleRate)
        {
            var encoding = System.Text.Encoding.UTF8;

            // Builds the 44-byte PCM header: the RIFF chunk, a 16-byte fmt chunk, then the data
            // chunk header.
            stream.Write(encoding.GetBytes("RIFF"), 0, 4);
            // RIFF size placeholder at offset 4, patched later by UpdateWavHeader.
            stream.Write(BitConverter.GetBytes(0), 0, 4);
            stream.Write(encoding.GetBytes("WAVE"), 0, 4);
            stream.Write(encoding.GetBytes("fmt "), 0, 4);
            stream.Write(BitConverter.GetBytes(16), 0, 4);
            // Audio format 1 (PCM), followed by a channel count of one.
            stream.Write(BitConverter.GetBytes((short)1), 0, 2);
            stream.Write(BitConverter.GetBytes((short)1), 0, 2);
            stream.Write(BitConverter.GetBytes(sampleRate), 0, 4);
            // Byte rate is sampleRate × 2 bytes per mono 16-bit sample, so 16000 Hz gives 32000.
            stream.Write(BitConverter.GetBytes(sampleRate * 2), 0, 4);
            // Block align of 2 bytes and 16 bits per sample, matching the microphone's 16-bit mono
            // output.
            stream.Write(BitConverter.GetBytes((short)2), 0, 2);
            stream.Write(BitConverter.GetBytes((short)16), 0, 2);
            stream.Write(encoding.GetBytes("data"), 0, 4);
            // Data size placeholder at offset 40, patched later by UpdateWavHeader.
            stream.Write(BitConverter.GetBytes(0), 0, 4);
        }

        //更新wav头
        public void UpdateWavHeader(Stream stream)
        {
            if (!stream.CanSeek) throw new Exception("Can't seek stream to update wav header");

            var oldPos = stream.Position;

            // ChunkSize  36 + SubChunk2Size
            stream.Seek(4, SeekOrigin.Begin);
            // The RIFF size is everything after the first 8 bytes, so a 32044-byte stream gets
            // 32036.
            stream.Write(BitConverter.GetBytes((int)(stream.Length - 8)), 0, 4);

            // Subchunk2Size == NumSamples * NumChannels * BitsPerSample/8 This is the number of bytes in the data.
            stream.Seek(40, SeekOrigin.Begin);
            // The data size excludes the 44-byte header, so the same 32044-byte stream gets 32000.
            stream.Write(BitConverter.GetBytes((int)(stream.Length - 44)), 0, 4);

            // Restores the position so that later writes continue where they left off.
            stream.Seek(oldPos, SeekOrigin.Begin);
        }

        //左上角录音列表按钮，查看录音文件
        private void vlistBtn_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/VoiceRecorder;component/VoiceList.xaml", UriKind.Relative));
        }

        //开始计时
        private void StartTimer()
        {
            timer.Start();
        }
        //停止计时
        private void StopTimer()
        {
            timer.Stop();
        }
        //显示当前时间
        private void ShowCurrentTime()
        {
            // Formats as hh:mm:ss with escaped colons, for example 00:01:05.
            timeCount.Text = totalTime.ToString(@"hh\:mm\:ss");

            //1s后释放暂停键
            if (totalTime.Seconds >= 1)
            {
                // Once totalTime shows at least one second, pause and stop become available while
                // record stays disabled.
                SetButtonStates(recordEnabled: false, pauseEnabled: true, stopEnabled: true);
            }
        }
        private void Timer_Tick(object sender, EventArgs e)
        {
            // delta is measured from the last tick, or from the record press, and previousTick
            // moves forward by it so that the next delta starts from now.
            TimeSpan delta = DateTime.UtcNow - previousTick;
            previousTick += delta;
            totalTime += delta;

            ShowCurrentTime();
        }

        //重置计时器
        private void ResetContents()
        {
            timer.Stop();
            // Clearing totalTime makes the next recording count from zero, and ShowCurrentTime
            // then displays 00:00:00.
            totalTime = TimeSpan.Zero;
            ShowCurrentTime();
        }

        //拦截返回按钮，防止用户误触
        private void MainPage_BackKeyPress(object sender, CancelEventArgs e)
        {
            MessageBoxResult rst = MessageBox.Show("确定退出语音记录器？", "提示", MessageBoxButton.OKCancel);
            if (rst == MessageBoxResult.Cancel)
            {
                // Cancelling the back press keeps the app open; OK lets navigation leave the page.
                e.Cancel = true;
            }
        }

        //sys progress
        private void setSysTray(String text)
        {
            // A new indeterminate indicator replaces whatever status text was shown before.
            ProgressIndicator progInd = new Microsoft.Phone.Shell.ProgressIndicator();
            progInd.Text = text;
            progInd.IsIndeterminate = true;
            progInd.IsVisible = true;
            SystemTray.SetProgressIndicator(this, progInd);
        }

        private void showRecImgs()
        {
            // showRecImgs and hideRecImgs toggle the tray and the elapsed-time label together
            // around a recording session.
            SystemTray.IsVisible = true;
            timeCount.Visibility = Visibility.Visible;
        }
        private void hideRecImgs()
        {
            SystemTray.IsVisible = false;
            timeCount.Visibility = Visibility.Collapsed;
        }

        // 关于界面
        private void aboutBtn_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/VoiceRecorder;component/About.xaml", UriKind.Relative));
        }



        //首次使用时询问是否允许锁屏录音
        private void lockCheck()
        {
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            // Only the presence of the firstTime key is checked, not its value; it marks that the
            // prompt has been answered.
            if (!settings.Contains("firstTime"))
            {
                MessageBoxResult mRst = MessageBox.Show("您是第一次使用本App,是否开启锁屏录间", "Welcome", MessageBoxButton.OKCancel);
                if (mRst == MessageBoxResult.OK)
                {
                    settings["allowIdleRecord"] = true;
                }
                else
                {
                    settings["allowIdleRecord"] = false;
                }

                settings["firstTime"] = false;
                settings.Save();
            }

            // The stored value is read back through ToString and parsed, so a stored boolean gives
            // true or false.
            if (bool.Parse(settings["allowIdleRecord"].ToString()))
            {
                // Turning off application idle detection lets the app keep running under the lock
                // screen.
                PhoneApplicationService.Current.ApplicationIdleDetectionMode = IdleDetectionMode.Disabled;
            }
            else
            {
                PhoneApplicationService.Current.ApplicationIdleDetectionMode = IdleDetectionMode.Enabled;
            }
        }
        // 系统设置界面
        private void settingsBtn_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/VoiceRecorder;component/Settings.xaml", UriKind.Relative));
        }
        // 进入界面加载监听
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            //锁屏
            PhoneApplicationFrame rootFrame = (PhoneApplicationFrame)Application.Current.RootVisual;
            // Loaded comes again each time the page is returned to, so the handlers are removed
            // before they are added, and the root frame holds one pair.
            rootFrame.Obscured -= new EventHandler<ObscuredEventArgs>(frame_Obscured);
            rootFrame.Unobscured -= new EventHandler(frame_Unobscured);
            rootFrame.Obscured += new EventHandler<ObscuredEventArgs>(frame_Obscured);
            rootFrame.Unobscured += new EventHandler(frame_Unobscured);
        }

        private void reviewBtn_Click(object sender, EventArgs e)
        {
            // Opens the store's review page for this app.
            Microsoft.Phone.Tasks.MarketplaceReviewTask marketplaceReviewTask = new Microsoft.Phone.Tasks.MarketplaceReviewTask();
            marketplaceReviewTask.Show();
        }
        #endregion
    }
}
