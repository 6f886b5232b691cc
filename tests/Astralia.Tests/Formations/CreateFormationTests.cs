/*
 * Builds formations from a level item's custom properties through Formation.CreateFormation and
 * checks the follower slots they hand out, for the line and circle types.
 */
using System;
using System.Collections.Generic;
using Astralia.Formations;
using Astralia.Gleed2D;
using Microsoft.Xna.Framework;
using Xunit;

namespace Astralia.Tests.Formations
{
    public class CreateFormationTests
    {
        /// <summary>
        /// The slots a squad leader hands to the other members, as AiFighter.EnterLead does.
        /// </summary>
        private static List<Vector2> SquadSlots(int members, params object[] properties)
        {
            var item = new CircleItem();
            // properties alternate between names and values: even entries are names and odd
            // entries are their values.
            for (int i = 0; i < properties.Length; i += 2)
                item.CustomProperties.SetCustomProperty((string) properties[i], properties[i + 1]);
            Formation formation = Formation.CreateFormation(item);

            // Reset takes the whole squad count, but only members - 1 slots are drawn, because the
            // leader keeps its own place.
            formation.Reset(members);
            var slots = new List<Vector2>();
            for (int i = 1; i < members; i++)
            {
                Vector2 position = formation.NextPosition().Position;
                // Rounded to three decimals so that exact Vector2 values compare equal despite
                // floating-point error.
                slots.Add(new Vector2((float) Math.Round(position.X, 3), (float) Math.Round(position.Y, 3)));
            }
            return slots;
        }

        [Fact]
        public void SquadFormationFollowsTheItemsTypeAndSpacing()
        {
            // A Line with spacing 40 for three members puts the two followers 40 above and 40
            // below the leader.
            Assert.Equal(new[] { new Vector2(0, -40), new Vector2(0, 40) },
                         SquadSlots(3, "FormationType", "Line", "FormationSpacing", 40f));
            // An unknown type name makes the call throw ArgumentException.
            Assert.Throws<ArgumentException>(() => SquadSlots(3, "FormationType", "Wedge"));
        }

        [Fact]
        public void CircleSpreadsTheLeadersFollowersEvenlyRoundTheRing()
        {
            // Three followers sit at thirds of the ring. cos 120° is -0.5 and sin 120° is about
            // 0.866, so with radius 50 the slots are (50, 0), (-25, 43.301) and (-25, -43.301).
            // The lower-case type shows that the name is matched without regard to case.
            float x = (float) Math.Round(50 * Math.Cos(MathHelper.TwoPi / 3), 3);
            float y = (float) Math.Round(50 * Math.Sin(MathHelper.TwoPi / 3), 3);
            Assert.Equal(new[] { new Vector2(50, 0), new Vector2(x, y), new Vector2(x, -y) },
                         SquadSlots(4, "FormationType", "circle", "FormationRadius", 50f));

            // With only two followers, the slots lie at (0, 50) and (0, -50), not at (50, 0).
            Assert.Equal(new[] { new Vector2(0, 50), new Vector2(0, -50) },
                         SquadSlots(3, "FormationType", "Circle", "FormationRadius", 50f));
        }
    }
}
