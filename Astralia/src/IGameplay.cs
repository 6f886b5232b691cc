/*
 * Declares the shared gameplay context: options, camera, content, player, HUD level, world and
 * bullet layers, effects, audio, text, input focus and a slow-time mode. Consumers reach these
 * services through this one interface rather than holding each separately.
 */
namespace Astralia
{
    using Astralia.Gleed2D;
    using Astralia.Misc;
    using Astralia.Particles;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using System.Collections.Generic;
    using Toolkit;
    using Toolkit.PostProcess;

    public interface IGameplay
    {
        Options Options { get; }

        Camera2D Camera { get; }

        ContentManager Content { get; }

        Item Player { get; }

        Level Hud { get; }

        Layer World { get; }

        Layer Bullets { get; }

        List<Item> PoiMarkers { get; }

        List<string> CheckPoints { get; }

        ParticleEffectManager ParticleEffectManager { get; }

        PostProcessComponent PostProcessComponent { get; }

        Xact3DAudioManager AudioManager { get; }

        bool IsSlowTime { get; }

        MarkupTextEngine MarkupTextEngine { get; }

        float SlowTimePercentComplete { get; }

        Game Game { get; }

        PlayerIndex PlayerIndex { get; }

        bool HudHasInput { get; }

        /// <summary>
        /// Typed as object and settable, so any HUD element type can take focus.
        /// </summary>
        object FocusedHudElement { get; set; }

        SpriteFont DebugFont { get; }

        Rumble Rumble { get; }

        /// <summary>
        /// Takes the screen position by reference and returns the converted virtual position.
        /// </summary>
        Vector2 ScreenToVirtual(ref Vector2 mouseTarget);

        void StopSlowTime();

        /// <summary>
        /// Starts slow time for the given duration; IsSlowTime and SlowTimePercentComplete report
        /// its progress, and StopSlowTime ends it early.
        /// </summary>
        void StartSlowTime(float slowTimeDuration);
    }
}
