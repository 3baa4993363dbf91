// Stand-in for the Windows Phone runtime: Silverlight's System.Windows core, with only the types and
// members that the app, its views and the phone stand-in use.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using WindowsPhone;

namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }
        public UIElement RootVisual { get; set; }
        public SilverlightHost Host { get; } = new SilverlightHost();
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Xaml.Load(component, resourceLocator);
        }

        internal void RaiseUnhandledException(Exception exception)
        {
            UnhandledException?.Invoke(this, new ApplicationUnhandledExceptionEventArgs(exception, false));
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; }
        public bool Handled { get; set; }
    }

    public class DependencyObject
    {
        public Dispatcher Dispatcher
        {
            get { return Dispatcher.UI; }
        }
    }

    public sealed class Deployment : DependencyObject
    {
        public static Deployment Current { get; } = new Deployment();
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
    }

    public class FrameworkElement : UIElement
    {
        object dataContext;
        // The names of a view or of one list row; FindName looks in the nearest one up the tree.
        internal Dictionary<string, object> Names;

        public string Name { get; set; }
        public object Tag { get; set; }
        public FrameworkElement Parent { get; internal set; }
        public event RoutedEventHandler Loaded;

        public object DataContext
        {
            get { return dataContext ?? Parent?.DataContext; }
            set { dataContext = value; }
        }

        internal virtual IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return new FrameworkElement[0]; }
        }

        public object FindName(string name)
        {
            for (FrameworkElement element = this; element != null; element = element.Parent)
            {
                if (element.Names != null)
                {
                    return element.Names.TryGetValue(name, out object found) ? found : null;
                }
            }
            return null;
        }

        internal void RaiseLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public struct Duration
    {
        public Duration(TimeSpan timeSpan)
        {
            TimeSpan = timeSpan;
        }

        public TimeSpan TimeSpan { get; }
    }

    // A ListBox row's view, built for each item by the XAML reader.
    public class DataTemplate
    {
        internal XElement Content;
        internal object Component;
    }

    public enum MessageBoxButton
    {
        OK,
        OKCancel
    }

    public enum MessageBoxResult
    {
        None,
        OK,
        Cancel
    }

    // Prints each message; a question takes its answer, ok or cancel, from the phone's input.
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, null, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            // Unlike the phone's MessageBox, nothing is drawn and the call doesn't wait for a tap.
            // An OK box returns OK at once, and a question blocks only on the next answer line.
            Phone.Out.WriteLine("[MessageBox] " + (caption == null ? "" : caption + ": ") + messageBoxText
                + (button == MessageBoxButton.OK ? "" : " (ok/cancel)"));
            if (button == MessageBoxButton.OK)
            {
                return MessageBoxResult.OK;
            }
            return Phone.Answer() == "ok" ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }
    }
}

namespace System.Windows.Threading
{
    // The one UI thread's queue: work from any thread waits here until the phone pumps it.
    public class Dispatcher
    {
        static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        internal static readonly Dispatcher UI = new Dispatcher();

        public void BeginInvoke(Action a)
        {
            queue.Enqueue(a);
        }

        internal static void RunQueued()
        {
            while (queue.TryDequeue(out Action action))
            {
                action();
            }
        }

        internal static void Reset()
        {
            queue.Clear();
        }
    }

    public class DispatcherTimer
    {
        static readonly List<DispatcherTimer> running = new List<DispatcherTimer>();
        DateTime due;

        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        public void Start()
        {
            due = DateTime.UtcNow + Interval;
            if (!running.Contains(this))
            {
                running.Add(this);
            }
        }

        public void Stop()
        {
            running.Remove(this);
        }

        internal static void RunDue()
        {
            foreach (DispatcherTimer timer in running.ToArray())
            {
                if (running.Contains(timer) && DateTime.UtcNow >= timer.due)
                {
                    timer.due = DateTime.UtcNow + timer.Interval;
                    timer.Tick?.Invoke(timer, EventArgs.Empty);
                }
            }
        }

        internal static void Reset()
        {
            running.Clear();
        }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
    }

    public sealed class NavigationService
    {
        readonly PhoneApplicationFrame frame;

        internal NavigationService(PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool CanGoBack
        {
            get { return frame.CanGoBack; }
        }

        public bool Navigate(Uri source)
        {
            return frame.Navigate(source);
        }

        public void GoBack()
        {
            frame.GoBack();
        }
    }

    public sealed class NavigationContext
    {
        internal NavigationContext(string query)
        {
            foreach (string pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split('=', 2);
                QueryString[Uri.UnescapeDataString(parts[0])] = Uri.UnescapeDataString(parts.Length > 1 ? parts[1] : "");
            }
        }

        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Input
{
    public class MouseEventArgs : RoutedEventArgs
    {
    }
}

// Empty types: the generated halves and VoiceList import these namespaces, so each needs one type.
namespace System.Windows.Automation
{
    public static class AutomationProperties
    {
    }
}

namespace System.Windows.Automation.Peers
{
    public abstract class AutomationPeer
    {
    }
}

namespace System.Windows.Automation.Provider
{
    public interface IRawElementProviderSimple
    {
    }
}

namespace System.Windows.Ink
{
    public class Stroke
    {
    }
}

namespace System.Windows.Media.Animation
{
    public class Storyboard
    {
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
    }
}
