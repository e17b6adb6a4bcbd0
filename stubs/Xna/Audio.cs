// Stand-in for Microsoft XNA Framework 3.1: XACT audio. The engine and banks open their files and the cues
// and categories keep their state; no sound is made.
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioStopOptions { AsAuthored }

    public class AudioCategory
    {
        internal float fVolume = 1f;

        public void SetVolume(float volume) { fVolume = volume; }
    }

    public class AudioEngine
    {
        private readonly Dictionary<string, AudioCategory> categories = new Dictionary<string, AudioCategory>();

        public AudioEngine(string settingsFile) { File.OpenRead(settingsFile).Dispose(); }

        public void Update() { }

        public AudioCategory GetCategory(string name)
        {
            AudioCategory category;
            if (!categories.TryGetValue(name, out category)) categories[name] = category = new AudioCategory();
            return category;
        }
    }

    public class WaveBank
    {
        public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename) { File.OpenRead(nonStreamingWaveBankFilename).Dispose(); }
        public WaveBank(AudioEngine audioEngine, string streamingWaveBankFilename, int offset, short packetsize) { File.OpenRead(streamingWaveBankFilename).Dispose(); }
    }

    public class SoundBank
    {
        public SoundBank(AudioEngine audioEngine, string filename) { File.OpenRead(filename).Dispose(); }

        public Cue GetCue(string name) { return new Cue(); }
    }

    public class Cue
    {
        internal bool bPlaying;

        internal Cue() { }

        public bool IsStopped { get; private set; }

        /// <summary>
        /// Play only sets a flag; no sound plays, so IsStopped turns true only through Stop, while
        /// XNA also stops a cue by itself when its sound ends.
        /// </summary>
        public void Play() { bPlaying = true; }

        public void Stop(AudioStopOptions options)
        {
            bPlaying = false;
            IsStopped = true;
        }
    }
}
