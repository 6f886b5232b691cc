/*
 * Plays cues and music through one Xact3DAudioManager and checks the cue state, the 3D distance,
 * and the music and pause flags the manager exposes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Toolkit;
using Xunit;

namespace Astralia.Tests.Audio
{
    /// <summary>
    /// Runs on the game's own sound banks (silent cues of one second). The OpenAL device is made
    /// once, so every test shares one manager and starts from silence.
    /// </summary>
    public class Xact3DAudioManagerTests
    {
        private static readonly Xact3DAudioManager audio = new Xact3DAudioManager(null,
                                                                                  "Content\\Audio\\Astralia.xgs",
                                                                                  "Content\\Audio\\Wave Bank.xwb",
                                                                                  "Content\\Audio\\Sound Bank.xsb");

        /// <summary>
        /// An emitter with a fixed orientation and no velocity. Only Position changes, so tests can
        /// move it and read the cue's distance.
        /// </summary>
        private sealed class Emitter : IAudioEmitter
        {
            public Vector3 Position { get; set; }
            public Vector3 Forward { get { return Vector3.Forward; } }
            public Vector3 Up { get { return Vector3.Up; } }
            public Vector3 Velocity { get { return Vector3.Zero; } }
        }

        /// <summary>
        /// xUnit makes a new instance for each test, so this runs before every test. Stopping
        /// everything and turning music on undoes whatever the previous test left behind.
        /// </summary>
        public Xact3DAudioManagerTests()
        {
            audio.StopAll();
            audio.IsMusicOn = true;
        }

        [Fact]
        public void EffectsPlayAndFollowTheirEmitters()
        {
            audio.PlayCue("uiClick");

            var emitter = new Emitter { Position = new Vector3(30, 40, 0) };
            audio.Listener.Position = Vector3.Zero;
            Cue explosion = audio.PlayCue("explosion", emitter);
            Assert.True(explosion.IsPlaying);
            // (30, 40, 0) is 50 units from a listener at the origin; the value is compared to
            // three decimal places.
            Assert.Equal(50, explosion.GetVariable("Distance"), 3);
            emitter.Position = new Vector3(0, 100, 0);
            // The cue's distance follows the moved emitter only after Update.
            audio.Update(new GameTime());
            Assert.Equal(100, explosion.GetVariable("Distance"), 3);

            Cue engine = null;
            // The ref overload leaves a cue that is still playing in place instead of starting
            // another one.
            audio.PlayCue("engine", ref engine);
            Cue first = engine;
            audio.PlayCue("engine", ref engine);
            Assert.Same(first, engine);
            Assert.True(engine.IsPlaying);
        }

        [Fact]
        public void MusicPlaysOneTrackAtATimeAndOnlyWhileOn()
        {
            audio.PlayMusic("AstraliaLoop");
            audio.PlayMusic("BattleLoop");
            Assert.Equal("BattleLoop", audio.MusicCueName);

            // With music off, PlayMusic starts nothing and no track name remains.
            audio.IsMusicOn = false;
            audio.PlayMusic("AstraliaLoop");
            Assert.Null(audio.MusicCueName);
        }

        [Fact]
        public void PausedEffectsResumeWhileTheMusicGoesOn()
        {
            audio.PlayMusic("AstraliaLoop");
            Cue alarm = null;
            audio.PlayCue("lowHpAlarm", ref alarm);

            // A paused cue reports IsPaused until ResumeEffects, after which it reports IsPlaying
            // again.
            audio.PauseEffects();
            Assert.True(audio.IsPaused);
            Assert.True(alarm.IsPaused);

            audio.ResumeEffects();
            Assert.False(audio.IsPaused);
            Assert.True(alarm.IsPlaying);
        }

        [Fact]
        public void StopAllSilencesEffectsAndMusic()
        {
            audio.PlayMusic("AstraliaLoop");
            Cue raygun = audio.PlayCue("weapon", new Emitter());
            Cue alarm = null;
            audio.PlayCue("lowHpAlarm", ref alarm);
            audio.PauseEffects();

            // StopAll also clears the pause flag set just before it.
            audio.StopAll();
            Assert.True(raygun.IsStopped && alarm.IsStopped);
            Assert.Null(audio.MusicCueName);
            Assert.False(audio.IsPaused);
        }
    }
}
