using Microsoft.Xna.Framework;

namespace Toolkit
{
    /// <summary>
    /// A 2D camera that centres its position on a virtual screen of the given size.
    /// </summary>
    public class Camera2D
    {
        private readonly int virtualResX;
        private readonly int virtualResY;

        /// <summary>
        /// The world point shown at the centre of the screen. A field, so callers can set its
        /// components directly.
        /// </summary>
        public Vector2 Position;

        public Camera2D(int virtualResX, int virtualResY)
        {
            this.virtualResX = virtualResX;
            this.virtualResY = virtualResY;
            Zoom = 1;
        }

        public float Zoom { get; set; }

        /// <summary>
        /// The world rectangle that the camera shows.
        /// </summary>
        public Rectangle Viewport
        {
            get
            {
                int width = (int) (virtualResX / Zoom);
                int height = (int) (virtualResY / Zoom);
                return new Rectangle((int) Position.X - width / 2, (int) Position.Y - height / 2, width, height);
            }
        }

        /// <summary>
        /// Maps world coordinates to screen coordinates.
        /// </summary>
        public Matrix GetTransformationMatrix()
        {
            return Matrix.CreateTranslation(-Position.X, -Position.Y, 0) *
                   Matrix.CreateScale(Zoom, Zoom, 1) *
                   Matrix.CreateTranslation(virtualResX / 2f, virtualResY / 2f, 0);
        }
    }
}
