/*
 * Detail page for one recording. On load it splits the stored file name into date, hour-minute and
 * tick length and shows them with the custom name. A two-state button renames the recording by
 * moving its file in isolated storage to a name with a new custom part. Other buttons open the
 * share and file-transfer pages, passing the current escaped file name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO.IsolatedStorage;
using System.Windows.Threading;
using VoiceRecorder.Object;

namespace VoiceRecorder
{
    public partial class VoiceDetail : Microsoft.Phone.Controls.PhoneApplicationPage
    {
        /// <summary>
        /// Store used by the rename to check for and move files.
        /// </summary>
        IsolatedStorageFile myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication();
        /// <summary>
        /// Empty until the first load; after that it changes only when a rename succeeds.
        /// </summary>
        private string fileFullName = string.Empty;
        public VoiceDetail()
        {
            InitializeComponent();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Name layout is date_time_hourMin_ticks_vc[custom].wav, so part 0 is yyyy-MM-dd and
            // part 2 is HH-mm, shown as HH:mm.
            // Loaded comes again each time the page is returned to; the name is taken from the
            // query only the first time, so a rename made on this page is kept.
            if (fileFullName.Length == 0)
            {
                fileFullName = NavigationContext.QueryString["fileFullName"];
            }
            string date = fileFullName.Split(new char[] { '_' })[0];
            string time = fileFullName.Split(new char[] { '_' })[2];
            time = time.Replace("-", ":");
            string customFileName = UtilObj.getFileCustomName(fileFullName);
            fileName.Text = customFileName;
            // Convert.ToDateTime parses the yyyy-MM-dd part under the current culture.
            DateTime recordDate = Convert.ToDateTime(date);
            fileDate.Text = "录制于" + recordDate.ToString("yyyy年MM月dd日") + GetDayName(recordDate) + time;
            // Part 3 is the tick count written by FileCreater, shown in hours, minutes and
            // seconds.
            fileLength.Text = UtilObj.formatFileTime(fileFullName.Split(new char[] { '_' })[3]);
        }

        /// <summary>
        /// Maps each DayOfWeek to its Chinese weekday name; every one of the seven values is
        /// matched.
        /// </summary>
        private string GetDayName(DateTime recordDate)
        {
            string dayName = "";

            if (recordDate.DayOfWeek == DayOfWeek.Monday)
                dayName = "星期一";
            if (recordDate.DayOfWeek == DayOfWeek.Tuesday)
                dayName = "星期二";
            if (recordDate.DayOfWeek == DayOfWeek.Wednesday)
                dayName = "星期三";
            if (recordDate.DayOfWeek == DayOfWeek.Thursday)
                dayName = "星期四";
            if (recordDate.DayOfWeek == DayOfWeek.Friday)
                dayName = "星期五";
            if (recordDate.DayOfWeek == DayOfWeek.Saturday)
                dayName = "星期六";
            if (recordDate.DayOfWeek == DayOfWeek.Sunday)
                dayName = "星期日";
            return dayName;
        }

        /// <summary>
        /// The button's Tag holds its state. "modify" opens the text box with the current name, and
        /// "save" checks the entry, renames the file and sets the Tag back to "modify".
        /// </summary>
        private void modifyBtn_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            if (btn.Tag.ToString().Equals("modify"))
            {
                fileName_tbx.Text = fileName.Text;
                fileName_cav.Visibility = Visibility.Visible;
                fileName_tbx.Focus();
                // Puts the caret at the end of the existing name.
                fileName_tbx.SelectionStart = fileName.Text.Length;
                fileName.Visibility = Visibility.Collapsed;
                btn.Content = "保存";
                btn.Tag = "save";
            }
            else if (btn.Tag.Equals("save"))
            {
                string newCustomName = fileName_tbx.Text;
                // Rejects the characters listed in the message and keeps the editor open so the
                // user can correct the name.
                if (newCustomName.Contains(":") || newCustomName.Contains("/") || newCustomName.Contains("|") ||
                        newCustomName.Contains("\\") || newCustomName.Contains("?") || newCustomName.Contains("*") ||
                        newCustomName.Contains("\"") || newCustomName.Contains("<") || newCustomName.Contains(">"))
                {
                    MessageBox.Show("名称中不能包含 \\/:*?\"<>|", "提示", MessageBoxButton.OK);
                }
                else if (newCustomName.Length == 0)
                {
                    MessageBox.Show("请输入名称！", "提示", MessageBoxButton.OK);
                }
                else
                {
                    fileName_cav.Visibility = Visibility.Collapsed;
                    fileName.Visibility = Visibility.Visible;
                    fileName.Text = newCustomName;
                    string newFileFullName, oldFileFullName;
                    oldFileFullName = fileFullName;
                    // Keeps everything up to and including the first "vc" and appends the new name
                    // and ".wav". For example, "a_b_c_d_vcOld.wav" renamed to "New" becomes
                    // "a_b_c_d_vcNew.wav".
                    int index = fileFullName.IndexOf("vc") + 2;
                    string prefix = fileFullName.Substring(0, index);
                    newFileFullName = prefix + newCustomName + ".wav";
                    try
                    {
                        // When a file with the new name already exists, nothing is moved and
                        // fileFullName keeps the old name, though the label already shows the new
                        // text.
                        if (!myIsolatedStorage.FileExists(newFileFullName))
                        {
                            myIsolatedStorage.MoveFile(oldFileFullName, newFileFullName);
                            this.fileFullName = newFileFullName;
                        }
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("文件名修改失败！请刷新语音列表后重试！", "提示", MessageBoxButton.OK);
                    }
                    //保存
                    btn.Content = "修改";
                    btn.Tag = "modify";
                }
            }
        }

        /// <summary>
        /// Keeps the save button disabled while the box is empty.
        /// </summary>
        private void fileName_tbx_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (fileName_tbx.Text.Length == 0)
            {
                modifyBtn.IsEnabled = false;
            }
            else
            {
                modifyBtn.IsEnabled = true;
            }
        }

        private void shareBtn_Click(object sender, RoutedEventArgs e)
        {

            // The name is escaped because it can contain spaces or characters such as '&' that
            // would break the query string. fileFullName reflects any rename made on this page.
            string uri = String.Format("/VoiceRecorder;component/Share.xaml?fileFullName={0}", Uri.EscapeDataString(fileFullName));
            NavigationService.Navigate(new Uri(uri, UriKind.Relative));
        }

        private void fileTranSet_Click(object sender, EventArgs e)
        {
            
            NavigationService.Navigate(new Uri("/VoiceRecorder;component/FileTransSetting.xaml", UriKind.Relative));
        }

        private void fileTrans_Click(object sender, EventArgs e)
        {
            // FileTransfer reads this fileFullName query key on load and sends that file.
            string uri = String.Format("/VoiceRecorder;component/FileTransfer.xaml?fileFullName={0}", Uri.EscapeDataString(fileFullName));
            NavigationService.Navigate(new Uri(uri, UriKind.Relative));
        }
    }
}
