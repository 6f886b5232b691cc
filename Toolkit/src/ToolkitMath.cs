using Microsoft.Xna.Framework;

namespace Toolkit
{
    public static class ToolkitMath
    {
        /// <summary>
        /// Maps value from [min, max] to [newMin, newMax]; values outside the range are clamped to
        /// its ends.
        /// </summary>
        public static float Normalize(float value, float min, float max, float newMin, float newMax)
        {
            float percent = MathHelper.Clamp((value - min) / (max - min), 0, 1);
            return newMin + percent * (newMax - newMin);
        }

        /// <summary>
        /// Turns current towards target along the shorter way, by at most maxDelta.
        /// </summary>
        public static float ChangeAngle(float current, float target, float maxDelta)
        {
            float delta = MathHelper.Clamp(WrapAngle(target - current), -maxDelta, maxDelta);
            return WrapAngle(current + delta);
        }

        public static float WrapAngle(float angle)
        {
            return MathHelper.WrapAngle(angle);
        }
    }
}
