/*
 * Runs gamepad vibration for a set time. RumbleHit and RumbleKilled start vibration at fixed
 * strengths and durations. Update, called every frame with the same player, counts the time down
 * and stops the motors when it runs out.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Toolkit;

namespace Astralia.Misc
{
	public class Rumble
	{
		float rumbleTimer = 0f;
		bool enableRumble = false;

		public Rumble ()
		{
		}

		public void Update (float elapsed, PlayerIndex playerIndex)
		{
			// After Stop clears enableRumble, Update does nothing more until the next rumble
			// starts.
			if (enableRumble)
			{ 
				if (rumbleTimer > 0)
				{
					rumbleTimer -= elapsed;
				}
				else
				{ 
					Stop (playerIndex);
				}
			}
		}

		public void RumbleHit (PlayerIndex playerIndex)
		{
			// A hit vibrates for 0.5 s; a new call restarts the countdown.
			rumbleTimer = 0.5f;
			enableRumble = true;
			GamePad.SetVibration(playerIndex, 0.3f, 0.5f);
		}

		public void RumbleKilled (PlayerIndex playerIndex)
		{
			rumbleTimer = 2.0f;
			enableRumble = true;
			GamePad.SetVibration(playerIndex, 1.0f, 0.7f);
		}

		public void Stop (PlayerIndex playerIndex)
		{
			enableRumble = false;
			rumbleTimer = 0f;
			GamePad.SetVibration(playerIndex, 0f, 0f);
		}
	}
}
