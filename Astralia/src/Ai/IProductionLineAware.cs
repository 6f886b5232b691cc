namespace Astralia.Ai
{
    using System.Collections.Generic;
    using Gleed2D;

    /// <summary>
    /// Represents a space base that is part of the production line system.
    /// </summary>
    public interface IProductionLineAware
    {
        /// <summary>
        /// Gets the production line component.
        /// </summary>
        ProductionLine ProductionLine { get; }

        /// <summary>
        /// Adds a ship to the production line.
        /// </summary>
        /// <param name="prototypeName">The prototype name of the ship to add.</param>
        void AddToProductionLine(string prototypeName);

        /// <summary>
        /// Gets the ship that is about to leave the production.
        /// </summary>
        Item AvailableItem { get; }

        /// <summary>
        /// Gets the production line prototypes names.
        /// </summary>
        Dictionary<string, Layer> ProductionLinePrototypes { get; }

        /// <summary>
        /// Instantaneously stops the current production.
        /// </summary>
        /// <returns>The amount of resources that are refunded to the faction.</returns>
        float StopProduction();

        /// <summary>
        /// Recycles this space base.
        /// </summary>
        /// <returns>The amount of resources that are refunded to the faction.</returns>
        float Recycle();
    }
}
