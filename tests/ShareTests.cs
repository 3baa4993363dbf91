/*
 * Checks uploads to a drive folder set through SKYDRIVE_DIR, covering sign-in, the confirmation
 * question, copying, a name already present and cancelling.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Xunit;

namespace VoiceRecorder.Tests
{
    public class ShareTests : AppTest
    {
        /// <summary>
        /// A fresh folder per test instance keeps uploads from separate tests apart, and it is not
        /// created here.
        /// </summary>
        readonly string drive = Path.Combine(Path.GetTempPath(), "voicerecorder-skydrive-" + Guid.NewGuid().ToString("N"));
        readonly string recording;

        public ShareTests()
        {
            Environment.SetEnvironmentVariable("SKYDRIVE_DIR", drive);
            StoreSettings(false);
            recording = StoreRecording(new DateTime(2026, 12, 1, 8, 30, 0), 1);
        }

        [Fact]
        public void UploadCopiesTheRecordingToTheDrive()
        {
            Start("tap vlistBtn", "select voiceListBox 0", "tap appbarUpload");
            // Upload first shows the login panel, and sign-in and "ok" follow.
            Assert.Equal(Visibility.Visible, Find<StackPanel>("loginPanel").Visibility);

            Run("tap btnSignin", "ok");
            WaitFor(() => Output.Contains("提示: 文件成功上传至SkyDrive！"));

            Assert.Contains("[MessageBox] 验证成功: 确定上传至SkyDrive？", Output);
            Assert.Equal("VoiceList", PageName);
            Assert.Equal(ReadStored(recording), File.ReadAllBytes(Path.Combine(drive, recording)));
        }

        [Fact]
        public void UploadOfANameAlreadyThereLeavesItUntouched()
        {
            Directory.CreateDirectory(drive);
            // The drive already holds a file of the same name with other content, which must stay
            // as it was.
            File.WriteAllText(Path.Combine(drive, recording), "first");

            // Upload is started from the detail page here, so that page stays shown afterwards.
            Start("tap vlistBtn", "tap voiceListBox 0 detailBtn", "tap shareBtn", "tap btnSignin", "ok");
            WaitFor(() => Output.Contains("提示: SkyDrive 已存在该文件！"));

            Assert.Equal("VoiceDetail", PageName);
            Assert.Equal("first", File.ReadAllText(Path.Combine(drive, recording)));
        }

        [Fact]
        public void CancelAtTheQuestionUploadsNothing()
        {
            Start("tap vlistBtn", "select voiceListBox 0", "tap appbarUpload", "tap btnSignin", "cancel");

            Assert.Equal("VoiceList", PageName);
            // Cancelling means the drive folder is never created.
            Assert.False(Directory.Exists(drive));
        }
    }
}
