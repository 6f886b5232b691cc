/*
 * Wraps a level item as a faction controller and exposes it, under the key "Faction", as a
 * property dictionary through an implicit conversion; converting a null faction yields null.
 */
using System.Collections.Generic;
using Astralia.Controllers;

namespace Astralia.Ai
{
    public sealed class Faction : ItemController
    {
        private readonly Dictionary<string, object> factionCustomProperties = new Dictionary<string, object>();

        protected override void Initialize(Gleed2D.Item item)
        {
            base.Initialize(item);
            factionCustomProperties.Add("Faction", Item);
        }

        public static implicit operator Dictionary<string, object>(Faction faction)
        {
            return faction != null ? faction.factionCustomProperties : null;
        }
    }
}
