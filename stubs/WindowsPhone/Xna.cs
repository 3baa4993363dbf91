// Stand-in for XNA's microphone on the phone: 16000 Hz, 16-bit mono. Its samples come from the file
// named by MICROPHONE_INPUT (16 kHz 16-bit mono PCM, a WAV header skipped), silence without it.
using System;
using System.IO;
using Microsoft.Xna.Framework.Audio;

namespace Microsoft.Xna.Framework
{
    public static class FrameworkDispatcher
    {
        public static void Update()
        {
            Microphone.Default.Update();
        }
    }
}

namespace Microsoft.Xna.Framework.Audio
{
    public enum MicrophoneState
    {
        Started,
        Stopped
    }

    // Only VoiceList's unused field names it.
    public sealed class SoundEffectInstance
    {
    }

    public sealed class Microphone
    {
        static Microphone current;
        Stream input;
        DateTime nextBuffer;

        public static Microphone Default
        {
            get { return current ?? (current = new Microphone()); }
        }

        public event EventHandler<EventArgs> BufferReady;
        public TimeSpan BufferDuration { get; set; } = TimeSpan.FromSeconds(1);
        public MicrophoneState State { get; private set; } = MicrophoneState.Stopped;

        public int SampleRate
        {
            get { return 16000; }
        }

        public int GetSampleSizeInBytes(TimeSpan duration)
        {
            return (int)(duration.Ticks * SampleRate / TimeSpan.TicksPerSecond) * 2;
        }

        public TimeSpan GetSampleDuration(int sizeInBytes)
        {
            return TimeSpan.FromTicks(sizeInBytes / 2 * TimeSpan.TicksPerSecond / SampleRate);
        }

        public void Start()
        {
            string path = Environment.GetEnvironmentVariable("MICROPHONE_INPUT");
            if (input == null && !string.IsNullOrEmpty(path))
            {
                input = File.OpenRead(path);
                byte[] riff = new byte[4];
                input.ReadAtLeast(riff, 4, false);
                input.Position = System.Text.Encoding.ASCII.GetString(riff) == "RIFF" ? 44 : 0;
            }
            State = MicrophoneState.Started;
            nextBuffer = DateTime.UtcNow + BufferDuration;
        }

        public void Stop()
        {
            State = MicrophoneState.Stopped;
        }

        public int GetData(byte[] buffer)
        {
            // The whole buffer is filled on every call, from the file or with zeros, however
            // little time has passed. A real microphone hands over only what it has captured.
            int read = input == null ? 0 : input.ReadAtLeast(buffer, buffer.Length, false);
            Array.Clear(buffer, read, buffer.Length - read);
            return buffer.Length;
        }

        // One BufferReady for each BufferDuration of real time since Start.
        internal void Update()
        {
            while (State == MicrophoneState.Started && DateTime.UtcNow >= nextBuffer)
            {
                nextBuffer += BufferDuration;
                BufferReady?.Invoke(this, EventArgs.Empty);
            }
        }

        internal static void Reset()
        {
            current?.input?.Dispose();
            current = null;
        }
    }
}
