// Stand-in for Managed DirectX's DirectSound (Microsoft.DirectX.DirectSound), written from the
// project's callers. Buffers read their data and keep volume, position and play state; no sound
// comes out, as these machines have no audio device.
using System;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectSound
{
    public enum CooperativeLevel { Normal = 1, Priority = 2 }
    public enum BufferPlayFlags { Default = 0 }

    public class Device : IDisposable
    {
        public void SetCooperativeLevel(Control owner, CooperativeLevel level) { }

        public void Dispose() { }
    }

    public struct BufferStatus
    {
        public bool Playing { get; internal set; }
        public bool Terminated { get; internal set; }
    }

    public class SecondaryBuffer : IDisposable
    {
        readonly byte[] data;
        bool playing;
        int volume;

        /// <summary>Reads the file; a missing one throws.</summary>
        public SecondaryBuffer(string fileName, Device parent) { data = File.ReadAllBytes(fileName); }

        public SecondaryBuffer(Stream source, Device parent)
        {
            MemoryStream copy = new MemoryStream();
            source.CopyTo(copy);
            data = copy.ToArray();
        }

        public BufferStatus Status { get { return new BufferStatus { Playing = playing }; } }

        /// <summary>Hundredths of a decibel, -10000 (silent) to 0 (full).</summary>
        public int Volume
        {
            get { return volume; }
            set { volume = Math.Max(-10000, Math.Min(0, value)); }
        }

        internal int CurrentPosition { get; private set; }

        public void Play(int priority, BufferPlayFlags flags) { playing = true; }

        public void Stop() { playing = false; }

        public void SetCurrentPosition(int newPosition) { CurrentPosition = newPosition; }

        public void Dispose() { }
    }
}
