namespace Toolkit
{
    public static class ToolkitUtils
    {
        /// <summary>
        /// Keeps the given width and picks the height that matches the display's aspect ratio,
        /// so a 16:9 display gets 1280x720 and a 4:3 one 1280x960.
        /// </summary>
        public static void DetectResolution(int width, float aspectRatio, ref int resultWidth, ref int resultHeight)
        {
            resultWidth = width;
            resultHeight = (int) System.Math.Round(width / aspectRatio);
        }
    }
}
