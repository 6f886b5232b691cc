using System.Collections.Generic;
using Astralia.Ai;
using Astralia.Formations;
using Astralia.Gleed2D;
using Microsoft.Xna.Framework;

namespace Astralia.Attributes
{
    /// <summary>
    /// Provides a set of properties for the controller of a squad to form up.
    /// </summary>
    public sealed class FormationMemberAttribute
    {
        /// <summary>
        /// Shared squad data: the formation, the patrol path and the current members, with events
        /// raised on membership changes.
        /// </summary>
        private readonly List<IFormationMemberAware> members;
        public Vector2 RallyPoint;

        #region Constructors

        public FormationMemberAttribute(Item item)
        {
            members = new List<IFormationMemberAware>(32);

            Formation = Formation.CreateFormation(item);

            // The patrol path is hidden and its world points copied, so later changes to the path
            // item do not alter the route. Without the property, PatrolPath stays null.
            var pathItem = item.CustomProperties.GetCustomProperty<PathItem>("PatrolPath");
            if (pathItem != null)
            {
                pathItem.Visible = false;
                PatrolPath = new List<Vector2>(pathItem.WorldPoints);
            }
        }

        #endregion

        /// <summary>
        /// Gets the members who can use these formation parameters.
        /// </summary>
        public List<IFormationMemberAware> Members
        {
            get { return members; }
        }

        /// <summary>
        /// Gets or sets the patrol path of this squad.
        /// </summary>
        public List<Vector2> PatrolPath { get; set; }

        /// <summary>
        /// Gets the formation of the squad.
        /// </summary>
        public Formation Formation { get; set; }

        /// <summary>
        /// Gets or sets the size of the formation.
        /// </summary>
        public int FormationSize { get; set; }
        public Item PatrolReferenceItem { get; set; }
        public event FormationMemberAdded OnFormationMemberAdded;
        public event FormationMemberRemoved OnFormationMemberRemoved;

        /// <summary>
        /// Handlers run after the list has changed, so they see the new member count.
        /// </summary>
        public void AddFormationMember(IFormationMemberAware member)
        {
            members.Add(member);
            if (OnFormationMemberAdded != null)
                OnFormationMemberAdded(member);
        }

        /// <summary>
        /// The removed event fires even if the member was not in the list.
        /// </summary>
        public void RemoveFormationMember(IFormationMemberAware member)
        {
            members.Remove(member);
            if (OnFormationMemberRemoved != null)
                OnFormationMemberRemoved(member);
        }

        /// <summary>
        /// Clears the members directly, so no removal events are raised.
        /// </summary>
        public void Reset()
        {
            Members.Clear();
        }

        #region Nested type: FormationMemberAdded

        public delegate void FormationMemberAdded(IFormationMemberAware item);

        #endregion

        #region Nested type: FormationMemberRemoved

        public delegate void FormationMemberRemoved(IFormationMemberAware item);

        #endregion
    }
}
