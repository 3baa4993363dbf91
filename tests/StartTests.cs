/*
 * Covers start-up and the main page. It checks the first-run question about recording on the lock
 * screen, idle detection, the close confirmation, the settings switch surviving a restart, and the
 * About and review actions.
 */
using System.Text.RegularExpressions;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using WindowsPhone;
using Xunit;

namespace VoiceRecorder.Tests
{
    public class StartTests : AppTest
    {
        const string FirstRunQuestion = "[MessageBox] Welcome: 您是第一次使用本App,是否开启锁屏录间";

        [Fact]
        public void FirstStartAsksWhetherToRecordWhenLockedAndStoresTheAnswer()
        {
            // With no settings stored the question appears, and cancel is saved as false.
            Start("cancel");

            Assert.Contains(FirstRunQuestion, Output);
            Assert.Equal("MainPage", PageName);
            Assert.False(StoredSettings().GetProperty("allowIdleRecord").GetBoolean());
        }

        [Fact]
        public void StartWithTheAnswerStoredDoesNotAskAgain()
        {
            StoreSettings(true);

            Start();

            Assert.DoesNotContain(FirstRunQuestion, Output);
            Assert.Equal("MainPage", PageName);
            // A stored true shows as idle detection turned off.
            Assert.Equal(IdleDetectionMode.Disabled, PhoneApplicationService.Current.ApplicationIdleDetectionMode);
        }

        [Fact]
        public void BackOnTheMainPageAsksBeforeClosing()
        {
            // Cancel at the close question keeps the app open; the second back asks again and ok
            // closes it, hence two prompts.
            Start("ok", "back", "cancel");
            Assert.False(Phone.Closed);
            Assert.Equal("MainPage", PageName);

            Run("back", "ok");

            Assert.True(Phone.Closed);
            Assert.Equal(2, Regex.Matches(Output, "提示: 确定退出语音记录器？").Count);
        }

        [Fact]
        public void LockRecordingSwitchFlipsTheSettingAndKeepsItAfterARestart()
        {
            Start("cancel", "tap settingsBtn");
            ToggleSwitch toggle = Find<ToggleSwitch>("lockRecBtn");
            Assert.False(toggle.IsChecked);
            // The switch label follows its state and flips when tapped.
            Assert.Equal("关", toggle.Content);

            Run("tap lockRecBtn");
            Assert.Equal("开", toggle.Content);
            // Two backs reach the main page, whose back asks before closing. The restart needs no
            // answer because the setting is now stored.
            Run("back", "back", "ok");
            Start("tap settingsBtn");

            Assert.True(Find<ToggleSwitch>("lockRecBtn").IsChecked);
            Assert.Equal("开", Find<ToggleSwitch>("lockRecBtn").Content);
        }

        [Fact]
        public void AboutOpensAndBackReturns()
        {
            Start("ok", "tap aboutBtn");
            Assert.Equal("About", PageName);

            Run("back");

            Assert.Equal("MainPage", PageName);
        }

        [Fact]
        public void ReviewOpensTheStore()
        {
            Start("ok", "tap reviewBtn");

            Assert.Contains("[Store] the store's review page for this app opens", Output);
        }
    }
}
