/*
 * Holds settings and player progress as plain structs with public fields only.
 */
namespace Astralia
{
    using System.Xml.Serialization;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.GamerServices;

    using Toolkit;
    using Toolkit.GameStates;

    /// <summary>
    /// Gameplay options including Bloom, Vibration, etc
    /// </summary>
    public struct OptionsData
    {
        /// <summary>
        /// A default OptionsData has every toggle false, ControllerMode MouseAndKeyboard and
        /// Difficulty Normal.
        /// </summary>
        public bool BloomToggle;

        public ControllerMode ControllerMode;

        public bool MusicToggle;

        public bool VibrationToggle;

        public bool FullScreenToggle;

        public bool HideShortcutsToggle;

        public DifficultyMode Difficulty;
    }

    public struct ProfileData
    {
        /// <summary>
        /// In a default ProfileData this is 0 and PlayingHistory is null.
        /// </summary>
        public int CurrentLevel;

        public SerializableCfSortedDictionary<int, HistoryEntry> PlayingHistory;
    }
}
