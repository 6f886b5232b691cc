/*
 * A level script that switches the music to the cue named by its item's Cue property.
 */
namespace Astralia.Scripts
{
    using System;
    using Astralia.Attributes;
    using Astralia.Gleed2D;
    using Astralia.Scripting;
    using Toolkit;

    [Script]
    public sealed class SwitchMusic : Script
    {
        private string cue;

        protected override void Initialize(Item item)
        {
            base.Initialize(item);

            cue = Item.GetCustomProperty<string>("Cue");
        }

        public override void Run(float elapsedTime)
        {
            Xact3DAudioManager audioManager = Item.Gameplay.AudioManager;

            // If the manager already holds this cue name, PlayMusic is not called again; a null
            // current name always leads to the switch.
            if (audioManager.MusicCueName != null &&
                audioManager.MusicCueName.Equals(cue))
                return;
            
            audioManager.PlayMusic(cue);
        }
    }
}
