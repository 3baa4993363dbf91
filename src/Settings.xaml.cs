/*
 * Settings page. It loads the allowIdleRecord flag into a toggle, writes the toggle's state back
 * on click, switches the toggle label between on and off, and opens the file-transfer settings
 * page.
 */
using System;
using System.Windows;
using System.IO.IsolatedStorage;

namespace VoiceRecorder
{
    public partial class Settings : Microsoft.Phone.Controls.PhoneApplicationPage
    {
        public Settings()
        {
            InitializeComponent();
            loadSettings();
        }

        private void loadSettings()
        {
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            bool allowIdle;
            // When the key has never been saved, the toggle keeps the state set in its markup.
            if (settings.TryGetValue<bool>("allowIdleRecord", out allowIdle))
            {
                lockRecBtn.IsChecked = allowIdle;
            }
        }

        private void lockRecBtn_Click(object sender, RoutedEventArgs e)
        {
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            // Reads the toggle's new state after the click and stores it under the same key that
            // loadSettings reads.
            bool isChecked = lockRecBtn.IsChecked.Value;
            if (isChecked)
            {
                settings["allowIdleRecord"] = true;
            }
            else
            {
                settings["allowIdleRecord"] = false;
            }
        }

        private void lockRec_UnChecked(object sender, RoutedEventArgs e)
        {
            // The Checked and Unchecked handlers keep the label in step with the state, including
            // when loadSettings sets it at construction.
            lockRecBtn.Content = "关";
        }

        private void lockRec_Checked(object sender, RoutedEventArgs e)
        {
            lockRecBtn.Content = "开";
        }

        private void FileTransBtn_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/VoiceRecorder;component/FileTransSetting.xaml", UriKind.Relative));
        }
    }
}
