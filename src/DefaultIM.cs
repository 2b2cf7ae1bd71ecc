/*
 * Default two-joystick scheme: the left joystick moves, the right joystick turns the camera, the
 * top-right button toggles dig mode, and lifting the finger off a highlighted block calls
 * DoDigOrPut.
 */
using SteinkraftXNA.Rendering;
using SteinkraftXNA.States;

namespace SteinkraftXNA
{
    public class DefaultIM : InputMethod
    {
        private readonly bool opposed;

        public DefaultIM(LandscapeScene lscene, HudRenderer hudRenderer, Movement mvmt) : this(lscene, hudRenderer, mvmt, false) {}

        public DefaultIM(LandscapeScene lscene, HudRenderer hudRenderer, Movement mvmt, bool opposed)
            : base(lscene, hudRenderer, mvmt)
        {
            this.opposed = opposed;
        }

        protected override bool ProcRelease()
        {
            // Acts on release only while the texture overlay is closed. Returning true lets
            // ProcessNoTouch clear the highlight afterwards.
            if (!Lscene.TexSelOverlayActive && Lscene.HighlightSelBlock)
            {
                Lscene.DoDigOrPut();
            }

            return true;
        }

        protected override bool ProcMove(int tX, int tY, long delta)
        {
            return ProcessLeftJoystickTouch(tX, tY, delta);
        }

        protected override bool ProcRot(int tX, int tY)
        {
            // The dig button is checked only when the right joystick did not take the touch.
            return ProcessRightJoystickTouch(tX, tY) || ProcessDigButton(tX, tY);
        }

        protected override void ProcDig(int tX, int tY)
        {
            // While either joystick is touched or in use, the selection is cleared so walking or
            // turning never aims at a block.
            if (InRect(tX, tY, "leftJoystick") || InRect(tX, tY, "rightJoystick") || LookingAround || MovingAround)
            {
                Lscene.SetSxSy(-1, -1);
            }
            else
            {
                Lscene.SetSxSy(tX, tY);
            }
        }
    }
}
