// Stand-in for the Windows Phone runtime: Microsoft.Phone's pages, frame, shell and tasks, and the
// toolkit controls, with only the members that the app, its views and the phone stand-in use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : ContentControl
    {
        internal ProgressIndicator ProgressIndicator;
        internal Uri Uri;

        public ApplicationBar ApplicationBar { get; set; }
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }
        public event EventHandler<CancelEventArgs> BackKeyPress;

        internal bool PressBack()
        {
            CancelEventArgs e = new CancelEventArgs();
            BackKeyPress?.Invoke(this, e);
            return !e.Cancel;
        }
    }

    public class ObscuredEventArgs : EventArgs
    {
        public ObscuredEventArgs(bool isLocked)
        {
            IsLocked = isLocked;
        }

        public bool IsLocked { get; }
    }

    // Holds the pages: Navigate and GoBack take effect when the UI thread next runs queued work,
    // as on the phone.
    public class PhoneApplicationFrame : ContentControl
    {
        readonly List<PhoneApplicationPage> pages = new List<PhoneApplicationPage>();

        public PhoneApplicationFrame()
        {
            Current = this;
        }

        internal static PhoneApplicationFrame Current { get; private set; }
        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;
        public event EventHandler<ObscuredEventArgs> Obscured;
        public event EventHandler Unobscured;

        public bool CanGoBack
        {
            get { return pages.Count > 1; }
        }

        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() =>
            {
                string[] parts = source.OriginalString.Split('?', 2);
                string className = WindowsPhone.Xaml.Read(source).Attribute(WindowsPhone.Xaml.X + "Class").Value;
                Type type = Application.Current.GetType().Assembly.GetType(className);
                PhoneApplicationPage page = (PhoneApplicationPage)Activator.CreateInstance(type);
                page.NavigationService = new NavigationService(this);
                page.NavigationContext = new NavigationContext(parts.Length > 1 ? parts[1] : "");
                page.Uri = source;
                pages.Add(page);
                show(page);
            });
            // NavigationFailed is never raised in this stub; a page that can't be built throws
            // from the queued work instead.
            return true;
        }

        public void GoBack()
        {
            Dispatcher.BeginInvoke(() =>
            {
                // With a single page GoBack does nothing here, where the phone's frame throws
                // InvalidOperationException.
                if (CanGoBack)
                {
                    pages.RemoveAt(pages.Count - 1);
                    show(pages.Last());
                }
            });
        }

        void show(PhoneApplicationPage page)
        {
            Content = page;
            WindowsPhone.Phone.Out.WriteLine("[Page] " + page.Uri);
            // Only Navigated and the page's Loaded are raised; the phone's frame also calls the
            // pages' OnNavigatedFrom and OnNavigatedTo.
            Navigated?.Invoke(this, new NavigationEventArgs(page.Uri));
            page.RaiseLoaded();
        }

        // The Back key: the page may cancel it; from the first page it closes the app.
        internal void PressBack()
        {
            if (((PhoneApplicationPage)Content).PressBack())
            {
                if (CanGoBack)
                {
                    GoBack();
                }
                else
                {
                    WindowsPhone.Phone.Close();
                }
            }
        }

        internal void Lock(bool locked)
        {
            if (locked)
            {
                Obscured?.Invoke(this, new ObscuredEventArgs(true));
            }
            else
            {
                Unobscured?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class ToggleSwitch : ContentControl
    {
        bool? isChecked = false;

        public event EventHandler<RoutedEventArgs> Checked;
        public event EventHandler<RoutedEventArgs> Unchecked;
        public event EventHandler<RoutedEventArgs> Click;

        public bool? IsChecked
        {
            get { return isChecked; }
            set
            {
                if (value != isChecked)
                {
                    isChecked = value;
                    (value == true ? Checked : Unchecked)?.Invoke(this, new RoutedEventArgs());
                }
            }
        }

        internal override void Tap()
        {
            IsChecked = IsChecked != true;
            Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class ContextMenu : Control
    {
        public IList Items { get; } = new List<object>();
    }

    public static class ContextMenuService
    {
        // The menu takes its DataContext, and its items their names, from the element it is on.
        public static void SetContextMenu(DependencyObject element, ContextMenu value)
        {
            value.Parent = (FrameworkElement)element;
        }
    }

    public class MenuItem : Control
    {
        public object Header { get; set; }
        public event RoutedEventHandler Click;

        internal override void Tap()
        {
            Click?.Invoke(this, new RoutedEventArgs());
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode
    {
        Enabled,
        Disabled
    }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public IdleDetectionMode ApplicationIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        /// <summary>
        /// Activated and Deactivated are never raised by this stub: lock and unlock raise the
        /// frame's Obscured and Unobscured instead.
        /// </summary>
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void Launch()
        {
            Launching?.Invoke(this, new LaunchingEventArgs());
        }

        internal void Close()
        {
            Closing?.Invoke(this, new ClosingEventArgs());
        }
    }

    public class ApplicationBar
    {
        public IList Buttons { get; } = new List<object>();
        public IList MenuItems { get; } = new List<object>();
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Click;

        internal void Tap()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }

    public class ProgressIndicator
    {
        public string Text { get; set; }
        public bool IsIndeterminate { get; set; }
        public bool IsVisible { get; set; }
    }

    public static class SystemTray
    {
        public static bool IsVisible { get; set; }

        public static void SetProgressIndicator(DependencyObject element, ProgressIndicator progressIndicator)
        {
            ((Microsoft.Phone.Controls.PhoneApplicationPage)element).ProgressIndicator = progressIndicator;
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    // Stand-in for the store: it only says that the review page would open.
    public class MarketplaceReviewTask
    {
        public void Show()
        {
            WindowsPhone.Phone.Out.WriteLine("[Store] the store's review page for this app opens (store stand-in)");
        }
    }
}

namespace Microsoft.Phone.Net.NetworkInformation
{
    public enum NetworkInterfaceType
    {
        None,
        Ethernet,
        Wireless80211,
        MobileBroadbandGsm,
        MobileBroadbandCdma
    }

    // Read from this machine: its first up, non-loopback Ethernet or wireless interface.
    public static class NetworkInterface
    {
        public static NetworkInterfaceType NetworkInterfaceType
        {
            get
            {
                // Only Ethernet or Wireless80211 can come out, matched by name with the host's
                // interface type, so the mobile broadband values are never reported here.
                foreach (System.Net.NetworkInformation.NetworkInterface network in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (network.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up
                        && Enum.TryParse(network.NetworkInterfaceType.ToString(), out NetworkInterfaceType type)
                        && (type == NetworkInterfaceType.Ethernet || type == NetworkInterfaceType.Wireless80211))
                    {
                        return type;
                    }
                }
                return NetworkInterfaceType.None;
            }
        }
    }

    public static class DeviceNetworkInformation
    {
        public static bool IsWiFiEnabled
        {
            // True for an up Ethernet interface too, while the phone's property tells whether
            // Wi-Fi itself is switched on, connected or not.
            get { return NetworkInterface.NetworkInterfaceType != NetworkInterfaceType.None; }
        }
    }
}
