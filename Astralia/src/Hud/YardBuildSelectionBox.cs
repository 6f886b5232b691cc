/*
 * When a selection is confirmed, acts on the builder item's production yard: Stop and Recycle
 * credit the returned materia to the player, and any other value, if the yard is idle, moves the
 * prototype's MateriaCost from player to yard and queues it.
 */
#region Using Directives

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Toolkit;
using Toolkit.GameStates;
using Astralia.Ai;
using Astralia.Controllers;
using Astralia.Gleed2D;
using Astralia.Scripting;

#endregion

namespace Astralia.Hud
{
    public sealed class YardBuildSelectionBox : HorizontalItemSelectionBox
    {
        protected override void Initialize(Layer layer)
        {
            base.Initialize(layer);
            SelectionChanged += YardBuildSelectionChanged;
        }

        private void YardBuildSelectionChanged(object sender, EventArgs e)
        {
            // BuilderItem's controller must implement IProductionLineAware, or this cast throws
            // InvalidCastException.
            var yard = (IProductionLineAware)BuilderItem.Controller;

            if (CurrentSelectedValue == "Stop")
            {
                var refund = yard.StopProduction();
                ((IMateriaAware)Gameplay.Player.Controller).MateriaAttribute.Amount += refund;
                Gameplay.AudioManager.PlayCue("uiClick");
                return;
            }

            if (CurrentSelectedValue == "Recycle")
            {
                var refund = yard.Recycle();
                ((IMateriaAware)Gameplay.Player.Controller).MateriaAttribute.Amount += refund;
                Gameplay.AudioManager.PlayCue("uiClick");
                return;
            }

            // Ordering goes ahead only when the yard has no AvailableItem and no current
            // prototype; otherwise the error cue plays.
            if (yard.AvailableItem == null && yard.ProductionLine.CurrentPrototype == null)
            {
                Layer.Level.Gameplay.AudioManager.PlayCue("uiClick");
                var prototype = yard.ProductionLinePrototypes[CurrentSelectedValue];
                var materia = prototype.GetCustomProperty<float>("MateriaCost");

                // Too little materia plays only the click; otherwise, for example, 120 against a
                // cost of 100 leaves the player 20 and adds 100 to the yard.
                if (((IMateriaAware)Gameplay.Player.Controller).MateriaAttribute.Amount >= materia)
                {
                    ((IMateriaAware)Gameplay.Player.Controller).MateriaAttribute.Amount -= materia;
                    ((IMateriaAware)BuilderItem.Controller).MateriaAttribute.Amount += materia;
                    yard.AddToProductionLine(CurrentSelectedValue);
                }
            }
            else
            {
                Gameplay.AudioManager.PlayCue("uiError");
            }
        }
    }
}
