using System;
using System.Windows;
using System.Windows.Controls;
using WindowsPhone;
using Xunit;

namespace VoiceRecorder.Tests
{
    public class DetailTests : AppTest
    {
        readonly string recording;

        public DetailTests()
        {
            StoreSettings(false);
            // With no custom name, the pages show the name's hour-minute part, 09-05, and a length
            // of 3 seconds.
            recording = StoreRecording(new DateTime(2026, 12, 14, 9, 5, 7), 3);
        }

        [Fact]
        public void DetailsShowTheNameDateAndLength()
        {
            Start("tap vlistBtn", "tap voiceListBox 0 detailBtn");

            Assert.Equal("VoiceDetail", PageName);
            Assert.Equal("09-05", Find<TextBlock>("fileName").Text);
            Assert.Equal("录制于2026年12月14日星期一09:05", Find<TextBlock>("fileDate").Text);
            Assert.Equal("3 秒", Find<TextBlock>("fileLength").Text);
        }

        [Fact]
        public void RenameMovesTheFileAndThePagesGoOnWithTheNewName()
        {
            // Renaming puts the typed name after "_vc" and keeps the rest of the file name,
            // including the stored length.
            string renamed = recording.Replace("_vc.wav", "_vcmemo.wav");
            Start("tap vlistBtn", "tap voiceListBox 0 showFile", "tap modifyBtn");
            Assert.Equal(Visibility.Visible, Find<Canvas>("fileName_cav").Visibility);
            Assert.Equal("09-05", Find<TextBox>("fileName_tbx").Text);
            Assert.Equal("保存", Find<Button>("modifyBtn").Content);

            Run("type fileName_tbx memo", "tap modifyBtn");

            Assert.Equal(renamed, Assert.Single(Recordings()));
            Assert.Equal("memo", Find<TextBlock>("fileName").Text);
            Assert.Equal("修改", Find<Button>("modifyBtn").Content);
            Run("tap shareBtn");
            Assert.Equal(renamed, Phone.Page.NavigationContext.QueryString["fileFullName"]);
            Run("back", "tap fileTrans");
            Assert.Contains("[Page] /VoiceRecorder;component/FileTransfer.xaml?fileFullName=" + renamed, Output);
            Run("back", "tap refreshList");
            Assert.Contains("row 0: playBtn=Images/play.png | memo (White) |", Show());
        }

        [Fact]
        public void NameWithAForbiddenCharacterIsRefusedAndAnEmptyOneCannotBeSaved()
        {
            Start("tap vlistBtn", "tap voiceListBox 0 detailBtn", "tap modifyBtn", "type fileName_tbx a:b", "tap modifyBtn");

            Assert.Contains("提示: 名称中不能包含 \\/:*?\"<>|", Output);
            Assert.Equal(recording, Assert.Single(Recordings()));
            // Typing nothing leaves the box empty, and saving must then be disabled.
            Run("type fileName_tbx");
            Assert.False(Find<Button>("modifyBtn").IsEnabled);
        }
    }
}
