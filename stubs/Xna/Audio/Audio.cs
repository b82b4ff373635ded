// Stand-in for XNA 3.1's XACT audio. No sound device: everything is inert, but the constructors
// check that the (placeholder) file exists, relative to the program folder when relative.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioStopOptions { Immediate = 1 }

    public struct AudioCategory
    {
        public void SetVolume(float volume) { }
    }

    public class AudioEngine : IDisposable
    {
        public AudioEngine(string settingsFile) { Check(settingsFile); }
        public AudioCategory GetCategory(string name) { return new AudioCategory(); }
        public void Update() { }
        public void Dispose() { }

        internal static void Check(string file)
        {
            string path = Path.Combine(AppContext.BaseDirectory, file.Replace('\\', '/'));
            if (!File.Exists(path)) throw new FileNotFoundException("Audio file not found.", path);
        }
    }

    public class WaveBank : IDisposable
    {
        public WaveBank(AudioEngine audioEngine, string nonStreamingWaveBankFilename) { AudioEngine.Check(nonStreamingWaveBankFilename); }
        public void Dispose() { }
    }

    public class SoundBank : IDisposable
    {
        public SoundBank(AudioEngine audioEngine, string filename) { AudioEngine.Check(filename); }
        public void PlayCue(string name) { }
        public Cue GetCue(string name) { return new Cue(); }
        public void Dispose() { }
    }

    public sealed class Cue : IDisposable
    {
        internal Cue() { }
        public bool IsPlaying { get; private set; }
        public bool IsPrepared { get { return !IsPlaying; } }
        /// <summary>
        /// Only sets the flag and plays nothing, so IsPlaying stays true until Stop is called,
        /// unlike XNA, where it turns false once the cue's sound ends.
        /// </summary>
        public void Play() { IsPlaying = true; }
        public void Stop(AudioStopOptions options) { IsPlaying = false; }
        public void Dispose() { }
    }
}
