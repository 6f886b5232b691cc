#if WINDOWS_PHONE
using Microsoft.Xna.Framework.Phone;
#endif
using System;
using Toolkit;
using Astralia.Gleed2D;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Toolkit.GameStates;

namespace Astralia.Controllers
{
    public abstract class LayerController : ILayerController
    {
        public bool AlwaysDraw { get; set; }        

        public Layer Layer { get; private set; }

        public virtual void Update(float elapsedTime)
        {
        }

        public virtual void HandleInput(InputState input, PlayerIndex? controllingPlayer, float elapsedTime)
        {
        }

        public virtual void Draw(SpriteBatch spriteBatch)
        {   
        }

        protected virtual void Initialize(Layer layer)
        {
            Layer = layer;
        }

        public static ILayerController CreateInstance(
            string type,
            Layer layer)
        {
            Type t = Type.GetType("Astralia." + type, true);
            LayerController controller = (LayerController)Activator.CreateInstance(t);            
            controller.Initialize(layer);
            return controller;
        }
    }
}
