using Microsoft.Xna.Framework.Graphics;

namespace Toolkit.PostProcess
{
    /// <summary>
    /// One pass of a PostProcessComponent's chain. A pass reads the output of the pass before it
    /// (the scene for the first one) and draws into the target the component has set: its own
    /// output target, or the component's final target when it is the last pass.
    /// </summary>
    public abstract class PostProcessEffect
    {
        private readonly bool sizedBySource;
        private RenderTarget2D output;

        /// <summary>
        /// An effect whose output has the size of its source.
        /// </summary>
        protected PostProcessEffect(PostProcessComponent component, string name)
        {
            Component = component;
            Name = name;
            sizedBySource = true;
        }

        /// <summary>
        /// An effect whose output is the back buffer's size times the scale.
        /// </summary>
        protected PostProcessEffect(PostProcessComponent component, string name, float scale)
        {
            Component = component;
            Name = name;
            PresentationParameters pp = component.GraphicsDevice.PresentationParameters;
            Width = (int) (pp.BackBufferWidth * scale);
            Height = (int) (pp.BackBufferHeight * scale);
        }

        protected PostProcessComponent Component { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// Size of the image the effect makes. An effect sized by its source takes the size on its
        /// first draw.
        /// </summary>
        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>
        /// A finished effect leaves the chain on the component's next Update.
        /// </summary>
        public virtual bool IsFinished
        {
            get { return false; }
        }

        public virtual void Update(float elapsedTime)
        {
        }

        /// <summary>
        /// Called once the component has taken the finished effect out of its chain.
        /// </summary>
        protected internal virtual void OnRemoved()
        {
        }

        /// <summary>
        /// Draws the source, processed, over the whole of the render target that the component has
        /// set, whose size is given.
        /// </summary>
        protected internal abstract void Draw(Texture2D source, int width, int height);

        internal RenderTarget2D PrepareOutput(Texture2D source)
        {
            if (sizedBySource)
            {
                Width = source.Width;
                Height = source.Height;
            }
            if (output == null || output.Width != Width || output.Height != Height)
            {
                if (output != null)
                {
                    output.Dispose();
                }
                output = new RenderTarget2D(Component.GraphicsDevice, Width, Height);
            }
            return output;
        }
    }
}
