/*
 * Reacts to choices in a horizontal build menu tied to a builder item's production line. Choosing
 * Stop halts production and refunds the stashed materia to the player. Any other value queues the
 * named prototype, but only when nothing is waiting or in production and the player can pay its
 * MateriaCost. That cost moves from the player to the builder.
 */
using System;
using Astralia.Ai;
using Astralia.Gleed2D;
using Astralia.Misc;

namespace Astralia.Hud
{
    public sealed class CapitalShipBuildSelectionBox : HorizontalItemSelectionBox
    {
        protected override void Initialize(Layer layer)
        {
            base.Initialize(layer);

            SelectionChanged += CapitalShipBuildSelectionChanged;
        }

        private void CapitalShipBuildSelectionChanged(object sender, EventArgs e)
        {
            var productionAware = (IProductionLineAware) BuilderItem.Controller;

            switch (CurrentSelectedValue)
            {
                case "Stop":
                    float stashedMateria = productionAware.StopProduction();
                    ((IMateriaAware)Gameplay.Player.Controller).MateriaAttribute.Amount += stashedMateria;
                    Gameplay.AudioManager.PlayCue("uiClick");
                    break;
                default:
                    // Queueing is allowed only while the line is idle: no finished item waiting
                    // and no current prototype. Otherwise the error cue plays.
                    if (productionAware.AvailableItem == null && productionAware.ProductionLine.CurrentPrototype == null)
                    {
                        Layer.Level.Gameplay.AudioManager.PlayCue("uiClick");

                        // The selected value doubles as the key into the builder's prototype
                        // layers.
                        Layer producerLayer = productionAware.ProductionLinePrototypes[CurrentSelectedValue];
                        var materiaCost = producerLayer.GetCustomProperty<float>("MateriaCost");

                        // Take materia from player.
                        if (((IMateriaAware)Gameplay.Player.Controller).MateriaAttribute.Amount >= materiaCost)
                        {
                            ((IMateriaAware)Gameplay.Player.Controller).MateriaAttribute.Amount -= materiaCost;
                            ((IMateriaAware)BuilderItem.Controller).MateriaAttribute.Amount += materiaCost;

                            // If the player cannot afford the cost, the click still plays but
                            // nothing is charged or queued.
                            productionAware.AddToProductionLine(CurrentSelectedValue);
                        }
                    }
                    else
                    {
                        Gameplay.AudioManager.PlayCue("uiError");
                    }
                    break;
            }
        }
    }
}
