/*
 * Checks the slots that line, centred-line and V formations hand out after Reset, including their
 * order, their rotation, and what happens past the count.
 */
using System;
using System.Collections.Generic;
using Astralia.Formations;
using Microsoft.Xna.Framework;
using Xunit;

namespace Astralia.Tests.Formations
{
    public class FormationTests
    {
        private static List<Vector2> Slots(Formation formation, int count)
        {
            // Reset starts the sequence over, so one formation can be reused with a different
            // count.
            formation.Reset(count);
            var slots = new List<Vector2>();
            for (int i = 0; i < count; i++)
                slots.Add(formation.NextPosition().Position);
            return slots;
        }

        [Fact]
        public void LinesHandOutSlotsBehindOrAbreastAndStartOverOnReset()
        {
            var tail = new LineFormation(Formation.Orientation.Horizontal, 50);
            // A horizontal line puts each slot one spacing further behind on -X: 50, then 100,
            // then 150.
            Assert.Equal(new[] { new Vector2(-50, 0), new Vector2(-100, 0), new Vector2(-150, 0) }, Slots(tail, 3));
            Assert.Equal(new[] { new Vector2(-50, 0) }, Slots(tail, 1));

            var column = new LineFormation(Formation.Orientation.Vertical, 50);
            Assert.Equal(new[] { new Vector2(0, -50), new Vector2(0, -100) }, Slots(column, 2));

            // A centred line alternates sides and moves out by one spacing with each pair: -10,
            // +10, -20, +20 across Y.
            var abreast = new CenteredLineFormation(Formation.Orientation.Horizontal, 10);
            Assert.Equal(new[] { new Vector2(0, -10), new Vector2(0, 10), new Vector2(0, -20), new Vector2(0, 20) },
                         Slots(abreast, 4));
            Assert.Equal(new[] { new Vector2(0, -10), new Vector2(0, 10) }, Slots(abreast, 2));

            // With the centre flag the first slot is the origin itself, and a vertical line
            // spreads its slots across X.
            var withCentre = new CenteredLineFormation(Formation.Orientation.Vertical, 10, true);
            Assert.Equal(new[] { Vector2.Zero, new Vector2(-10, 0), new Vector2(10, 0) }, Slots(withCentre, 3));
        }

        [Fact]
        public void VHandsOutCountSlotsOnAlternateArmsFacingOutward()
        {
            // Slots alternate between the +Y and -Y arms, each step further out by (-20, 20) or
            // (-20, -20). A fifth call, past the count of four, throws.
            var delta = new VFormation(-20, 20, false);
            Assert.Equal(new[] { new Vector2(-20, 20), new Vector2(-20, -20), new Vector2(-40, 40), new Vector2(-40, -40) },
                         Slots(delta, 4));
            Assert.Throws<Exception>(() => delta.NextPosition());

            delta.Reset(2);
            // The first arm's slot is rotated PiOver4 and the second arm's slot -PiOver4, compared
            // to four decimals.
            Assert.Equal(MathHelper.PiOver4, delta.NextPosition().Rotation, 4);
            Assert.Equal(-MathHelper.PiOver4, delta.NextPosition().Rotation, 4);

            // The centre slot is the first of the count, handed out once.
            var withCentre = new VFormation(20, 20, true);
            Assert.Equal(new[] { Vector2.Zero, new Vector2(20, 20), new Vector2(20, -20) }, Slots(withCentre, 3));
        }
    }
}
