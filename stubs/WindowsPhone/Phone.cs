// Stand-in for the phone itself: it starts the app as the phone does, runs its one UI thread (queued
// work and due timers) and takes the touch commands, from standard input in the example and from
// the tests' own lines. A message box's question takes the next line as its answer.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework.Audio;

namespace WindowsPhone
{
    public static class Phone
    {
        static readonly Queue<string> script = new Queue<string>();
        static Func<string> nextLine;

        public static TextWriter Out { get; set; } = Console.Out;
        public static bool Closed { get; private set; }

        public static PhoneApplicationPage Page
        {
            get { return (PhoneApplicationPage)PhoneApplicationFrame.Current.Content; }
        }

        // Starts the app, then runs the lines: touch commands, and the answers to its questions.
        public static void Start(Func<Application> createApp, params string[] lines)
        {
            nextLine = () => script.Count > 0 ? script.Dequeue() : null;
            launch(createApp, lines);
            Run();
        }

        public static void Run(params string[] lines)
        {
            foreach (string line in lines)
            {
                script.Enqueue(line);
            }
            for (string line; !Closed && (line = nextLine()) != null;)
            {
                execute(() => command(line));
            }
        }

        // Starts the app and takes its lines from input until quit or the end of input, keeping the
        // UI thread running in between.
        public static void Start(Func<Application> createApp, TextReader input)
        {
            BlockingCollection<string> lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                for (string line; (line = input.ReadLine()) != null;)
                {
                    lines.Add(line);
                }
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
            nextLine = () => lines.TryTake(out string line, Timeout.Infinite) ? line : null;
            launch(createApp);
            while (!Closed)
            {
                if (!lines.TryTake(out string line, 20))
                {
                    line = lines.IsCompleted ? "quit" : "";
                }
                execute(() => command(line));
            }
        }

        internal static string Answer()
        {
            return nextLine()?.Trim();
        }

        // As the phone closes an app: Closing, then the settings are saved.
        internal static void Close()
        {
            PhoneApplicationService.Current.Close();
            IsolatedStorageSettings.ApplicationSettings.Save();
            Closed = true;
            Out.WriteLine("[Phone] the app has closed");
        }

        static void launch(Func<Application> createApp, params string[] lines)
        {
            Closed = false;
            script.Clear();
            foreach (string line in lines)
            {
                script.Enqueue(line);
            }
            Dispatcher.Reset();
            DispatcherTimer.Reset();
            Microphone.Reset();
            IsolatedStorageSettings.Reset();
            execute(() =>
            {
                createApp();
                PhoneApplicationService.Current.Launch();
                PhoneApplicationFrame.Current.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
            });
        }

        // An exception that the app leaves unhandled raises UnhandledException and ends the app.
        static void execute(Action action)
        {
            try
            {
                action();
                pump(TimeSpan.Zero);
            }
            catch (Exception e)
            {
                Closed = true;
                Application.Current?.RaiseUnhandledException(e);
                throw;
            }
        }

        /// <summary>
        /// Queued work and due timers run only here, after each command and through a wait, not as
        /// they fall due on the phone.
        /// </summary>
        static void pump(TimeSpan span)
        {
            DateTime end = DateTime.UtcNow + span;
            while (true)
            {
                Dispatcher.RunQueued();
                DispatcherTimer.RunDue();
                Dispatcher.RunQueued();
                if (Closed || DateTime.UtcNow >= end)
                {
                    return;
                }
                Thread.Sleep(5);
            }
        }

        static void command(string line)
        {
            string[] words = line.Trim().Split(' ');
            switch (words[0])
            {
                case "tap":
                    tap(words.Length > 3 ? row(words).FindName(words[3]) : Page.FindName(words[1]));
                    break;
                case "select":
                    ((ListBox)Page.FindName(words[1])).SelectedItem = row(words).DataContext;
                    break;
                case "type":
                    ((TextBox)Page.FindName(words[1])).Text = words.Length > 2 ? line.Trim().Split(' ', 3)[2] : "";
                    break;
                case "slide":
                    ((Slider)Page.FindName(words[1])).Drag(double.Parse(words[2], CultureInfo.InvariantCulture));
                    break;
                case "back":
                    PhoneApplicationFrame.Current.PressBack();
                    break;
                case "lock":
                case "unlock":
                    PhoneApplicationFrame.Current.Lock(words[0] == "lock");
                    break;
                case "wait":
                    pump(TimeSpan.FromSeconds(double.Parse(words[1], CultureInfo.InvariantCulture)));
                    break;
                case "show":
                    show(Page);
                    break;
                case "quit":
                    Close();
                    break;
                case "":
                case "ok":
                case "cancel":
                    break;
                default:
                    Out.WriteLine("[Phone] unknown command: " + line);
                    break;
            }
        }

        static FrameworkElement row(string[] words)
        {
            return ((ListBox)Page.FindName(words[1])).Rows[int.Parse(words[2])];
        }

        static void tap(object target)
        {
            if (target is Control control && control.IsEnabled)
            {
                control.Tap();
            }
            else if (target is ApplicationBarMenuItem item && item.IsEnabled)
            {
                item.Tap();
            }
            else
            {
                Out.WriteLine("[Phone] nothing enabled to tap there");
            }
        }

        // The current page: its visible named elements, list rows, app bar and tray.
        static void show(PhoneApplicationPage page)
        {
            Out.WriteLine("[Show] " + page.Uri);
            describe(page);
            if (page.ApplicationBar != null)
            {
                foreach (ApplicationBarMenuItem item in page.ApplicationBar.Buttons.Cast<ApplicationBarMenuItem>().Concat(page.ApplicationBar.MenuItems.Cast<ApplicationBarMenuItem>()))
                {
                    string name = page.Names.FirstOrDefault(entry => entry.Value == item).Key;
                    Out.WriteLine("  appbar " + name + ": " + item.Text + (item.IsEnabled ? "" : " (disabled)"));
                }
            }
            if (page.ProgressIndicator != null && page.ProgressIndicator.IsVisible)
            {
                Out.WriteLine("  tray: " + page.ProgressIndicator.Text);
            }
        }

        static void describe(FrameworkElement element)
        {
            if (element.Visibility == Visibility.Collapsed)
            {
                return;
            }
            if (element.Name != null && !(element is Panel))
            {
                Out.WriteLine("  " + element.Name + ": " + text(element) + ((element as Control)?.IsEnabled == false ? " (disabled)" : ""));
            }
            if (element is ListBox list)
            {
                for (int i = 0; i < list.Rows.Count; i++)
                {
                    List<string> texts = new List<string>();
                    collect(list.Rows[i], texts);
                    Out.WriteLine("    row " + i + ": " + string.Join(" | ", texts));
                }
            }
            foreach (FrameworkElement child in element.LogicalChildren)
            {
                describe(child);
            }
        }

        static void collect(FrameworkElement element, List<string> texts)
        {
            if (element is TextBlock || element.Name != null)
            {
                texts.Add((element.Name == null ? "" : element.Name + "=") + text(element));
            }
            foreach (FrameworkElement child in element.LogicalChildren)
            {
                collect(child, texts);
            }
        }

        static string text(FrameworkElement element)
        {
            switch (element)
            {
                case TextBlock block:
                    return block.Text + (block.Foreground == null ? "" : " (" + block.Foreground + ")");
                case TextBox box:
                    return box.Text;
                case ToggleSwitch toggle:
                    return toggle.Content + (toggle.IsChecked == true ? " (on)" : " (off)");
                case Slider slider:
                    return slider.Value + " of " + slider.Maximum;
                case MediaElement media:
                    return media.CurrentState + " at " + media.Position.ToString(@"mm\:ss");
                case ContentControl control:
                    return control.Content as string ?? ((control.Background as ImageBrush)?.ImageSource as BitmapImage)?.UriSource.ToString();
                default:
                    return "";
            }
        }
    }
}
