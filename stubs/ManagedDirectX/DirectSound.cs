// Stand-in for Managed DirectX 1.1 DirectSound: no sound is output. A buffer knows its WAV file's
// length, so Status.Playing stays true for as long as the sound would play.
using System;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectSound
{
    public enum CooperativeLevel { Priority = 2 }
    [Flags] public enum BufferPlayFlags { Default = 0 }

    public class Device : IDisposable
    {
        public void SetCooperativeLevel(Control owner, CooperativeLevel level) { }

        public void Dispose() { }
    }

    public class BufferDescription
    {
        public bool ControlVolume;
    }

    public struct BufferStatus
    {
        public bool Playing;
    }

    public class SecondaryBuffer : IDisposable
    {
        private int bytesPerSecond;
        private int lengthMs;
        private int positionMs;
        private int startTick;
        private bool playing;

        public SecondaryBuffer(string fileName, BufferDescription desc, Device parent)
        {
            // RIFF header, then chunks: "fmt " holds the byte rate, "data" the samples.
            using (BinaryReader reader = new BinaryReader(File.OpenRead(fileName)))
            {
                reader.ReadBytes(12);
                while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                {
                    string id = new string(reader.ReadChars(4));
                    int size = reader.ReadInt32();
                    long next = reader.BaseStream.Position + size + (size & 1);
                    if (id == "fmt ")
                    {
                        reader.ReadBytes(8);
                        bytesPerSecond = reader.ReadInt32();
                    }
                    else if (id == "data")
                    {
                        lengthMs = (int)(size * 1000L / Math.Max(1, bytesPerSecond));
                    }
                    reader.BaseStream.Position = next;
                }
            }
        }

        /// <summary>
        /// Only stored: no output is made, so unlike DirectSound the volume changes nothing that
        /// can be heard.
        /// </summary>
        public int Volume { get; set; }

        public BufferStatus Status
        {
            get
            {
                BufferStatus status = new BufferStatus();
                // Playing turns false on its own once the elapsed time reaches the data's length,
                // as a DirectSound buffer played without looping stops at its end.
                status.Playing = playing && CurrentMs() < lengthMs;
                return status;
            }
        }

        private int CurrentMs()
        {
            return playing ? positionMs + (Environment.TickCount - startTick) : positionMs;
        }

        public void Play(int priority, BufferPlayFlags flags)
        {
            if (playing) return;
            if (positionMs >= lengthMs) positionMs = 0;
            startTick = Environment.TickCount;
            playing = true;
        }

        public void Stop()
        {
            positionMs = Math.Min(CurrentMs(), lengthMs);
            playing = false;
        }

        /// <summary>
        /// The position is in bytes, as in the WAV data.
        /// </summary>
        public void SetCurrentPosition(int newPosition)
        {
            positionMs = (int)(newPosition * 1000L / Math.Max(1, bytesPerSecond));
            startTick = Environment.TickCount;
        }

        public void Dispose()
        {
            playing = false;
        }
    }
}
