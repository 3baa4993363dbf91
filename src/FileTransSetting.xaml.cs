/*
 * Loads the saved host and port from isolated application settings into two text boxes when the
 * page is created. On save it checks that the host is a dotted IPv4 address and writes both values
 * back under the same two keys. A text-changed handler keeps the send button enabled only while
 * both boxes hold text.
 */
using System;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Controls;
using System.Windows;
using System.Windows.Controls;

namespace VoiceRecorder
{
    public partial class FileTransSetting : PhoneApplicationPage
    {
        public FileTransSetting()
        {
            InitializeComponent();

            LoadSettings();
        }
        /// <summary>
        /// 加载 主机 端口号
        /// </summary>
        private void LoadSettings()
        {
            IsolatedStorageSettings appSettings = IsolatedStorageSettings.ApplicationSettings;
            string hostTmp;
            // TryGetValue leaves a box unchanged when its key has never been saved, as on first
            // use.
            if (appSettings.TryGetValue("fileTransHost", out hostTmp))
            {
                Host.Text = hostTmp;
            }
            string portTmp;
            if (appSettings.TryGetValue("fileTransPort", out portTmp))
            {
                Port.Text = portTmp;
            }
        }
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            IsolatedStorageSettings appSettings = IsolatedStorageSettings.ApplicationSettings;

            // If either box is empty, the click does nothing and shows no message.
            if (Host.Text.Length > 0
                && Port.Text.Length > 0)
            {
                if (!IsIP(Host.Text))
                {
                    MessageBox.Show("请输入正确的IP地址！", "提示", MessageBoxButton.OK);
                    return;
                }
                appSettings["fileTransHost"] = Host.Text;
                appSettings["fileTransPort"] = Port.Text;
                MessageBox.Show("保存成功！", "提示", MessageBoxButton.OK);
                GoBack();
            }
        }
        private void hostPort_tbx_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Host.Text.Length == 0
                || Port.Text.Length == 0)
            {
                SendButton.IsEnabled = false;
            }
            else
            {
                SendButton.IsEnabled = true;
            }
        }
        /// <summary>
        /// 验证ip
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public bool IsIP(string ip)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(ip, @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$");
        }
        private void GoBack()
        {
            // Without a back entry, the save still succeeds but this page stays on screen.
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }

        private void helpBtn_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/VoiceRecorder;component/FileTransHelp.xaml", UriKind.Relative));
        }

    }
}
