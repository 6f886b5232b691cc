/*
 * Value bundle of steering tuning read from an item's custom properties, one property per field
 * under the same name, and passed by value into behaviours' Update calls.
 */
using Astralia.Gleed2D;

namespace Astralia.Steering
{
    public struct SteeringParameters
    {
        public float ArriveTolerance;
        public float MaxTurnRate;
        public float StoppingDistance;
        public float SeekWeight;
        public float MaxSpeed;
        public float LookAheadTime;
        public float FleeDistance;
        public float FleeWeight;
        public float SeparationDistance;
        public float SeparationWeight;

        /// <summary>
        /// A struct constructor has to assign every field, so all ten properties are read here even
        /// though DrivingBehavior uses only ArriveTolerance, MaxTurnRate, StoppingDistance and
        /// SeekWeight.
        /// </summary>
        public SteeringParameters(Item item)
        {
            ArriveTolerance = item.GetCustomProperty<float>("ArriveTolerance");
            MaxTurnRate = item.GetCustomProperty<float>("MaxTurnRate");
            StoppingDistance = item.GetCustomProperty<float>("StoppingDistance");
            SeekWeight = item.GetCustomProperty<float>("SeekWeight");
            MaxSpeed = item.GetCustomProperty<float>("MaxSpeed");
            LookAheadTime = item.GetCustomProperty<float>("LookAheadTime");
            FleeDistance = item.GetCustomProperty<float>("FleeDistance");
            FleeWeight = item.GetCustomProperty<float>("FleeWeight");
            SeparationDistance = item.GetCustomProperty<float>("SeparationDistance");
            SeparationWeight = item.GetCustomProperty<float>("SeparationWeight");
        }
    }
}
