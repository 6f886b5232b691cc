/*
 * A screen is transitioning on or off, active, or hidden.
 */
namespace Toolkit.GameStates
{
    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
    }
}
