using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Toolkit
{
    public class Xact3DAudioManager : GameComponent
    {
        public Xact3DAudioManager(Game game, string settingsFile, string waveBankFile, string soundBankFile)
            : base(game)
        {
        }

        public AudioListener Listener { get { throw new NotImplementedException(); } }
        public bool IsMusicOn { get; set; }
        public bool IsPaused { get { throw new NotImplementedException(); } }
        public string MusicCueName { get { throw new NotImplementedException(); } }
        public void PlayCue(string cueName) { throw new NotImplementedException(); }
        public Cue PlayCue(string cueName, IAudioEmitter emitter) { throw new NotImplementedException(); }
        public void PlayCue(string cueName, ref Cue cue) { throw new NotImplementedException(); }
        public void PlayMusic(string cueName) { throw new NotImplementedException(); }
        public void StopMusic() { throw new NotImplementedException(); }
        public void PauseEffects() { throw new NotImplementedException(); }
        public void ResumeEffects() { throw new NotImplementedException(); }
        public void StopAll() { throw new NotImplementedException(); }
    }
}
