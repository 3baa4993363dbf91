/*
 * Checks playback, selection and deletion on the voice list with two stored recordings. Results
 * are read from the text that Show returns, the shared media element and slider, and the file
 * store. Settings are stored first so the start-up question does not appear, and the returned
 * names let tests compare files. Each test starts the app with a step script and may continue it
 * with Run.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Shell;
using WindowsPhone;
using Xunit;

namespace VoiceRecorder.Tests
{
    // Row 0 is the newer recording of two seconds, row 1 the older one of one second.
    public class PlaybackTests : AppTest
    {
        /// <summary>
        /// The pause image marks the playing row, and every other row shows the play image.
        /// </summary>
        const string PauseImage = "playBtn=Images/appbar.transport.pause.rest.png";
        const string PlayImage = "playBtn=Images/play.png";
        readonly string older;
        readonly string newer;

        public PlaybackTests()
        {
            StoreSettings(false);
            older = StoreRecording(new DateTime(2026, 12, 1, 8, 30, 0), 1);
            newer = StoreRecording(new DateTime(2026, 12, 2, 9, 15, 20), 2);
        }

        static MediaElement Media
        {
            get { return Find<MediaElement>("myMediaElement"); }
        }

        [Fact]
        public void PlayRunsToTheEndAndResets()
        {
            // After 1.2 s of the two-second row 0, the clock reads 00:01 elapsed and -00:01 left,
            // and the slider, in milliseconds, sits between 1000 and 2000.
            Start("tap vlistBtn", "tap voiceListBox 0 playBtn", "wait 1.2");
            string shown = Show();
            Assert.Contains("row 0: " + PauseImage, shown);
            Assert.Contains("startTime: 00:01", shown);
            Assert.Contains("leftTime: -00:01", shown);
            Assert.InRange(Find<Slider>("mediaSlider").Value, 1000, 2000);

            // Waits for the natural end rather than a fixed delay; once stopped, the icon, both
            // clocks and the slider return to their start values.
            WaitFor(() => Media.CurrentState == MediaElementState.Stopped);

            shown = Show();
            Assert.Contains("row 0: " + PlayImage, shown);
            Assert.Contains("startTime: 00:00", shown);
            Assert.Contains("leftTime: -00:02", shown);
            Assert.Equal(0, Find<Slider>("mediaSlider").Value);
        }

        [Fact]
        public void SecondTapPausesAThirdResumesAndAnotherRowTakesOver()
        {
            // The first tap starts row 0 and the second pauses it, so the row shows the play image
            // again.
            Start("tap vlistBtn", "tap voiceListBox 0 playBtn", "tap voiceListBox 0 playBtn");
            Assert.Equal(MediaElementState.Paused, Media.CurrentState);
            Assert.Contains("row 0: " + PlayImage, Show());

            Run("tap voiceListBox 0 playBtn");
            Assert.Equal(MediaElementState.Playing, Media.CurrentState);

            // Tapping another row switches the one media element to it; row 0 reverts to the play
            // image, and the one-second duration confirms row 1's file is loaded.
            Run("tap voiceListBox 1 playBtn");
            string shown = Show();
            Assert.Contains("row 0: " + PlayImage, shown);
            Assert.Contains("row 1: " + PauseImage, shown);
            Assert.Equal(MediaElementState.Playing, Media.CurrentState);
            Assert.Equal(TimeSpan.FromSeconds(1), Media.NaturalDuration.TimeSpan);
        }

        [Fact]
        public void SlidingSeeksAndPlaybackGoesOn()
        {
            // Sliding to 1500 ms seeks without stopping, so the position is checked as at least
            // 1500 because playback keeps advancing.
            Start("tap vlistBtn", "tap voiceListBox 0 playBtn", "slide mediaSlider 1500");

            Assert.Contains("startTime: 00:01", Show());
            Assert.Equal(MediaElementState.Playing, Media.CurrentState);
            Assert.True(Media.Position >= TimeSpan.FromMilliseconds(1500));
        }

        [Fact]
        public void SelectionHighlightsTheRowShowsItsLengthAndEnablesTheAppBar()
        {
            Start("tap vlistBtn");
            Assert.All(Phone.Page.ApplicationBar.Buttons.Cast<ApplicationBarIconButton>(), button => Assert.False(button.IsEnabled));

            // Selecting row 0 then row 1 leaves only row 1 highlighted, and the slider range
            // follows it: one second gives a maximum of 1000 ms.
            Run("select voiceListBox 0", "select voiceListBox 1");

            string shown = Show();
            Assert.Contains("row 0: " + PlayImage + " | 09-15 (White) | 2026-12-02 (White) | 09-15-20 (White) | 2 秒 (White) |", shown);
            Assert.Contains("row 1: " + PlayImage + " | 08-30 (#FF1BA1E2) | 2026-12-01 (#FF1BA1E2) | 08-30-00 (#FF1BA1E2) | 1 秒 (#FF1BA1E2) |", shown);
            Assert.Equal(1000, Find<Slider>("mediaSlider").Maximum);
            Assert.Contains("leftTime: -00:01", shown);
            Assert.All(Phone.Page.ApplicationBar.Buttons.Cast<ApplicationBarIconButton>(), button => Assert.True(button.IsEnabled));
            // Selecting a row keeps its file open and releases the previously selected one.
            Assert.False(HeldOpen(newer));
            Assert.True(HeldOpen(older));
        }

        [Fact]
        public void DeleteFromTheRowMenuWithOkRemovesTheFile()
        {
            // Deleting row 0 removes the newer file, so the older one moves up to row 0 and no
            // second row remains.
            Start("tap vlistBtn", "tap voiceListBox 0 deleteFile", "ok");

            Assert.Contains("提示: 确定删除该语音记录？", Output);
            Assert.Equal(older, Assert.Single(Recordings()));
            string shown = Show();
            Assert.Contains("row 0: " + PlayImage + " | 08-30", shown);
            Assert.DoesNotContain("row 1", shown);
        }

        [Fact]
        public void DeleteFromTheAppBarWithCancelKeepsTheFile()
        {
            // Choosing cancel at the same confirmation leaves both stored recordings in place.
            Start("tap vlistBtn", "select voiceListBox 0", "tap appbarDelete", "cancel");

            Assert.Contains("提示: 确定删除该语音记录？", Output);
            Assert.Equal(2, Recordings().Length);
        }
    }
}
