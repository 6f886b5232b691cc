using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Toolkit
{
    /// <summary>
    /// Plays the cues of one XACT project: music (category "Music"), one track at a time, and
    /// effects (category "Default"), which may be placed in 3D at an emitter and follow it as it
    /// moves. Everything is set up in the constructor, as the component may be added to a game
    /// whose components have already been initialized.
    /// </summary>
    public class Xact3DAudioManager : GameComponent
    {
        private readonly AudioEngine audioEngine;
        private readonly WaveBank waveBank;
        private readonly SoundBank soundBank;
        private readonly AudioCategory musicCategory;
        private readonly AudioCategory effectsCategory;
        private readonly AudioEmitter audioEmitter = new AudioEmitter();
        private readonly List<KeyValuePair<Cue, IAudioEmitter>> emittedCues = new List<KeyValuePair<Cue, IAudioEmitter>>();
        private Cue musicCue;
        private bool isMusicOn = true;

        public Xact3DAudioManager(Game game, string settingsFile, string waveBankFile, string soundBankFile)
            : base(game)
        {
            audioEngine = new AudioEngine(settingsFile);
            // Loaded whole into memory: streaming wave banks do not play on every platform.
            waveBank = new WaveBank(audioEngine, waveBankFile);
            soundBank = new SoundBank(audioEngine, soundBankFile);
            musicCategory = audioEngine.GetCategory("Music");
            effectsCategory = audioEngine.GetCategory("Default");
            Listener = new AudioListener();
        }

        /// <summary>
        /// Where the sounds are heard from; 3D cues are placed relative to it.
        /// </summary>
        public AudioListener Listener { get; private set; }

        /// <summary>
        /// Turning music off stops the music that plays, and PlayMusic plays nothing while it is off.
        /// </summary>
        public bool IsMusicOn
        {
            get { return isMusicOn; }
            set
            {
                isMusicOn = value;
                if (!isMusicOn)
                {
                    StopMusic();
                }
            }
        }

        /// <summary>
        /// True between PauseEffects and ResumeEffects (or StopAll).
        /// </summary>
        public bool IsPaused { get; private set; }

        /// <summary>
        /// The music cue last started by PlayMusic, or null when no music has been started since
        /// the last stop.
        /// </summary>
        public string MusicCueName { get; private set; }

        public void PlayCue(string cueName)
        {
            soundBank.PlayCue(cueName);
        }

        /// <summary>
        /// Plays the cue at the emitter and keeps it there, on every Update, while it plays.
        /// </summary>
        public Cue PlayCue(string cueName, IAudioEmitter emitter)
        {
            Cue cue = soundBank.GetCue(cueName);
            Apply3D(cue, emitter);
            cue.Play();
            emittedCues.Add(new KeyValuePair<Cue, IAudioEmitter>(cue, emitter));
            return cue;
        }

        /// <summary>
        /// Plays the cue and stores it in cue, unless cue already holds one; the caller stops it
        /// and sets it back to null.
        /// </summary>
        public void PlayCue(string cueName, ref Cue cue)
        {
            if (cue == null)
            {
                cue = soundBank.GetCue(cueName);
                cue.Play();
            }
        }

        /// <summary>
        /// Plays the music cue in place of the music that plays, unless music is off or the same
        /// cue still plays.
        /// </summary>
        public void PlayMusic(string cueName)
        {
            if (!isMusicOn)
            {
                return;
            }
            if (musicCue != null && cueName == MusicCueName && !musicCue.IsStopped)
            {
                return;
            }
            StopMusic();
            musicCue = soundBank.GetCue(cueName);
            musicCue.Play();
            MusicCueName = cueName;
        }

        public void StopMusic()
        {
            musicCategory.Stop(AudioStopOptions.Immediate);
            musicCue = null;
            MusicCueName = null;
        }

        public void PauseEffects()
        {
            effectsCategory.Pause();
            IsPaused = true;
        }

        public void ResumeEffects()
        {
            effectsCategory.Resume();
            IsPaused = false;
        }

        public void StopAll()
        {
            effectsCategory.Stop(AudioStopOptions.Immediate);
            StopMusic();
            emittedCues.Clear();
            IsPaused = false;
        }

        public override void Update(GameTime gameTime)
        {
            emittedCues.RemoveAll(entry => entry.Key.IsDisposed || entry.Key.IsStopped);
            foreach (KeyValuePair<Cue, IAudioEmitter> entry in emittedCues)
            {
                Apply3D(entry.Key, entry.Value);
            }
            audioEngine.Update();
            base.Update(gameTime);
        }

        private void Apply3D(Cue cue, IAudioEmitter emitter)
        {
            audioEmitter.Position = emitter.Position;
            audioEmitter.Forward = emitter.Forward;
            audioEmitter.Up = emitter.Up;
            audioEmitter.Velocity = emitter.Velocity;
            cue.Apply3D(Listener, audioEmitter);
        }
    }
}
