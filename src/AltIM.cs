/*
 * Implements the rip-off touch scheme. The left side moves the player with either a joystick or a
 * d-pad, and dragging anywhere else turns the camera and aims at blocks. A short tap calls
 * DoDigOrPut with DigMode off. Holding still on a selected block fills a feedback circle over a
 * further ShortTapDur, then calls DoDigOrPut with DigMode on. ProcessRipoffBehaviour carries the
 * inherited tap state (TapStarted, TapX, TapY, DragDist) across frames, and ProcRelease reads and
 * resets it when the finger lifts.
 */
using Microsoft.Xna.Framework;
using SteinkraftXNA.Framework;
using SteinkraftXNA.Rendering;
using SteinkraftXNA.States;

namespace SteinkraftXNA
{
    public class AltIM : InputMethod
    {
        /// <summary>
        /// Picks the d-pad instead of the joystick for movement.
        /// </summary>
        private readonly bool dpad;


        public AltIM(LandscapeScene lscene, HudRenderer hudRenderer, Movement mvmt, bool dpad)
            : base(lscene, hudRenderer, mvmt)
        {
            this.dpad = dpad;
        }

        protected override bool ProcRelease()
        {
            // A release counts as a short tap only if the press lasted under ShortTapDur and no
            // long-press dig fired in the last ShortTapDur ticks. The second check stops the tap
            // that ProcessRipoffBehaviour restarts right after a dig from also acting on release.
            if (TapStarted != 0 && Utils.GetTicks() - LastRipoffDig > ShortTapDur &&
                Utils.GetTicks() - TapStarted < ShortTapDur)
            {
                Lscene.DigMode = false;
                if (DragDist < MaxDragDist)
                {
                    Lscene.DoDigOrPut();
                }
            }

            TapStarted = 0;
            HudRenderer.SetDrawFeedbackCircles(false);
            return true;
        }

        protected override bool ProcMove(int tX, int tY, long delta)
        {
            return dpad ? ProcessLeftDPadTouch(tX, tY, delta) : ProcessLeftJoystickTouch(tX, tY, delta);
        }

        protected override bool ProcRot(int tX, int tY)
        {
            return ProcessRipoffBehaviour(tX, tY, Globals.ScaleFactor, C);
        }

        protected override void ProcDig(int tX, int tY)
        {
            // Touches on either joystick never move the selection point.
            if (InRect(tX, tY, "leftJoystick") || InRect(tX, tY, "rightJoystick"))
            {
                return;
            }
            Lscene.SetSxSy(tX, tY);
        }

        // Verarbeitet die Rip-Off-Interaktion (d.h. Blockzielen mit recht. Bs und lookaround)
        private bool ProcessRipoffBehaviour(int tX, int tY, float scaleFactor, float c)
        {
            // Returning false lets ProcessTouch go on to the menu, texture and dig handlers.
            if (InRect(tX, tY, "leftJoystick") || (InButtonArea(tX, tY) && !LookingAround))
            {
                return false; // sonst gefloatet der Block beim Bewegen mit
            }

            LookingAround = true;

            // Noch nicht gedrückt? Dann start
            if (TapStarted == 0)
            {
                TapStarted = Utils.GetTicks();
                TapX = tX;
                TapY = tY;
                DragDist = 0;
                return true;
            }

            // DragDist ist der Gesamtbetrag, den man geschoben hat, während der Finger gedrückt ist
            // MaxDragDist ist der Gesamtbetrag, den man geschoben haben darf,
            // damit der Block immer noch ausgewählt wird
            if (tX > TapX && tX - TapX > MaxDragDelta || tX < TapX && TapX - tX > MaxDragDelta)
            {
                tX = TapX;
            }
            if (tY > TapY && tY - TapY > MaxDragDelta || tY < TapY && TapY - tY > MaxDragDelta)
            {
                tY = TapY;
            }

            // Rotation follows the movement since the previous sample at RotFc*c*8 = 32*c per
            // pixel. With c = 1 (a 480 px tall screen), a 10 px drag to the right calls
            // RotateRight(320). DragDist sums the absolute movement on both axes.
            if (tX > TapX)
            {
                Mvmt.RotateRight((long) (RotFc*c*(tX - TapX)*8f));
                DragDist += tX - TapX;
            }
            else if (tX < TapX)
            {
                Mvmt.RotateLeft((long) (RotFc*c*(TapX - tX)*8f));
                DragDist += TapX - tX;
            }
            if (tY > TapY)
            {
                Mvmt.RotateDown((long) (RotFc*c*(tY - TapY)*8f));
                DragDist += tY - TapY;
            }
            else if (tY < TapY)
            {
                Mvmt.RotateUp((long) (RotFc*c*(TapY - tY)*8f));
                DragDist += TapY - tY;
            }

            // Small drags while not walking keep the selection under the finger; otherwise the
            // selection and highlight are dropped.
            if (DragDist < MaxDragDist && !MovingAround)
            {
                Lscene.SetSxSy(tX, tY);
            }
            else
            {
                Lscene.HighlightSelBlock = false;
                Lscene.SetSxSy(-1, -1);
            }

            // Between ShortTapDur and twice that after the press, the circle fills. At 450 ticks
            // progress is (450-300)/300 = 0.5, and at 600 it reaches 1 and the dig fires.
            if (Utils.GetTicks() - TapStarted >= ShortTapDur && Lscene.GetRenderer().GetSelectedBlock() != null &&
                !MovingFast)
            {
                long time = (Utils.GetTicks() - (TapStarted + ShortTapDur));
                float progress = time/((float) ShortTapDur);

                HudRenderer.SetDrawFeedbackCircles(true, tX, tY, progress);

                if (progress >= 1f)
                {
                    Lscene.DigMode = true;
                    if (DragDist < MaxDragDist)
                    {
                        Lscene.DoDigOrPut();
                    }
                    Lscene.HighlightSelBlock = false;
                    Lscene.SetSxSy(-1, -1);
                    HudRenderer.SetDrawFeedbackCircles(false);
                    // Recording the dig time and zeroing TapStarted makes the next sample start a
                    // fresh tap instead of digging again at once.
                    LastRipoffDig = Utils.GetTicks();
                    TapStarted = 0;
                }
                else if (DragDist >= MaxDragDist)
                {
                    HudRenderer.SetDrawFeedbackCircles(false);
                    Lscene.HighlightSelBlock = false;
                    Lscene.SetSxSy(-1, -1);
                }
            }

            TapX = tX;
            TapY = tY;

            return true;
        }
    }
}
