// Stand-in for the Windows Phone runtime: Silverlight's controls and media types, as property
// holders with the events the app uses. A tap reaches a control only while it is enabled.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using WindowsPhone;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
        public Brush Background { get; set; }

        /// <summary>
        /// Always gives true and moves no focus here, while Silverlight's Control.Focus gives false
        /// when the control can't take focus, for example while it is disabled.
        /// </summary>
        public bool Focus()
        {
            return true;
        }

        internal virtual void Tap()
        {
        }
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return Content is FrameworkElement element ? new[] { element } : base.LogicalChildren; }
        }
    }

    public class Panel : FrameworkElement
    {
        public List<FrameworkElement> Children { get; } = new List<FrameworkElement>();

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return Children; }
        }
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class Canvas : Panel
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
        public string Foreground { get; set; }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class Button : ButtonBase
    {
    }

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public class TextBox : Control
    {
        string text = "";

        public int SelectionStart { get; set; }
        public event EventHandler<TextChangedEventArgs> TextChanged;

        public string Text
        {
            get { return text; }
            set
            {
                if (value != text)
                {
                    text = value;
                    TextChanged?.Invoke(this, new TextChangedEventArgs());
                }
            }
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    // One row a item of ItemsSource, built from ItemTemplate and rebuilt when the items change.
    public class ListBox : Control
    {
        IEnumerable itemsSource;
        object selectedItem;
        internal readonly List<FrameworkElement> Rows = new List<FrameworkElement>();

        public DataTemplate ItemTemplate { get; set; }
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                if (itemsSource is INotifyCollectionChanged old)
                {
                    old.CollectionChanged -= itemsChanged;
                }
                itemsSource = value;
                if (value is INotifyCollectionChanged items)
                {
                    items.CollectionChanged += itemsChanged;
                }
                itemsChanged(this, null);
            }
        }

        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (value != selectedItem)
                {
                    selectedItem = value;
                    SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
                }
            }
        }

        void itemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Rows.Clear();
            foreach (object item in itemsSource ?? new object[0])
            {
                Rows.Add(Xaml.Row(ItemTemplate, item, this));
            }
            if (!Rows.Any(row => row.DataContext == selectedItem))
            {
                SelectedItem = null;
            }
        }
    }

    public class Slider : Control
    {
        /// <summary>
        /// Not kept between 0 and Maximum, and no ValueChanged is raised, unlike Silverlight's
        /// Slider, which coerces Value into its Minimum to Maximum range.
        /// </summary>
        public double Value { get; set; }
        public double Maximum { get; set; }
        public event EventHandler<MouseEventArgs> MouseMove;
        public event EventHandler<MouseEventArgs> MouseLeave;

        // A finger drags the thumb to value and lets go.
        internal void Drag(double value)
        {
            Value = value;
            MouseMove?.Invoke(this, new MouseEventArgs());
            MouseLeave?.Invoke(this, new MouseEventArgs());
        }
    }

    // Plays a 16-bit PCM WAV in real time without sound: the header gives its length, and the
    // position moves with the clock while playing.
    public class MediaElement : FrameworkElement
    {
        readonly DispatcherTimer clock = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(20) };
        TimeSpan position;
        DateTime started;

        public MediaElement()
        {
            clock.Tick += (sender, e) =>
            {
                if (Position >= NaturalDuration.TimeSpan)
                {
                    Pause();
                    position = NaturalDuration.TimeSpan;
                    MediaEnded?.Invoke(this, new RoutedEventArgs());
                }
            };
        }

        public MediaElementState CurrentState { get; private set; }
        public Duration NaturalDuration { get; private set; }
        public event RoutedEventHandler MediaOpened;
        public event RoutedEventHandler MediaEnded;

        public TimeSpan Position
        {
            get { return CurrentState == MediaElementState.Playing ? position + (DateTime.UtcNow - started) : position; }
            set
            {
                position = value;
                started = DateTime.UtcNow;
            }
        }

        // The app only sets it to null; the stream it gave SetSource stays the app's to close.
        public Uri Source
        {
            // Always null, and the setter ignores its value and only stops and closes, where
            // Silverlight's MediaElement opens the media at the given Uri.
            get { return null; }
            set
            {
                Stop();
                CurrentState = MediaElementState.Closed;
            }
        }

        public void SetSource(Stream stream)
        {
            clock.Stop();
            byte[] header = new byte[44];
            stream.ReadExactly(header);
            // Only a canonical 44-byte header is read: the data size at byte 40 over the byte rate
            // at byte 28, so 64000 bytes at 32000 bytes a second give 2 seconds; Silverlight's
            // MediaElement decodes the stream itself instead.
            double seconds = (double)BitConverter.ToInt32(header, 40) / BitConverter.ToInt32(header, 28);
            NaturalDuration = new Duration(TimeSpan.FromSeconds(seconds));
            position = TimeSpan.Zero;
            CurrentState = MediaElementState.Opening;
            Dispatcher.BeginInvoke(() =>
            {
                if (CurrentState == MediaElementState.Opening)
                {
                    CurrentState = MediaElementState.Stopped;
                }
                MediaOpened?.Invoke(this, new RoutedEventArgs());
            });
        }

        public void Play()
        {
            if (CurrentState != MediaElementState.Playing)
            {
                started = DateTime.UtcNow;
                CurrentState = MediaElementState.Playing;
                clock.Start();
            }
        }

        public void Pause()
        {
            position = Position;
            CurrentState = MediaElementState.Paused;
            clock.Stop();
        }

        public void Stop()
        {
            position = TimeSpan.Zero;
            CurrentState = MediaElementState.Stopped;
            clock.Stop();
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        internal override void Tap()
        {
            Click?.Invoke(this, new RoutedEventArgs());
        }
    }
}

namespace System.Windows.Media
{
    public abstract class Brush
    {
    }

    public class ImageBrush : Brush
    {
        public ImageSource ImageSource { get; set; }
    }

    public abstract class ImageSource
    {
    }

    public enum MediaElementState
    {
        Closed,
        Opening,
        Playing,
        Paused,
        Stopped
    }
}

namespace System.Windows.Media.Imaging
{
    public enum BitmapCreateOptions
    {
        None,
        IgnoreImageCache
    }

    // Names its image only; nothing is drawn.
    public class BitmapImage : ImageSource
    {
        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; }
        public BitmapCreateOptions CreateOptions { get; set; }
    }
}
