/*
 * Lists input scheme, difficulty and game outcome choices; each enum's first member is its
 * default.
 */
namespace Astralia
{
    public enum ControllerMode
    {
        MouseAndKeyboard,
        GamePad,
    }

    public enum DifficultyMode
    {
        Normal,
        Easy,
        Hard,
    }

    public enum GameState
    {
        GameWon,
        GameLost,
        GamePlaying,
    }
}
