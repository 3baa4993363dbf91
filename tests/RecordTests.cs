/*
 * Feeds the app a WAV file named by an environment variable as microphone input, then checks the
 * saved file's header and data. It also checks pause and resume, the lock-screen setting, and the
 * list of stored recordings. The constructor writes the input before each test's Start, so the app
 * reads known bytes that AssertRecording later compares.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace VoiceRecorder.Tests
{
    public class RecordTests : AppTest
    {
        readonly byte[] samples = Samples(4);

        public RecordTests()
        {
            string input = Path.Combine(Path.GetTempPath(), "voicerecorder-microphone.wav");
            File.WriteAllBytes(input, Wav(samples));
            Environment.SetEnvironmentVariable("MICROPHONE_INPUT", input);
        }

        // A valid 16 kHz 16-bit mono WAV whose data is the microphone's first samples, in order.
        void AssertRecording(byte[] file, int dataLength)
        {
            // Offsets follow the 44-byte canonical WAV header: RIFF size at 4 is the file length
            // less 8, channel count at 22, sample rate at 24, bits per sample at 34 and data size
            // at 40.
            Assert.Equal("RIFF", Encoding.ASCII.GetString(file, 0, 4));
            Assert.Equal(file.Length - 8, BitConverter.ToInt32(file, 4));
            Assert.Equal(1, BitConverter.ToInt16(file, 22));
            Assert.Equal(16000, BitConverter.ToInt32(file, 24));
            Assert.Equal(16, BitConverter.ToInt16(file, 34));
            Assert.Equal(file.Length - 44, BitConverter.ToInt32(file, 40));
            // At 16000 samples of 2 bytes each, one second of audio is 32000 data bytes.
            Assert.Equal(dataLength, file.Length - 44);
            Assert.Equal(samples.Take(dataLength), file.Skip(44));
        }

        [Fact]
        public void RecordingIsSavedAsAWavOfTheMicrophoneSamples()
        {
            // No settings are stored here, so "ok" first answers the start-up question.
            Start("ok", "tap recordButton");
            string shown = Show();
            Assert.Contains("tray: 正在录音...", shown);
            Assert.Contains("timeCount: 00:00:00", shown);
            // Stop stays disabled until the first second has been counted.
            Assert.Contains("stopButton: 停止 (disabled)", shown);

            Run("wait 1.2");
            shown = Show();
            Assert.Contains("timeCount: 00:00:01", shown);
            Assert.DoesNotContain("stopButton: 停止 (disabled)", shown);
            Assert.DoesNotContain("pauseButton: 暂停 (disabled)", shown);
            Run("tap stopButton");

            Assert.Equal("VoiceList", PageName);
            string name = Assert.Single(Recordings());
            Assert.Matches(@"^\d{4}-\d\d-\d\d_\d\d-\d\d-\d\d_\d\d-\d\d_\d+_vc\.wav$", name);
            // 1.2 s of recording is saved as 32000 bytes, exactly one second.
            AssertRecording(ReadStored(name), 32000);
        }

        [Fact]
        public void PauseAndResumeGoIntoOneRecording()
        {
            Start("ok", "tap recordButton", "wait 1.2", "tap pauseButton");
            string shown = Show();
            Assert.Contains("tray: 录音已暂停", shown);
            Assert.DoesNotContain("recordButton: 录音 (disabled)", shown);

            Run("wait 0.3", "tap recordButton", "wait 1.2", "tap stopButton");

            // Both 1.2 s spans end up in one file of 64000 bytes, two seconds, continuing the same
            // samples in order, since AssertRecording compares against the start of the input.
            AssertRecording(ReadStored(Assert.Single(Recordings())), 64000);
        }

        [Theory]
        [InlineData(false, "录音已暂停")]
        [InlineData(true, "正在录音...")]
        public void LockPausesRecordingOnlyWhenLockScreenRecordingIsOff(bool allowIdleRecord, string tray)
        {
            StoreSettings(allowIdleRecord);

            // The theory's tray text shows whether locking paused recording under each stored
            // setting.
            Start("tap recordButton", "lock");

            Assert.Contains("tray: " + tray, Show());
        }

        [Fact]
        public void ListShowsRecordingsNewestFirstAndReloads()
        {
            StoreSettings(false);
            StoreRecording(new DateTime(2026, 12, 1, 8, 30, 0), 3);
            // 65 seconds appears as one minute and five seconds, and a stored title replaces the
            // time-based one.
            StoreRecording(new DateTime(2026, 12, 2, 9, 15, 20), 65, "memo");

            Start("tap vlistBtn");
            string shown = Show();
            Assert.Contains("row 0: playBtn=Images/play.png | memo (White) | 2026-12-02 (White) | 09-15-20 (White) | 1 分 5 秒 (White) | detailBtn=详情", shown);
            Assert.Contains("row 1: playBtn=Images/play.png | 08-30 (White) | 2026-12-01 (White) | 08-30-00 (White) | 3 秒 (White) | detailBtn=详情", shown);
            Assert.DoesNotContain("isListTextBlock", shown);

            StoreRecording(new DateTime(2026, 12, 3, 10, 0, 0), 1);
            // A recording stored after the list was shown is picked up by refresh and, being
            // newest, becomes row 0.
            Run("tap refreshList");

            Assert.Contains("row 0: playBtn=Images/play.png | 10-00 (White) | 2026-12-03 (White) | 10-00-00 (White) | 1 秒 (White)", Show());
        }

        [Fact]
        public void EmptyListSaysSo()
        {
            StoreSettings(false);

            Start("tap vlistBtn");

            string shown = Show();
            Assert.Contains("isListTextBlock: 暂无录音", shown);
            Assert.DoesNotContain("row 0", shown);
        }
    }
}
