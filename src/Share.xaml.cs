/*
 * Uploads one recording from isolated storage to the user's SkyDrive through the Live Connect SDK.
 * The file name arrives in the fileFullName query string when the page loads. Once the sign-in
 * button reports a connected session, checkNet checks connectivity and the user confirms the
 * upload. A LiveConnectClient then fetches "me", and on success UploadFile opens the file and
 * uploads it to "me/skydrive". The completion handler closes the shared stream, reports the result
 * and navigates back, as do the no-network, login-failure, file-open and cancel paths.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Net.NetworkInformation;
using VoiceRecorder.Object;
using System.Collections.ObjectModel;
using Microsoft.Live;
using Microsoft.Live.Controls;
using System.IO.IsolatedStorage;


namespace VoiceRecorder
{
    public partial class Share : PhoneApplicationPage
    {
        private String fileFullName = String.Empty;
        private LiveConnectClient client;
        // The file being uploaded; it is closed when the upload completes.
        private System.IO.Stream strm;
        private ObservableCollection<SkyDriveObj> contentList = new ObservableCollection<SkyDriveObj>();

        public Share()
        {
            InitializeComponent();
        }

        private void btnSignin_SessionChanged(object sender, Microsoft.Live.Controls.LiveConnectSessionChangedEventArgs e)
        {
            // The uploading panel is shown first; a session that is not connected switches back to
            // the login panel and drops the client.
            uploadingPanel.Visibility = Visibility.Visible;

            if (e.Status == LiveConnectSessionStatus.Connected)
            {
                // Returns "wifi", "mobile", or an empty string when the interface type matches
                // neither; null when there is no network, after it has told the user and gone back.
                String checkRsl = checkNet();
                String promptMsg = String.Empty;
                if (checkRsl != null)
                {
                    // An empty string, meaning an interface that is neither wifi nor mobile, also
                    // gets the data-saving hint, because only "wifi" suppresses it.
                    promptMsg = checkRsl.Equals("wifi") ? "" : "建议使用Wifi上传以节省流量！";
                }
                else
                {
                    // checkNet has already shown a message and navigated back.
                    return;
                }
                uploadCheckBlk.Text = "正在上传至SkyDrive，请稍候";
                String msg = String.Format("确定上传至SkyDrive？{0}", promptMsg);
                MessageBoxResult result = MessageBox.Show(msg, "验证成功", MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.OK)
                {
                    this.client = new LiveConnectClient(e.Session);
                    this.client.GetCompleted += new EventHandler<LiveOperationCompletedEventArgs>(OnGetCompleted);
                    // Fetching "me" confirms that the session works before any file is opened;
                    // OnGetCompleted carries the flow on.
                    this.client.GetAsync("me", null);
                }
                else
                {
                    GoBack();
                }
            }
            else
            {
                uploadingPanel.Visibility = Visibility.Collapsed;
                loginPanel.Visibility = Visibility.Visible;
                this.client = null;
            }
        }

        void OnGetCompleted(object sender, LiveOperationCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                UploadFile();
            }
            else
            {
                MessageBox.Show("登录失败！", "提示", MessageBoxButton.OK);
                GoBack();
            }
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Throws if the page is opened without a fileFullName query parameter; the value names
            // both the stored file and the uploaded file.
            fileFullName = NavigationContext.QueryString["fileFullName"];
            String customName = UtilObj.getFileCustomName(fileFullName);
        }

        private void UploadFile()
        {
            // strm stays null if opening fails, which sends the user back instead of starting an
            // upload.
            strm = null;
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    // isolated storage doesn't support a FileAccess of ReadWrite
                    strm = store.OpenFile(fileFullName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                }
                catch (Exception)
                {
                    MessageBox.Show("文件打开失败！请返回刷新语音列表后重试！", "提示", MessageBoxButton.OK);
                }
            }
            if (strm == null)
            {
                GoBack();
                return;
            }
            // The handler is added on each call, and the stream stays open until
            // uploadClient_UploadCompleted closes it.
            this.client.UploadCompleted += new EventHandler<LiveOperationCompletedEventArgs>(uploadClient_UploadCompleted);
            this.client.UploadAsync("me/skydrive",fileFullName, strm);
        }

        void uploadClient_UploadCompleted(object sender, LiveOperationCompletedEventArgs e)
        {
            // Closing the stream first releases the isolated-storage file whatever the upload's
            // outcome.
            strm.Close();
            uploadingPanel.Visibility = Visibility.Collapsed;

            if (e.Error == null)
            {
                this.Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show("文件成功上传至SkyDrive！", "提示", MessageBoxButton.OK);
                });
            }
            else
            {
                // A file that already exists on SkyDrive is recognised only by the error text
                // containing "already exists".
                if (e.Error.ToString().Contains("already exists"))
                {
                    MessageBox.Show("SkyDrive 已存在该文件！", "提示", MessageBoxButton.OK);
                }
                else
                {
                    MessageBox.Show("文件上传失败！", "提示", MessageBoxButton.OK);
                }
            }
            GoBack();
        }

        private void btnSignin_Click(object sender, RoutedEventArgs e)
        {
            loginPanel.Visibility = Visibility.Collapsed;
            uploadingPanel.Visibility = Visibility.Visible;
        }

        private String checkNet()
        {
            String type = String.Empty;
            // With no network at all, a message is shown, the page goes back and null is returned.
            Boolean isInternet = System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
            if (isInternet)
            { // 判断是否有可用网络
                String netStatus = NetworkInterface.NetworkInterfaceType.ToString();
                if (netStatus != null)
                {
                    // Ethernet counts as wifi, so no data-saving hint is shown for it.
                    if (netStatus.Equals("Wireless80211") || netStatus.Equals("Ethernet"))
                    {
                        type = "wifi";
                    }
                    else if (netStatus.Equals("MobileBroadbandGsm") || netStatus.Equals("MobileBroadbandCdma"))
                    {
                        type = "mobile";
                    }
                }
                else
                {
                    MessageBox.Show("当前没有网络连接，请检查网络连接！", "提示", MessageBoxButton.OK);
                    GoBack();
                    type = null;
                }
            }
            else
            {
                MessageBox.Show("当前无可用网络，请检查网络！", "提示", MessageBoxButton.OK);
                GoBack();
                type = null;
            }

            // Returns null after the no-network branches have told the user and called GoBack.
            return type;
        }

        private void GoBack()
        {
            // Guarded so that, when there is no earlier page to return to, the call does nothing
            // instead of throwing.
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }



    }
}
