/*
 * Game component that owns the XACT audio objects and serves them through IPwnedSound. The
 * constructor builds the audio engine, two wave banks, the sound bank, the sound and music
 * categories and the music cue. It registers the component as a service and leaves it disabled.
 * Update pumps the audio engine only once the component is enabled. DoUnload, also run from
 * Dispose, releases the objects in reverse order of creation.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

#endregion

namespace Pwned
{
    /// <summary>
    /// This is a game component that implements IUpdateable.
    /// </summary>
    internal class SoundComponent : Microsoft.Xna.Framework.GameComponent, IPwnedSound
    {
        AudioEngine audioEngine;
        WaveBank waveBank;
        WaveBank scorewaveBank;
        SoundBank soundBank;

        AudioCategory musicCategory;
        AudioCategory soundCategory;
        Cue musicCue;
        public SoundComponent(Game game)
            : base(game)
        {
            game.Services.AddService(typeof(IPwnedSound), this);
          
            // XACT requires the engine to exist before the wave banks and sound bank that are
            // created from it.
            audioEngine = new AudioEngine("Content\\pwned.xgs");
            waveBank = new WaveBank(this.audioEngine, "Content\\myWaveBank.xwb");
            scorewaveBank = new WaveBank(this.audioEngine, "Content\\myScore.xwb");
            soundBank = new SoundBank(this.audioEngine, "Content\\mySoundBank.xsb");

         

            soundCategory = audioEngine.GetCategory("Default");
            musicCategory = audioEngine.GetCategory("Music");
            musicCue = soundBank.GetCue("music");

             

            // While disabled, Update does not run, so AudioEngine.Update is not called until
            // another component sets Enabled.
            this.Enabled = false;
         }

        /// <summary>
        /// Allows the game component to update itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        public override void Update(GameTime gameTime)
        {
            AudioEngine.Update();
            
        }


        /// <summary>
        /// Releases the cue before the banks and the banks before the engine. Each field is nulled,
        /// so a second call does nothing.
        /// </summary>
        public void DoUnload()
        {
            if (musicCue != null)
            {
                musicCue.Stop(AudioStopOptions.Immediate);
                musicCue.Dispose();
                musicCue = null;
            }


            if (soundBank != null)
            {
                soundBank.Dispose();
                soundBank = null;
            }

            if (waveBank != null)
            {
                waveBank.Dispose();
                waveBank = null;
            }
            if (scorewaveBank != null)
            {
                scorewaveBank.Dispose();
                scorewaveBank = null;
            }

            if (audioEngine != null)
            {
                audioEngine.Dispose();
                audioEngine = null;
            }


        }
        
        protected override void Dispose(bool disposing)
        {
            DoUnload();
            base.Dispose(disposing);
        }

        public void PlayMusic()
        {
            // Calls Play only on a prepared cue that is not already playing, so repeated calls
            // don't restart the music.
            if (!musicCue.IsPlaying && musicCue.IsPrepared)
            {
                musicCue.Play();
            }
            
        }

        public void SoundVolume(Settings.Volumes v)
        {
            // The enum value is divided by 4, so a value of 2 sets volume 0.5 and a value of 4
            // sets 1.0.
            float vol = (float)v / 4f;
            soundCategory.SetVolume(vol);
        }

        public void MusicVolume(Settings.Volumes v)
        {
            float vol = (float)v / 4f;
            musicCategory.SetVolume(vol);
        }


        public SoundBank SoundBank
        {
            get { return soundBank; }
        }

        public WaveBank WaveBank
        {
            get { return waveBank; }
        }


        public AudioEngine AudioEngine
        {
            get { return audioEngine; }
        }


    
    }
}
