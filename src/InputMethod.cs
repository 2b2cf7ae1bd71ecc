/*
 * Base for the touch control schemes. It keeps the named HUD hit rectangles, the joystick centres
 * and the gesture state that subclasses share, and routes each frame's input. While a finger is
 * down, ProcessTouch tries in order: the texture overlay, the jump button, the subclass's ProcMove
 * and ProcRot, the menu and texture buttons, and finally ProcDig, stopping at the first that
 * claims the touch. ProcessNoTouch runs when no finger is down: it recentres the joysticks, lets
 * ProcRelease act and sets WasReleased, which one-shot buttons clear to ignore a held finger.
 * ChooseIm builds the subclass for an InputMethodType.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SteinkraftXNA.Framework;
using SteinkraftXNA.Rendering;
using SteinkraftXNA.States;

namespace SteinkraftXNA
{
    public abstract class InputMethod
    {
        protected const float RotFc = 4f;
        protected const float MovFc = .2f;
        protected const long ShortTapDur = 300;
        protected const long LongTapDur = 600;
        protected const int PadFc = 80;
        protected const int MaxDragDist = 20;

        /// <summary>
        /// Computed once from the screen width when the type is initialised; for a screen 800 px
        /// wide it is 200.
        /// </summary>
        protected static readonly int MaxDragDelta = (int) (Globals.ScrW/4f);
        public static int DPADBtnSize = (int) Utils.Scl(40f);
        /// <summary>
        /// Static, so every instance shares these positions; ResetJoystickPos puts them back at the
        /// joystick centres.
        /// </summary>
        public static int[] LastLeftJoystickTouch = new int[2];
        public static int[] LastRightJoystickTouch = new int[2];
        /// <summary>
        /// Scales pixel offsets to a 480 px tall reference: on a 960 px tall screen C is 0.5,
        /// halving the effect of each pixel of deflection.
        /// </summary>
        protected static float C = 480f/Globals.ScrH;
        /// <summary>
        /// Centre of the left joystick, the middle of the 64-unit leftJoystick square in the
        /// bottom-left corner.
        /// </summary>
        protected static int LJoyCtrX = Utils.Scl(32);
        protected static int LJoyCtrY = Globals.ScrH - Utils.Scl(32);

        // Speichert die Form der im HUD vorkommenden Elemente
        private readonly Dictionary<string, Rectangle> rectangles = new Dictionary<string, Rectangle>();
        protected PerspectiveCamera Cam;
        protected int DragDist;
        protected HudRenderer HudRenderer;
        protected bool IsDefaultIM;
        protected long LastJumpPress;
        protected long LastRipoffDig;
        protected int LeftBorder;
        protected bool LookingAround;
        protected int LowerBorder;
        protected LandscapeScene Lscene;
        protected bool MovingAround;
        protected bool MovingFast;
        protected Movement Mvmt;
        // Position des rechten Joysticks
        protected int RJoyCtrX;
        protected int RJoyCtrY;
        protected int RightBorder;
        protected long TapStarted;
        protected int TapX;
        protected int TapY;
        protected int UpperBorder;
        /// <summary>
        /// Set by ProcessNoTouch. The jump, d-pad centre and dig buttons clear it, after which
        /// ProcessTouch ignores all input until the finger lifts.
        /// </summary>
        protected bool WasReleased;

        protected InputMethod(LandscapeScene lscene, HudRenderer hudRenderer, Movement mvmt)
        {
            Lscene = lscene;
            HudRenderer = hudRenderer;
            Mvmt = mvmt;
            Cam = lscene.GetCamera();

            // Taken from Globals.ActiveInputMethod, not from the type passed to ChooseIm.
            IsDefaultIM = Globals.ActiveInputMethod == InputMethodType.Default
                || Globals.ActiveInputMethod == InputMethodType.Pc;

            // Default and Pc put the right joystick in the bottom-right corner. The other schemes
            // put it at the top right, one column in from the edge, leaving that column for the
            // dig and jump buttons.
            RJoyCtrX = (IsDefaultIM) ? Globals.ScrW - Utils.Scl(32) : Globals.ScrW - Utils.Scl(64);
            RJoyCtrY = (IsDefaultIM) ? Globals.ScrH - Utils.Scl(32) : Utils.Scl(32);

            // CalcRightJoystick must run before AddRectangles, which builds the rightJoystick
            // rectangle from the borders it sets.
            CalcRightJoystick();
            ResetJoystickPos(true, true);
            AddRectangles();
        }

        protected abstract bool ProcRelease();
        protected abstract bool ProcMove(int tX, int tY, long delta);
        protected abstract bool ProcRot(int tX, int tY);
        protected abstract void ProcDig(int tX, int tY);

        // Gibt ein Rechteck mit dem angegebenen Namen zurück
        public Rectangle GetRectWithName(string name)
        {
            // Throws KeyNotFoundException for an unknown name, whereas InRect returns false.
            return rectangles[name];
        }

        // Fügt ein Rechteck mit einem Namen hinzu
        public void AddRect(string name, Rectangle rect)
        {
            // Dictionary.Add throws on a duplicate name, so AddRectangles can run only once per
            // instance.
            rectangles.Add(name, rect);
        }

        // Prüft, ob der Punkt in einem Rechteck liegt
        public bool InRect(int x, int y, string name)
        {
            if (!rectangles.ContainsKey(name))
            {
                return false;
            }
            // XNA's Rectangle.Contains includes the left and top edges but not the right and
            // bottom ones.
            return rectangles[name].Contains(x, y);
        }

        // Fügt alle Rechtecke des HUD hinzu
        public void AddRectangles()
        {
            AddRect("menuBtn", new Rectangle((Globals.ScrW - Utils.Scl(64))/2, 0, Utils.Scl(64), Utils.Scl(16)));
            AddRect("jumpBtn", new Rectangle(Globals.ScrW - Utils.Scl(32), Utils.Scl(32), Utils.Scl(32), Utils.Scl(32)));
            AddRect("digBtn", new Rectangle(Globals.ScrW - Utils.Scl(32), 0, Utils.Scl(32), Utils.Scl(32)));
            AddRect("texSquare", new Rectangle(0, 0, Utils.Scl(32), Utils.Scl(32)));
            AddRect("leftJoystick", new Rectangle(0, Globals.ScrH - Utils.Scl(64), Utils.Scl(64), Utils.Scl(64)));
            AddRect("rightJoystick", new Rectangle(LeftBorder, UpperBorder, RightBorder - LeftBorder, LowerBorder -
                UpperBorder));
            // The d-pad is a 3x3 grid of DPADBtnSize cells in the bottom-left corner: up at the
            // top middle, left and right in the middle row, down at the bottom middle, and the
            // centre cell used for jumping.
            AddRect("dpadLeft", new Rectangle(0, Globals.ScrH - DPADBtnSize*2, DPADBtnSize, DPADBtnSize));
            AddRect("dpadRight", new Rectangle(DPADBtnSize*2, Globals.ScrH - DPADBtnSize*2, DPADBtnSize, DPADBtnSize));
            AddRect("dpadUp", new Rectangle(DPADBtnSize, Globals.ScrH - DPADBtnSize*3, DPADBtnSize, DPADBtnSize));
            AddRect("dpadDown", new Rectangle(DPADBtnSize, Globals.ScrH - DPADBtnSize, DPADBtnSize, DPADBtnSize));
            AddRect("dpadCenter", new Rectangle(DPADBtnSize, Globals.ScrH - DPADBtnSize*2, DPADBtnSize, DPADBtnSize));
        }

        public void FinishTexSelection()
        {
            Lscene.TexSelOverlayFinished = true;
            HudRenderer.UpdateTexPreview(Lscene.SelectedTexture);
            Utils.StopMouseMode();
        }

        public void TexSelectClickTouch(int tX, int tY)
        {
            // Touches inside the centred square ScrH wide pick from an 8x8 grid of ScrH/8 cells,
            // with index row*8+column. On an 800x480 screen the square runs from x 160 to 640 in
            // 60 px cells, so a touch at (400, 130) gives row 2, column 4, texture 20.
            if (tX >= (Globals.ScrW - Globals.ScrH)/2f && tX <= (Globals.ScrW + Globals.ScrH)/2f)
            {
                // Tasten
                var row = (byte) (tY/(Globals.ScrH/8f));
                var column = (byte) ((tX - (Globals.ScrW - Globals.ScrH)/2f)/(Globals.ScrH/8f));
                Lscene.SelectedTexture = (byte) (row*8 + column);
                FinishTexSelection();
            }
            else if (tX >= Globals.ScrW - 24*Globals.ScaleFactor && tY <= 168*Globals.ScaleFactor)
            {
                // Leiste
                var row = (byte) (tY/(24f*Globals.ScaleFactor));

                // Ggf. auf Row 5 mappen
                row = (row == 0 || row == 1) ? (byte) 5 : (byte) (row - 2);

                Lscene.SelectedTexture = (byte) (64 + row);
                FinishTexSelection();
            }
        }

        public virtual void ProcessTouch(int tX, int tY, long delta)
        {
            if (!WasReleased)
            {
                return;
            }

            // Once a texture has been chosen, further touches are ignored until ProcessNoTouch
            // closes the overlay.
            if (Lscene.TexSelOverlayActive)
            {
                if (!Lscene.TexSelOverlayFinished)
                {
                    TexSelectClickTouch(tX, tY);
                }
                return;
            }


            if (InRect(tX, tY, "jumpBtn") && !MovingAround && !LookingAround)
            {
                // Two presses less than 200 ticks apart toggle fly mode instead of jumping.
                // Because WasReleased is cleared, the finger must lift between them.
                if (Utils.GetTicks() - LastJumpPress < 200)
                {
                    Mvmt.ToggleFlyMode();
                }
                else
                {
                    Mvmt.Jump(false);
                }

                WasReleased = false;
                LastJumpPress = Utils.GetTicks();
                return;
            }

            // Each handler returns true when it claims the touch, which ends processing for this
            // frame.
            if (ProcMove(tX, tY, delta))
            {
                return;
            }

            if (ProcRot(tX, tY))
            {
                return;
            }

            if (ProcMenuTexBtn(tX, tY))
            {
                return;
            }

            ProcDig(tX, tY);
        }

        public virtual void ProcessNoTouch()
        {
            // The overlay closes on the first release after a texture was picked.
            if (Lscene.TexSelOverlayFinished)
            {
                Lscene.TexSelOverlayActive = false;
            }

            ResetJoystickPos();

            // ProcRelease runs before the highlight and selection point are cleared, so subclasses
            // can still act on the highlighted block.
            if (ProcRelease())
            {
                Lscene.HighlightSelBlock = false;
            }

            Lscene.SetSxSy(-1, -1);
            WasReleased = true;
            LookingAround = false;
        }

        public void ResetJoystickPos()
        {
            ResetJoystickPos(true, true);
        }

        public void ResetJoystickPos(bool left)
        {
            // The one-argument overload always resets the right joystick too.
            ResetJoystickPos(left, true);
        }

        /// <summary>
        /// Recentring the left joystick also ends MovingAround and MovingFast. The right joystick
        /// is reset whenever right is true, regardless of left.
        /// </summary>
        public void ResetJoystickPos(bool left, bool right)
        {
            if (left)
            {
                LastLeftJoystickTouch[0] = LJoyCtrX;
                LastLeftJoystickTouch[1] = LJoyCtrY;
                MovingFast = false;
                MovingAround = false;
            }

            if (!right)
            {
                return;
            }

            LastRightJoystickTouch[0] = RJoyCtrX;
            LastRightJoystickTouch[1] = RJoyCtrY;
        }

        public static InputMethod ChooseIm(InputMethodType method, LandscapeScene lscene, HudRenderer hudRenderer,
            Movement mvmt)
        {
            // Opposed gives DefaultIM with opposed set. Both rip-off types give AltIM, with the
            // d-pad flag set only for RipoffDPAD. Pc gives PcIM, and any other value gives
            // DefaultIM.
            switch (method)
            {
                case InputMethodType.Opposed:
                    return new DefaultIM(lscene, hudRenderer, mvmt, true);
                case InputMethodType.Ripoff:
                case InputMethodType.RipoffDPAD:
                    return new AltIM(lscene, hudRenderer, mvmt, method == InputMethodType.RipoffDPAD);
                case InputMethodType.Pc:
                    return new PcIM(lscene, hudRenderer, mvmt);
                default:
                    return new DefaultIM(lscene, hudRenderer, mvmt);
            }
        }

        // Gibt true zurück, wenn Tippen im Bereich der beiden Tasten (Menü, texture-square) liegt
        protected bool ProcMenuTexBtn(int tX, int tY)
        {
            // The menu opens only on Pc or when no block is highlighted; otherwise the touch falls
            // through to ProcDig.
            if (InRect(tX, tY, "menuBtn") && !MovingAround && !LookingAround)
            {
                // Menü öffnen
                if ((Globals.ActiveInputMethod == InputMethodType.Pc) || !Lscene.HighlightSelBlock)
                {
                    MainGame game = Lscene.GetGame();
                    // Replaces the game's current state with the menu.
                    game.State = new MenuState(game, true);
                    return true;
                }
            }
            if (InRect(tX, tY, "texSquare") && !MovingAround && !LookingAround)
            {
                Lscene.TexSelOverlayActive = true;
                Lscene.TexSelOverlayFinished = false;
                return true;
            }
            return false;
        }

        // Verarbeitet die Berührung auf dem Bewegungs-DPAD
        protected bool ProcessLeftDPadTouch(int tX, int tY, long delta)
        {
            // DPAD
            if (InRect(tX, tY, "dpadLeft"))
            {
                // D-pad movement has a fixed speed of delta*MovFc*80, i.e. 16 per unit of delta: a
                // delta of 16 moves by 256.
                Mvmt.StrafeLeft((long) (delta*MovFc*80), Cam.U);
                MovingAround = MovingFast = true;
            }
            else if (InRect(tX, tY, "dpadRight"))
            {
                Mvmt.StrafeRight((long) (delta*MovFc*80), Cam.U);
                MovingAround = MovingFast = true;
            }
            else if (InRect(tX, tY, "dpadUp"))
            {
                Mvmt.MoveForward((long) (delta*MovFc*80));
                MovingAround = MovingFast = true;
            }
            else if (InRect(tX, tY, "dpadDown"))
            {
                Mvmt.MoveBackward((long) (delta*MovFc*80));
                MovingAround = MovingFast = true;
            }
            else if (InRect(tX, tY, "dpadCenter"))
            {
                if (Utils.GetTicks() - LastJumpPress < 200)
                {
                    Mvmt.ToggleFlyMode();
                }
                else
                {
                    Mvmt.Jump(false);
                }

                WasReleased = false;
                LastJumpPress = Utils.GetTicks();
            }

            // Returns true for any point in the 3x3 box, corner cells included, so those touches
            // never reach the rotation handler.
            return InDPADArea(tX, tY);
        }

        // Verarbeitet die Berührung auf dem Bewegungs-Joystick
        protected bool ProcessLeftJoystickTouch(int tX, int tY, long delta)
        {
            // Once moving, the finger may leave the rectangle and still steer while
            // NearLeftJoystick holds.
            if (InRect(tX, tY, "leftJoystick") || (MovingAround && NearLeftJoystick(tX, tY, 10)))
            {
                // Only the right and top edges need clamping; the left and bottom are the screen
                // edges.
                if (tX >= Utils.Scl(64))
                {
                    tX = Utils.Scl(64);
                }

                if (tY < Globals.ScrH - Utils.Scl(64))
                {
                    tY = Globals.ScrH - Utils.Scl(64);
                }

                LastLeftJoystickTouch[0] = tX;
                LastLeftJoystickTouch[1] = tY;
                // MovingFast uses the larger of the two axis deflections, so more than
                // 5*ScaleFactor on either axis sets it.
                MovingFast = Utils.Max(Utils.Abs(LJoyCtrX - tX), Utils.Abs(LJoyCtrY - tY)) > 5f*Globals.ScaleFactor;
                MovingAround = true;

                // Speed is proportional to deflection: with C = 1, delta 16 and the finger 20 px
                // left of centre, StrafeLeft gets 16*20*0.2 = 64. Each axis always calls one of
                // its two moves, with 0 when centred.
                if (tX < LJoyCtrX)
                {
                    Mvmt.StrafeLeft((long) (delta*(LJoyCtrX - tX)*MovFc*C), Cam.U);
                }
                else
                {
                    Mvmt.StrafeRight((long) (delta*(tX - LJoyCtrX)*MovFc*C), Cam.U);
                }

                if (tY < LJoyCtrY)
                {
                    Mvmt.MoveForward((long) (delta*(LJoyCtrY - tY)*MovFc*C));
                }
                else
                {
                    Mvmt.MoveBackward((long) (delta*(tY - LJoyCtrY)*MovFc*C));
                }

                return true;
            }

            return false;
        }

        // Verarbeitet die Berührung auf dem Blickrichtungs-Joystick
        protected bool ProcessRightJoystickTouch(int tX, int tY)
        {
            if (InRect(tX, tY, "rightJoystick") || (LookingAround && NearRightJoystick(tX, tY, 10)))
            {
                // The finger is clamped to the joystick box, so rotation speed peaks at the box
                // edge.
                if (tX < LeftBorder)
                {
                    tX = LeftBorder;
                }
                else if (tX > RightBorder)
                {
                    tX = RightBorder;
                }

                if (tY < UpperBorder)
                {
                    tY = UpperBorder;
                }
                else if (tY > LowerBorder)
                {
                    tY = LowerBorder;
                }

                LastRightJoystickTouch[0] = tX;
                LastRightJoystickTouch[1] = tY;
                LookingAround = true;

                // Rotation depends on deflection alone, not on delta: with C = 1, a 10 px
                // deflection gives 10*4 = 40 on each call.
                if (tX < RJoyCtrX)
                {
                    Mvmt.RotateLeft((long) ((RJoyCtrX - tX)*RotFc*C));
                }
                else
                {
                    Mvmt.RotateRight((long) ((tX - RJoyCtrX)*RotFc*C));
                }

                if (tY < RJoyCtrY)
                {
                    Mvmt.RotateUp((long) ((RJoyCtrY - tY)*RotFc*C));
                }
                else
                {
                    Mvmt.RotateDown((long) ((tY - RJoyCtrY)*RotFc*C));
                }

                return true;
            }

            return false;
        }

        private bool NearRightJoystick(int tX, int tY, int off)
        {
            // Only x is checked: any point right of the screen's middle counts as near.
            return tX > Globals.ScrW/2;
        }

        // Schaltet den Grabmodus um
        protected bool ProcessDigButton(int tX, int tY)
        {
            // Covers the top-right Scl(32) square with inclusive bounds. It toggles DigMode once
            // per press because WasReleased is then cleared.
            if (tX >= Globals.ScrW - Utils.Scl(32) && tY <= Utils.Scl(32) && WasReleased)
            {
                Lscene.DigMode = !Lscene.DigMode;
                WasReleased = false;
                return true;
            }

            return false;
        }

        // Setzt die Rahmen des Blickrichtungs-Joysticks
        protected void CalcRightJoystick()
        {
            // For non-default schemes this is a 64-unit box from ScrW-96 to ScrW-32 and from the
            // top edge down to 64, centred on RJoyCtrX and RJoyCtrY.
            LeftBorder = IsDefaultIM ? Globals.ScrW - Utils.Scl(64) : Globals.ScrW - Utils.Scl(96);
            RightBorder = IsDefaultIM ? Globals.ScrW : Globals.ScrW - Utils.Scl(32);
            UpperBorder = IsDefaultIM ? Globals.ScrH - Utils.Scl(64) : 0;
            LowerBorder = IsDefaultIM ? Globals.ScrH : Utils.Scl(64);
        }

        // Prüft nicht, ob sich ein Finger tatsächlich im Joystick befindet, 
        // sondern ob er nahe genug liegt (off), um immer noch steuern zu können
        protected bool NearLeftJoystick(int tX, int tY, int off)
        {
            // The rip-off scheme allows a margin of off units around the 64-unit joystick square;
            // the others accept the whole left half of the screen.
            return Globals.ActiveInputMethod == InputMethodType.Ripoff
                ? tX < (64 + off)*Globals.ScaleFactor && tY >= Globals.ScrH - (64 + off)*Globals.ScaleFactor
                : tX < Globals.ScrW/2;
        }

        protected bool InButtonArea(int x, int y)
        {
            // The dig button is not part of this area.
            return InRect(x, y, "menuBtn") || InRect(x, y, "jumpBtn") || InRect(x, y, "texSquare");
        }

        protected bool InDPADArea(int x, int y)
        {
            // Unlike Rectangle.Contains, both edges count as inside here.
            return x <= DPADBtnSize*3 && !(y < Globals.ScrH - DPADBtnSize*3);
        }
    }
}
