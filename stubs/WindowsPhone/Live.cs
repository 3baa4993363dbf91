// Stand-in for the Live SDK: sign-in and cloud storage are not rebuilt. The sign-in button signs in
// at a tap, and the "drive" is the folder named by SKYDRIVE_DIR (default SkyDrive in the current
// folder). Completions come through the UI thread's dispatcher.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Live;

namespace Microsoft.Live
{
    public enum LiveConnectSessionStatus
    {
        Unknown,
        Connected,
        NotConnected
    }

    public class LiveConnectSession
    {
    }

    public class LiveOperationCompletedEventArgs : EventArgs
    {
        internal LiveOperationCompletedEventArgs(Exception error)
        {
            Error = error;
        }

        public Exception Error { get; }
    }

    public class LiveConnectClient
    {
        public LiveConnectClient(LiveConnectSession session)
        {
        }

        public event EventHandler<LiveOperationCompletedEventArgs> GetCompleted;
        public event EventHandler<LiveOperationCompletedEventArgs> UploadCompleted;

        public void GetAsync(string path, object userState)
        {
            // Completes with no error and no result whatever path is asked for, where the Live SDK
            // returns that object's data from the cloud.
            Deployment.Current.Dispatcher.BeginInvoke(() => GetCompleted?.Invoke(this, new LiveOperationCompletedEventArgs(null)));
        }

        public void UploadAsync(string path, string fileName, Stream inputStream)
        {
            // path is ignored: the file is written to the local folder before UploadAsync returns,
            // and only the completion is queued.
            string folder = Environment.GetEnvironmentVariable("SKYDRIVE_DIR") ?? "SkyDrive";
            string target = Path.Combine(folder, fileName);
            Exception error = null;
            if (File.Exists(target))
            {
                error = new IOException("The resource '" + fileName + "' already exists.");
            }
            else
            {
                Directory.CreateDirectory(folder);
                using (FileStream file = File.Create(target))
                {
                    inputStream.CopyTo(file);
                }
            }
            Deployment.Current.Dispatcher.BeginInvoke(() => UploadCompleted?.Invoke(this, new LiveOperationCompletedEventArgs(error)));
        }
    }
}

namespace Microsoft.Live.Controls
{
    public class LiveConnectSessionChangedEventArgs : EventArgs
    {
        public LiveConnectSessionChangedEventArgs(LiveConnectSessionStatus status, LiveConnectSession session)
        {
            Status = status;
            Session = session;
        }

        public LiveConnectSessionStatus Status { get; }
        public LiveConnectSession Session { get; }
    }

    public class SignInButton : Control
    {
        public event RoutedEventHandler Click;
        public event EventHandler<LiveConnectSessionChangedEventArgs> SessionChanged;

        internal override void Tap()
        {
            Click?.Invoke(this, new RoutedEventArgs());
            SessionChanged?.Invoke(this, new LiveConnectSessionChangedEventArgs(LiveConnectSessionStatus.Connected, new LiveConnectSession()));
        }
    }
}
