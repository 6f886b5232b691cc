/*
 * A LevelController subclass that adds nothing, so all of its hooks stay empty.
 */
using Astralia.Controllers;

namespace Astralia.Hud
{
    public class HudController : LevelController
    {
    }
}
