/*
 * Maps pointer input onto the shared input-method base. Release is never consumed, movement goes
 * to the left joystick, and rotation goes to the right joystick or else the dig button. Digging
 * fires once per release.
 */
using Microsoft.Xna.Framework;
using SteinkraftXNA.Framework;
using SteinkraftXNA.Rendering;
using SteinkraftXNA.States;

namespace SteinkraftXNA
{
	public class PcIM : InputMethod
	{
		public PcIM(LandscapeScene lscene, HudRenderer hudRenderer, Movement mvmt) : base(lscene, hudRenderer, mvmt) { }

		protected override bool ProcRelease()
		{ return false; }

		protected override bool ProcMove(int tX, int tY, long delta)
		{ return ProcessLeftJoystickTouch(tX, tY, delta); }

		protected override bool ProcRot(int tX, int tY)
		{ return ProcessRightJoystickTouch(tX, tY) || ProcessDigButton(tX, tY); }

		protected override void ProcDig(int tX, int tY)
		{
			if (!WasReleased)
				return;

			Lscene.DoDigOrPut();
			WasReleased = false;
		}
	}
}
