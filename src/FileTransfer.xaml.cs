/*
 * Sends one recording from isolated storage to a TCP host and port that are saved in application
 * settings. On load the page takes the file name from the navigation query and checks the saved
 * host and port, that WiFi is enabled and the network type. It then reads the whole file into a
 * byte array and starts an asynchronous connect. SocketAsyncEventArgs_Completed carries on from
 * there: after the connect it sends the buffer on the same event-args object, and after the send
 * it reports success and closes the socket. Each failure shows a message and calls GoBack, and
 * replies from socket callbacks reach the UI through the Dispatcher.
 */
using System;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.IO.IsolatedStorage;
using System.Windows.Threading;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using Microsoft.Phone.Net.NetworkInformation;

namespace VoiceRecorder
{
    public partial class FileTransfer : Microsoft.Phone.Controls.PhoneApplicationPage
    {
        /// <summary>
        /// Isolated-storage name of the file to send, set from the query string key "fileFullName"
        /// each time the page loads.
        /// </summary>
        private string fileFullName = string.Empty;
        /// <summary>
        /// Host and port strings read from the settings keys fileTransHost and fileTransPort; an
        /// empty value counts as not configured.
        /// </summary>
        private string _host = "";
        private string _port = "";

        public FileTransfer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the whole transfer on every Loaded event, so coming back to this page starts
        /// another send.
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            fileFullName = NavigationContext.QueryString["fileFullName"];
            FileTrans();
        }

        /// <summary>
        /// A missing key leaves the field as it was, so a value read on an earlier load is kept.
        /// </summary>
        private void LoadSettings()
        {
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            string host;
            if (settings.TryGetValue<string>("fileTransHost", out host))
            {
                _host = host;
            }
            string port;
            if (settings.TryGetValue<string>("fileTransPort", out port))
            {
                _port = port;
            }
        }

        /// <summary>
        /// Checks run in a fixed order: settings, WiFi radio, active network type, file read, then
        /// connect. Each failing check shows a message and calls GoBack, and nothing after it runs.
        /// </summary>
        private void FileTrans()
        {
            LoadSettings();
            if (string.IsNullOrEmpty(_host) || string.IsNullOrEmpty(_port))
            {
                MessageBox.Show("请在设置界面设置主机IP和端口号！");
                GoBack();
            }
            else
            {
                // The radio can be switched on without WiFi being the active connection, so
                // checkNet below tests the connection type separately.
                if (!DeviceNetworkInformation.IsWiFiEnabled)
                {
                    MessageBox.Show("手机无线Wifi不可用，请检查！");
                    GoBack();
                }
                else
                {
                    // A null result means there is no network, which checkNet has already told
                    // the user before going back.
                    string net = checkNet();
                    if (net != null && !net.Equals("wifi"))
                    {
                        MessageBox.Show("手机无线Wifi未连接，请检查！");
                        GoBack();
                    }
                    else if (net != null)
                    {
                        //创建DnsEndPoint。指定主机和端口
                        // A non-numeric saved port makes Convert.ToInt32 throw here, before any
                        // socket work starts.
                        int port = Convert.ToInt32(_port);
                        DnsEndPoint hostEntry = new DnsEndPoint(_host,port);
                        //创建Socket，使用TCP协议

                        Socket socket = new Socket(AddressFamily.InterNetwork,
                                                     SocketType.Stream, ProtocolType.Tcp);
                        // One event-args object carries the connect and then the send. The file
                        // bytes are set as its buffer with a count of zero, so the connect sends
                        // nothing and the send, which takes the whole buffer, sends the file once.
                        SocketAsyncEventArgs socketEventArg = new SocketAsyncEventArgs();
                        // Stays null when opening fails. StreamToBytes then returns null and the
                        // connect is skipped, so the only feedback is the message box.
                        Stream fileStream = null;
                        using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                        {

                            try
                            {
                                uploadCheckBlk.Text = "正在读取文件";
                                fileStream = file.OpenFile(fileFullName, FileMode.Open,FileAccess.Read);
                            }
                            catch (Exception)
                            {
                                MessageBox.Show("文件打开失败！请返回重试！", "提示", MessageBoxButton.OK);
                            }
                        }
                        // The whole file is read into memory before connecting, so the size of the
                        // send equals the stream length at this point.
                        byte[] byteValue = StreamToBytes(fileStream);
                        if (fileStream != null)
                        {
                            fileStream.Close();
                        }
                        if (byteValue != null)
                        {
                            socketEventArg.SetBuffer(byteValue, 0, 0);
                            uploadCheckBlk.Text = "正在连接服务端";
                            socketEventArg.Completed +=
                            new EventHandler<SocketAsyncEventArgs>(SocketAsyncEventArgs_Completed);
                            // ConnectAsync needs the endpoint on the event-args. UserToken lets
                            // the Completed handler get back the socket, because the same handler
                            // serves both the connect and the send.
                            socketEventArg.RemoteEndPoint = hostEntry;
                            socketEventArg.UserToken = socket; //把这个Socket设为一个标记
                            try
                            {
                                // As with SendAsync, false means the connect finished synchronously
                                // and Completed will not fire, so the handler is called directly.
                                if (!socket.ConnectAsync(socketEventArg))
                                {
                                    SocketAsyncEventArgs_Completed(socket, socketEventArg);
                                }
                            }
                            catch (SocketException e)
                            {
                                throw new SocketException(e.ErrorCode);
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Entered from the Completed event or called directly after an operation finished
        /// synchronously. e.LastOperation tells which step just ended, and all steps share one
        /// event-args object and one socket.
        /// </summary>
        void SocketAsyncEventArgs_Completed(object sender, SocketAsyncEventArgs e)
        {
            // Any error ends the transfer. For example, a host with nothing listening on the port
            // gives ConnectionRefused and the server-not-started message; errors without their own
            // branch get the generic message.
            if (e.SocketError != SocketError.Success )
            {
                if (e.SocketError == SocketError.ConnectionAborted)
                {
                    // BeginInvoke is needed because this handler can run on a socket worker
                    // thread, where touching MessageBox or navigation directly is not allowed.
                    Dispatcher.BeginInvoke(() =>
                    {
                        MessageBox.Show("连接超时，请重试！ " + e.SocketError);
                        GoBack();
                    });
                }
                else if (e.SocketError == SocketError.ConnectionRefused)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        MessageBox.Show("服务器端未启动！" + e.SocketError);
                        GoBack();
                    });
                }
                else
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        MessageBox.Show("连接出错，请检查服务端是否启动或网络及设置是否正确！");
                        GoBack();
                    });
                }

                // On failure the socket is shut down only if it ever connected, and closed in
                // either case.
                if (e.UserToken != null)
                {
                    Socket socket = e.UserToken as Socket;
                    if (socket != null && socket.Connected)
                    {
                        socket.Shutdown(SocketShutdown.Both);
                        socket.Close();
                    }
                    else if (socket != null)
                    {
                        socket.Close();
                    }
                }
                // Returning here keeps the switch below from treating a failed operation as a
                // finished step.
                return;
            }

            switch (e.LastOperation)
            {
                case SocketAsyncOperation.Connect:
                    if (e.UserToken != null)
                    {
                        //取出Socket标记
                        Socket socket = e.UserToken as Socket;
                        //异步发送数据
                        Dispatcher.BeginInvoke(() =>
                        {
                            uploadCheckBlk.Text = "正在发送文件，请稍候";
                        });
                        // The count was zero for the connect. This widens it to the whole buffer,
                        // so a 48000-byte file gets offset 0 and count 48000 for the send.
                        e.SetBuffer(0, e.Buffer.Length);
                        if (!socket.SendAsync(e))
                        {
                            SocketAsyncEventArgs_Completed(e.UserToken, e);
                        }
                    }
                break;
                // The success message is queued to the UI thread before the socket is shut down.
                // Shutdown and close happen only while the socket still reports Connected.
                case SocketAsyncOperation.Send:
                    Dispatcher.BeginInvoke(() =>
                    {
                        uploadCheckBlk.Text = "文件发送成功！";
                        MessageBox.Show("文件发送成功！", "提示", MessageBoxButton.OK);
                        GoBack();
                    });
                    if (e.UserToken != null)
                    {
                        //取出Socket标记
                        Socket socket = e.UserToken as Socket;
                        if (socket != null && socket.Connected)
                        {
                            //shutdown和close socket
                            socket.Shutdown(SocketShutdown.Both);
                            socket.Close();
                        }
                    }
                break;
                case SocketAsyncOperation.Receive:
                    if (e.UserToken != null)
                    {
                        Dispatcher.BeginInvoke(() =>
                        {
                            MessageBox.Show("服务器接收成功！", "提示", MessageBoxButton.OK);
                        });
                        //取出Socket标记
                        Socket socket = e.UserToken as Socket;

                        if (socket != null && socket.Connected)
                        {
                            //shutdown和close socket
                            socket.Shutdown(SocketShutdown.Both);
                            socket.Close();
                        }
                    }
                break;
                default:
                break;
            }
        }

        /// <summary>
        /// Returns null for a null stream. Otherwise it allocates exactly stream.Length bytes and
        /// fills them with a single Read call.
        /// </summary>
        private byte[] StreamToBytes(Stream stream)
        {
            byte [] bytes = null;
            if (stream != null)
            {
                bytes = new byte[stream.Length];
                stream.Read(bytes, 0, bytes.Length);
            }
            return bytes;
        }
        
        /// <summary>
        /// Returns "wifi", "mobile" or an empty string; only "wifi" lets the transfer go on. With no
        /// network at all it tells the user, goes back and returns null.
        /// </summary>
        private string checkNet() 
        {
            string netState = string.Empty;
            bool networkAvailable = System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
            if (networkAvailable)
            {
                // Ethernet is counted as "wifi" too. Any other type string, such as one for no
                // interface, leaves the empty string, which FileTrans treats as not WiFi.
                string strNetType = Microsoft.Phone.Net.NetworkInformation.NetworkInterface.NetworkInterfaceType.ToString();//获取链接类型  
                if(strNetType.Equals("Wireless80211") || strNetType.Equals("Ethernet"))
                {
                    netState = "wifi";
                }
                else if(strNetType.Equals("MobileBroadbandGsm") || strNetType.Equals("MobileBroadbandCdma")) 
                {
                    netState = "mobile";
                }
            }
            else
            {
                MessageBox.Show("当前无可用网络，请检查网络！", "提示", MessageBoxButton.OK);
                GoBack();
                netState = null;
            }
            return netState;
        }

        /// <summary>
        /// Navigates back only when the back stack has an entry; otherwise the page stays open
        /// after the message.
        /// </summary>
        private void GoBack()
        {
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }
    }
}
