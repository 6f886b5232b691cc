// Part of the content builder extension that builds the stand-ins' assets (the SpriteSheetRuntime
// sprite sheet and the placeholder videos); Content.mgcb references it.
namespace Astralia.ContentPipeline
{
    /// <summary>
    /// A placeholder video: only its frame size and length (frames are blank). Read from an
    /// XnaContent file by the standard XmlImporter.
    /// </summary>
    public class VideoContent
    {
        public int Width;
        public int Height;
        /// <summary>Length in seconds.</summary>
        public double Duration;
    }
}
