using System;
using Astralia.Controllers;

namespace Astralia.Attributes
{
    public sealed class TrailAttribute
    {
        public TrailAttribute(IItemController controller) { }
        public void StartEffects() { throw new NotImplementedException(); }
        public void StopEffects() { throw new NotImplementedException(); }
    }
}
