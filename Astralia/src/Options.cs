/*
 * Holds the game's option settings and stores them as XML in a storage container through a
 * SaveDevice. The constructor fills Data with defaults and mouse-and-keyboard control. Load
 * replaces Data with the stored copy when the device is ready and the file exists. Save copies
 * Data into the XML wrapper before starting an asynchronous write. The debug flags are
 * compile-time constants.
 */
namespace Astralia
{
    using System;
    using Astralia.Attributes;
    using EasyStorage;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.GamerServices;
    using Toolkit;

    public class Options
    {
        private const string ContainerName = "AstraliaData";
        private const string FileNameOptions = "Options";

        public const bool GeometryDebug = false;
        public const bool SpatialHashingDebug = false;
        public const bool SteeringDebug = false;
        public const bool DrivingDebug = false;
        public const bool AiDebug = false;

        private readonly XmlStoreable<OptionsData> storeableData;
        public OptionsData Data;

        public Options()
        {
            Data = CreateDefaultOptions();
            // ControllerMode is set here rather than in CreateDefaultOptions, so a failed Load
            // resets the other fields but leaves ControllerMode at its type's default.
            Data.ControllerMode = ControllerMode.MouseAndKeyboard;

            storeableData = new XmlStoreable<OptionsData>(FileNameOptions);
        }

        private OptionsData CreateDefaultOptions()
        {
            return new OptionsData
                {
                    BloomToggle = true,
                    MusicToggle = true,
                    FullScreenToggle = true,
                    HideShortcutsToggle = false,
                    VibrationToggle = true,
                    Difficulty = DifficultyMode.Normal
                };
        }

        public void Save(SaveDevice saveDevice)
        {
            // Exceptions thrown while starting the save are ignored, and the game keeps its
            // in-memory Data.
            try
            {
                if (saveDevice.IsReady)
                {
                    storeableData.Data = Data;
                    saveDevice.SaveAsync(ContainerName, FileNameOptions, stream =>
                        {
                            storeableData.Save(stream);
                        });
                }
            }
            catch(Exception)
            {
            }
        }

        public void Load(SaveDevice saveDevice)
        {
            try
            {
                if (saveDevice.IsReady &&
                    saveDevice.FileExists(ContainerName, FileNameOptions))
                {
                    // Data is replaced only inside the callback; if the device is not ready or the
                    // file is missing, the current values stay.
                    saveDevice.Load(ContainerName, FileNameOptions, stream =>
                            {
                                storeableData.Load(stream);
                                Data = storeableData.Data;
                            });
                }
            }
            catch(Exception)
            {
                // Any failure while loading falls back to the defaults, unlike Profile.Load, which
                // keeps what it had.
                Data = CreateDefaultOptions();
            }
        }
    }

}
