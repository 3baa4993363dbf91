/*
 * Checks sending a recording over TCP to a host and port saved in settings. It covers the settings
 * page, IP checking, a successful send, a refused connection and missing settings. Tests that need
 * a receiver open a loopback listener on a free port and store its address before Start.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Controls;
using Xunit;

namespace VoiceRecorder.Tests
{
    public class TransferTests : AppTest
    {
        [Fact]
        public void TransferSettingsAreSavedAndShownAgain()
        {
            StoreSettings(false);
            Start("tap settingsBtn", "tap FileTransButton", "type Host 127.0.0.1");
            // Send stays disabled until both host and port are filled in.
            Assert.False(Find<Button>("SendButton").IsEnabled);

            Run("type Port 9000");
            Assert.True(Find<Button>("SendButton").IsEnabled);
            Run("tap SendButton");

            Assert.Contains("提示: 保存成功！", Output);
            Assert.Equal("Settings", PageName);
            // The port is stored as a string, not a number.
            Assert.Equal("9000", IsolatedStorageSettings.ApplicationSettings["fileTransPort"]);
            Run("tap FileTransButton");
            Assert.Equal("127.0.0.1", Find<TextBox>("Host").Text);
            Assert.Equal("9000", Find<TextBox>("Port").Text);
            Run("tap helpBtn");
            Assert.Equal("FileTransHelp", PageName);
        }

        [Fact]
        public void HostThatIsNotAnIpAddressIsRefused()
        {
            StoreSettings(false);

            // 300 is outside the 0 to 255 range of an IPv4 part, so the host is refused and
            // nothing is stored.
            Start("tap vlistBtn", "tap fileTranSet", "type Host 300.1.1.1", "type Port 9000", "tap SendButton");

            Assert.Contains("提示: 请输入正确的IP地址！", Output);
            Assert.Equal("FileTransSetting", PageName);
            Assert.False(IsolatedStorageSettings.ApplicationSettings.Contains("fileTransHost"));
        }

        [Fact]
        public void TransferSendsTheFileOnceByteForByte()
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint for
            // the stored settings.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task<byte[]> received = Task.Run(() =>
            {
                // Only one connection is accepted, and CopyTo reads until the sender closes, so
                // the result is exactly what one send delivered.
                using (TcpClient client = listener.AcceptTcpClient())
                using (MemoryStream bytes = new MemoryStream())
                {
                    client.GetStream().CopyTo(bytes);
                    return bytes.ToArray();
                }
            });
            StoreSettings(false, "127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port.ToString());
            string recording = StoreRecording(new DateTime(2026, 12, 1, 8, 30, 0), 2);

            Start("tap vlistBtn", "select voiceListBox 0", "tap fileTrans");
            WaitFor(() => Output.Contains("提示: 文件发送成功！"));

            Assert.Equal("VoiceList", PageName);
            // The five-second limit stops the test hanging if the connection never closes.
            Assert.True(received.Wait(5000));
            Assert.Equal(ReadStored(recording), received.Result);
            // After sending, the recording's file is no longer held open.
            Assert.False(HeldOpen(recording));
            listener.Stop();
        }

        [Fact]
        public void TransferWithNoReceiverSaysTheServerIsNotStarted()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            // Stopping the listener leaves the port unused, so the connection is refused.
            listener.Stop();
            StoreSettings(false, "127.0.0.1", port);
            StoreRecording(new DateTime(2026, 12, 1, 8, 30, 0), 1);

            Start("tap vlistBtn", "tap voiceListBox 0 detailBtn", "tap fileTrans");
            WaitFor(() => Output.Contains("服务器端未启动！"));

            Assert.Equal("VoiceDetail", PageName);
        }

        [Fact]
        public void TransferWithNoSettingsAsksForThemAndGoesBack()
        {
            // Only the lock-screen setting is stored, with no host or port.
            StoreSettings(false);
            StoreRecording(new DateTime(2026, 12, 1, 8, 30, 0), 1);

            Start("tap vlistBtn", "select voiceListBox 0", "tap fileTrans");

            Assert.Contains("[MessageBox] 请在设置界面设置主机IP和端口号！", Output);
            Assert.Equal("VoiceList", PageName);
        }
    }
}
