using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Text.Json;
using WindowsPhone;
using Xunit;

// The app is one per process: its tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VoiceRecorder.Tests
{
    // Each test starts the app as the example does, on an empty isolated store, and drives it with
    // the phone stand-in's touch commands.
    public abstract class AppTest
    {
        readonly StringWriter output = new StringWriter();

        protected AppTest()
        {
            // Each test gets its own writer, so Output holds only what this test printed.
            Phone.Out = output;
            // Environment variables are process-wide. Clearing this keeps a previous test's input
            // file from feeding the microphone, which then gives silence.
            Environment.SetEnvironmentVariable("MICROPHONE_INPUT", null);
            // The isolated store outlives each test within the process, so recordings and settings
            // from earlier tests are deleted here.
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                foreach (string name in store.GetFileNames())
                {
                    store.DeleteFile(name);
                }
            }
        }

        protected string Output
        {
            get { return output.ToString(); }
        }

        protected static string PageName
        {
            get { return Phone.Page.GetType().Name; }
        }

        protected static void Start(params string[] lines)
        {
            Phone.Start(() => new App(), lines);
        }

        protected static void Run(params string[] lines)
        {
            Phone.Run(lines);
        }

        protected static T Find<T>(string name)
        {
            return (T)Phone.Page.FindName(name);
        }

        // What the show command prints for the current page.
        protected string Show()
        {
            // Marks where the output ends now, so only what "show" prints is returned.
            int from = output.GetStringBuilder().Length;
            Run("show");
            return Output.Substring(from);
        }

        // Pumps the phone until the condition holds, for five seconds at the most.
        protected static void WaitFor(Func<bool> condition)
        {
            // 100 waits of 0.05 s give at most 5 s of phone time. The final assert fails the test
            // if the condition never held.
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Run("wait 0.05");
            }
            Assert.True(condition());
        }

        protected static void StoreSettings(bool allowIdleRecord, string host = null, string port = null)
        {
            // With no host, neither transfer key is written, and the port is then ignored.
            string transfer = host == null ? "" : ",\"fileTransHost\":\"" + host + "\",\"fileTransPort\":\"" + port + "\"";
            Store("__ApplicationSettings", Encoding.UTF8.GetBytes("{\"firstTime\":false,\"allowIdleRecord\":" + (allowIdleRecord ? "true" : "false") + transfer + "}"));
        }

        protected static JsonElement StoredSettings()
        {
            return JsonDocument.Parse(ReadStored("__ApplicationSettings")).RootElement;
        }

        // A recording named and written as the app does it: date_time_hourMin_ticks_vc.wav.
        protected static string StoreRecording(DateTime time, int seconds, string customName = "")
        {
            // For 2026-12-14 09:05:07 and 3 s this gives
            // "2026-12-14_09-05-07_09-05_30000000_vc.wav", since 3 s is 30,000,000 ticks. A custom
            // name goes between "_vc" and ".wav".
            string name = time.ToString("yyyy-MM-dd_HH-mm-ss_HH-mm_") + TimeSpan.FromSeconds(seconds).Ticks + "_vc" + customName + ".wav";
            Store(name, Wav(Samples(seconds)));
            return name;
        }

        protected static string[] Recordings()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // The settings file shares the store, so it is left out of the recordings.
                return store.GetFileNames().Where(name => name != "__ApplicationSettings").ToArray();
            }
        }

        protected static byte[] ReadStored(string name)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream file = store.OpenFile(name, FileMode.Open, FileAccess.Read))
            using (MemoryStream copy = new MemoryStream())
            {
                file.CopyTo(copy);
                return copy.ToArray();
            }
        }

        // Whether the app still holds the stored file open: it then can't be opened for writing.
        protected static bool HeldOpen(string name)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    store.OpenFile(name, FileMode.Open, FileAccess.ReadWrite).Dispose();
                    return false;
                }
                catch (IsolatedStorageException)
                {
                    return true;
                }
            }
        }

        // 16 kHz 16-bit mono samples.
        protected static byte[] Samples(int seconds)
        {
            // One second is 16000 samples of 2 bytes, so 32000 bytes. Seeding with the length
            // gives the same bytes for the same length in every run.
            byte[] samples = new byte[seconds * 32000];
            new Random(seconds).NextBytes(samples);
            return samples;
        }

        protected static byte[] Wav(byte[] samples)
        {
            MemoryStream wav = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(wav);
            writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            // The RIFF size counts everything after its own 8 bytes: the remaining 36 header bytes
            // plus the data.
            writer.Write(36 + samples.Length);
            writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            // fmt chunk of 16 bytes: PCM (1), one channel, 16000 Hz, 32000 bytes per second,
            // 2-byte blocks, 16 bits per sample.
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write(16000);
            writer.Write(32000);
            writer.Write((short)2);
            writer.Write((short)16);
            writer.Write(Encoding.ASCII.GetBytes("data"));
            writer.Write(samples.Length);
            writer.Write(samples);
            return wav.ToArray();
        }

        /// <summary>
        /// FileMode.Create truncates a file that already exists, so nothing of an earlier version
        /// remains.
        /// </summary>
        static void Store(string name, byte[] bytes)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream file = store.OpenFile(name, FileMode.Create))
            {
                file.Write(bytes, 0, bytes.Length);
            }
        }
    }
}
