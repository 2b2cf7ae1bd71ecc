/*
 * Draws the game's heads-up layer: the held-block preview in perspective, then flat 2D elements
 * under an orthographic camera, after which the perspective camera is restored. InitMeshes must
 * run first, since it builds the quads that Render and Dispose use. UpdateTexPreview rebuilds the
 * preview meshes whenever the selection changes. The two Start…Anim methods drive the bobbing of
 * that preview. SetDrawFeedbackCircles stores a touch position and scale for a pair of circles
 * that DrawControlsOverlay draws while the flag is on. Which controls appear depends on
 * Globals.ActiveInputMethod.
 */
using System;
using Microsoft.Xna.Framework;
using SteinkraftXNA.Framework;
using SteinkraftXNA.Framework.Rendering;
using SteinkraftXNA.Rendering.Meshes;

namespace SteinkraftXNA.Rendering
{
    public class HudRenderer : IDisposable
    {
        // ReSharper disable InconsistentNaming
        private static readonly TexCoordRect TxrTex         = new TexCoordRect(0, 128, 0, 128);
        private static readonly TexCoordRect TxrEntities    = new TexCoordRect(128, 144, 0, 112);
        private static readonly TexCoordRect TxrOuterCirc   = new TexCoordRect(128, 256, 128, 256);
        private static readonly TexCoordRect TxrInnerCirc   = new TexCoordRect(0, 32, 128, 160);
        private static readonly TexCoordRect TxrDigBtn      = new TexCoordRect(32, 64, 128, 160);
        private static readonly TexCoordRect TxrPutBtn      = new TexCoordRect(64, 96, 128, 160);
        private static readonly TexCoordRect TxrJumpBtn     = new TexCoordRect(96, 128, 128, 160);
        private static readonly TexCoordRect TxrMenuBtn     = new TexCoordRect(0, 64, 160, 176);
        private static readonly TexCoordRect TxrFbackInner  = new TexCoordRect(48, 64, 192, 208);
        private static readonly TexCoordRect TxrFbackOuter  = new TexCoordRect(64, 96, 160, 192);
        private static readonly TexCoordRect TxrDPADLeft    = new TexCoordRect(0, 16, 176, 192);
        private static readonly TexCoordRect TxrDPADRight   = new TexCoordRect(48, 64, 176, 192);
        private static readonly TexCoordRect TxrDPADUp      = new TexCoordRect(16, 32, 192, 208);
        private static readonly TexCoordRect TxrDPADDown    = new TexCoordRect(0, 16, 192, 208);
        private static readonly TexCoordRect TxrDPADCenter  = new TexCoordRect(32, 48, 192, 208);
        // ReSharper restore InconsistentNaming

        private const int CshTxRow = 0;
        private const int CshTxCol = 7;
        private const int CshSize = 32;

        private readonly PerspectiveCamera cam;
        private readonly Animation digAnim;
        private readonly Animation putAnim;
        private readonly Terrain terrain;

        /// <summary>
        /// Built by UpdateTexPreview; the dark variant is drawn instead when a block is above the
        /// camera.
        /// </summary>
        private BlockMesh blockPreviewMesh;
        private FontSpriteCache craftingOverlayBatch;
        private QuadMesh crosshairMesh;
        private BlockMesh darkBlockPreviewMesh;
        private QuadMesh digBtnMesh;
        private QuadMesh dpadDownMesh;
        private QuadMesh dpadJumpMesh;
        private QuadMesh dpadLeftMesh;
        private QuadMesh dpadRightMesh;
        private QuadMesh dpadUpMesh;
        private bool drawfcircles;
        private Mesh entityOverlayMesh;
        private bool entitySelected;
        /// <summary>
        /// Feedback-circle state written by SetDrawFeedbackCircles: the stored corner position and
        /// the inner circle's scale factor.
        /// </summary>
        private float fciz;
        private float fcx;
        private float fcy;
        private FontSpriteCache fsb;
        private QuadMesh innerCircleMesh;
        private QuadMesh innerFeedbackCircle;
        private QuadMesh jumpBtnMesh;
        /// <summary>
        /// Tick count from the previous DrawInfo call, used to compute the frame time.
        /// </summary>
        private long lastTicks;
        private QuadMesh leftOuterCircleMesh;
        private QuadMesh menuBtnMesh;

        // ReSharper disable InconsistentNaming

        // Ortho proj
        private readonly OrthoCamera orthoCam = new OrthoCamera();
        private QuadMesh outerFeedbackCircle;
        private QuadMesh putBtnMesh;
        private QuadMesh rightOuterCircleMesh;

        // ReSharper restore InconsistentNaming

        private Mesh texOverlayMesh;
        private QuadMesh texPreviewMesh;


        public HudRenderer(Terrain terrain, PerspectiveCamera cam)
        {
            this.terrain = terrain;
            this.cam = cam;
            // Durations passed to Animation; the dig motion gets twice the put motion's value.
            digAnim = new Animation(500);
            putAnim = new Animation(250);
        }

        public void Dispose()
        {
            dpadUpMesh.Dispose();
            dpadDownMesh.Dispose();
            dpadLeftMesh.Dispose();
            dpadRightMesh.Dispose();
            dpadJumpMesh.Dispose();
            innerFeedbackCircle.Dispose();
            outerFeedbackCircle.Dispose();
            leftOuterCircleMesh.Dispose();
            rightOuterCircleMesh.Dispose();
            innerCircleMesh.Dispose();
            digBtnMesh.Dispose();
            putBtnMesh.Dispose();
            jumpBtnMesh.Dispose();
            menuBtnMesh.Dispose();
            craftingOverlayBatch.Dispose();
            entityOverlayMesh.Dispose();
            texOverlayMesh.Dispose();
            fsb.Dispose();
            texPreviewMesh.Dispose();
            crosshairMesh.Dispose();
            blockPreviewMesh.Dispose();
            darkBlockPreviewMesh.Dispose();
        }

        /// <summary>
        /// Builds every HUD quad from the current Globals screen size and scale, so the layout is
        /// fixed until the next call.
        /// </summary>
        public void InitMeshes(InputMethod inputMethod)
        {
            fsb = new FontSpriteCache();
            // Centres the 32-pixel crosshair by subtracting half its size, e.g. an 800x480 screen
            // puts it at (384, 224).
            crosshairMesh = new QuadMesh(
                CshTxRow,
                CshTxCol,
                (Globals.ScrW / 2) - 16,
                (Globals.ScrH / 2) - 16,
                CshSize,
                CshSize);

            // A square of side ScrH centred horizontally: on 800x480 it starts at x 160 and spans
            // 480 pixels.
            texOverlayMesh = new QuadMesh(
                TxrTex,
                (int)((Globals.ScrW - Globals.ScrH) / 2f),
                0,
                Globals.ScrH,
                Globals.ScrH);

            // A 24x168 strip scaled by ScaleFactor, flush with the right edge of the screen.
            entityOverlayMesh = new QuadMesh(
                TxrEntities,
                (int)(Globals.ScrW - (24 * Globals.ScaleFactor)),
                (int)(Globals.ScrH - (168 * Globals.ScaleFactor)),
                (int)(24 * Globals.ScaleFactor),
                (int)(168 * Globals.ScaleFactor));

            craftingOverlayBatch = new FontSpriteCache();
            leftOuterCircleMesh = new QuadMesh(
                TxrOuterCirc,
                0,
                0,
                Utils.Scl(64),
                Utils.Scl(64),
                0.5f);

            // For Keyboard or Pc input, the right circle sits at the corner (ScrW - Scl(64), 0);
            // any other method places it at (ScrW - 96*ScaleFactor, ScrH - Scl(64)).
            bool leftHandSide = Globals.ActiveInputMethod == InputMethodType.Keyboard ||
                                Globals.ActiveInputMethod == InputMethodType.Pc;

            int rightx = leftHandSide ? (int)(Globals.ScrW - Utils.Scl(64)) : (int)(Globals.ScrW - (96 * Globals.ScaleFactor));
            int righty = leftHandSide ? 0 : (int)(Globals.ScrH - Utils.Scl(64));

            rightOuterCircleMesh = new QuadMesh(
                TxrOuterCirc,
                rightx,
                righty,
                Utils.Scl(64),
                Utils.Scl(64),
                0.5f);

            innerCircleMesh = new QuadMesh(TxrInnerCirc, 0, 0, CshSize, CshSize);
            // The dig and put buttons share one rectangle; DrawControlsOverlay renders only one of
            // them, chosen by digMode.
            digBtnMesh = new QuadMesh(
                TxrDigBtn,
                (Globals.ScrW - Utils.Scl(CshSize)),
                (Globals.ScrH - Utils.Scl(CshSize)),
                Utils.Scl(CshSize),
                Utils.Scl(CshSize));

            putBtnMesh = new QuadMesh(
                TxrPutBtn,
                (Globals.ScrW - Utils.Scl(CshSize)),
                (Globals.ScrH - Utils.Scl(CshSize)),
                Utils.Scl(CshSize),
                Utils.Scl(CshSize));

            // Same column as the dig/put button, but its y subtracts Scl(64) instead of
            // Scl(CshSize).
            jumpBtnMesh = new QuadMesh(
                TxrJumpBtn,
                (Globals.ScrW - Utils.Scl(CshSize)),
                (Globals.ScrH - Utils.Scl(64)),
                Utils.Scl(CshSize),
                Utils.Scl(CshSize));

            // Centred horizontally with width Scl(64), at a y that is 16 scaled pixels below ScrH.
            menuBtnMesh = new QuadMesh(
                TxrMenuBtn,
                (int)((Globals.ScrW - Utils.Scl(64)) / 2f),
                (int)(Globals.ScrH - (16 * Globals.ScaleFactor)),
                Utils.Scl(64),
                (int)(16 * Globals.ScaleFactor));

            innerFeedbackCircle = new QuadMesh(TxrFbackInner, 0, 0, Utils.Scl(96), Utils.Scl(96));
            outerFeedbackCircle = new QuadMesh(TxrFbackOuter, 0, 0, Utils.Scl(96), Utils.Scl(96));
            // D-pad quads take their rectangles from inputMethod by name, so they follow whatever
            // layout that object reports.
            dpadLeftMesh = new QuadMesh(TxrDPADLeft, inputMethod.GetRectWithName("dpadLeft"), 0.5f);
            dpadRightMesh = new QuadMesh(TxrDPADRight, inputMethod.GetRectWithName("dpadRight"), 0.5f);
            dpadUpMesh = new QuadMesh(TxrDPADUp, inputMethod.GetRectWithName("dpadUp"), 0.5f);
            dpadDownMesh = new QuadMesh(TxrDPADDown, inputMethod.GetRectWithName("dpadDown"), 0.5f);
            dpadJumpMesh = new QuadMesh(TxrDPADCenter, inputMethod.GetRectWithName("dpadCenter"), 0.5f);
        }

        /// <summary>
        /// Replaces the preview meshes for a selection index and sets entitySelected, which
        /// DrawBlockPreview uses for placement and blending.
        /// </summary>
        public void UpdateTexPreview(int selectedTexture)
        {
            // The old meshes are released first because each branch below allocates new ones.
            Utils.SafeDispose(ref texPreviewMesh);
            Utils.SafeDispose(ref blockPreviewMesh);
            Utils.SafeDispose(ref darkBlockPreviewMesh);

            // Grid position for ordinary textures, e.g. with 16 per row index 35 gives row 2, col
            // 3.
            int row = selectedTexture / Globals.NumTexPerRow;
            int col = selectedTexture % Globals.NumTexPerRow;

            // Indices from NumTextures up to 127 map to column 8; 69 maps to row 0 and the rest to
            // 2 + (index - 64), so 67 gives row 5.
            if ((selectedTexture >= Globals.NumTextures) && (selectedTexture < 128))
            {
                row = (selectedTexture == 69) ? 0 : 2 + (selectedTexture - 64);
                col = 8;

                // Index 66 uses the BlockMesh overload without a face argument; the others use the
                // Front-face overload.
                if (selectedTexture == 66)
                {
                    blockPreviewMesh = new BlockMesh(row, col, 1.0f);
                    darkBlockPreviewMesh = new BlockMesh(row, col, 0.5f);
                }
                else
                {
                    blockPreviewMesh = new BlockMesh(row, col, 1.0f, CubeFace.Front, 1.0f);
                    darkBlockPreviewMesh = new BlockMesh(row, col, 1.0f, CubeFace.Front, 0.5f);
                }

                entitySelected = true;
            }
            else if (selectedTexture < Globals.NumTextures)
            {
                blockPreviewMesh = new BlockMesh(row, col);
                darkBlockPreviewMesh = new BlockMesh(row, col, 0.5f);
                entitySelected = false;
            }
            else
            {
                // Indices past both ranges map to column 9 at row 2 + (index - 128), so 130 gives
                // row 4.
                row = 2 + (selectedTexture - 128);
                col = 9;
                blockPreviewMesh = new BlockMesh(row, col, 1.0f, CubeFace.Front, 1.0f);
                darkBlockPreviewMesh = new BlockMesh(row, col, 1.0f, CubeFace.Front, 0.5f);
                entitySelected = true;
            }

            // In survival this overrides only the flat preview tile; the block meshes above are
            // already built from the earlier row and col.
            if (Globals.Survival)
            {
                row = 0;
                col = 10;
            }

            // The flat preview is a Scl(32) square at x 0, with y = ScrH - Scl(32).
            texPreviewMesh = new QuadMesh(row, col, 0, (Globals.ScrH - Utils.Scl(CshSize)), Utils.Scl(CshSize), Utils.Scl(CshSize));
        }

        /// <summary>
        /// Order matters: the block preview draws under the perspective setup, the orthographic
        /// camera then takes over for 2D quads, and the perspective camera is updated and reapplied
        /// at the end so world rendering continues normally.
        /// </summary>
        public void Render(bool digMode, bool drawTexSelOverlay, bool paused)
        {
            Utils.DisableFog();

            DrawBlockPreview();

            orthoCam.Apply(MainGame.GetInstance().BasicEffect);
            Utils.EnableBlending();

            // While paused, only the "Paused" text is drawn; the preview, controls and overlays
            // are skipped.
            if (paused)
            {
                fsb.Clear();
                fsb.AddText(0, 0, "Paused", 1.0f, true);
                fsb.Render();
            }
            else
            {
                DrawHeadsUpDisplay();

                // The selection overlay replaces the controls: texture and entity sheets outside
                // survival, the crafting batch in survival.
                if (drawTexSelOverlay)
                {
                    if (!Globals.Survival)
                    {
                        texOverlayMesh.Render();
                        entityOverlayMesh.Render();
                    } else
                    {
                        craftingOverlayBatch.Render();
                    }
                }
                else
                {
                    DrawControlsOverlay(digMode);
                }
            }

            Utils.DisableBlending();

            cam.Update();
            cam.Apply(MainGame.GetInstance().BasicEffect);

            Utils.EnableFog();
        }

        /// <summary>
        /// The other animation is reset before this one starts; StartPutAnim mirrors this.
        /// </summary>
        public void StartDigAnim()
        {
            putAnim.Reset();
            digAnim.Start();
        }

        public void StartPutAnim()
        {
            digAnim.Reset();
            putAnim.Start();
        }

        public void SetDrawFeedbackCircles(bool drawFeedbackCircles)
        {
            SetDrawFeedbackCircles(drawFeedbackCircles, 0, 0, 1);
        }

        /// <summary>
        /// Converts a touch point into the outer circle's corner by flipping y against ScrH and
        /// subtracting half the scaled size. With ScaleFactor 1 and ScrH 480, a touch at (200, 100)
        /// gives fcx 152 and fcy 332.
        /// </summary>
        public void SetDrawFeedbackCircles(
            bool drawFeedbackCircles, float pfcx, float pfcy, float pfciz)
        {
            var FbackSize = (96 * Globals.ScaleFactor) * 0.5f;
            fcx = pfcx;
            fcy = Globals.ScrH - pfcy;
            fcy -= FbackSize;
            fcx -= FbackSize;
            fciz = pfciz;

            drawfcircles = drawFeedbackCircles;
        }

        /// <summary>
        /// Adds two Scl(32) sprites at the top corners, textured with the d-pad left and right
        /// rectangles, under the keys "BlocksLeft" and "BlocksRight".
        /// </summary>
        public void UpdateCraftingOverlay()
        {
            craftingOverlayBatch.AddSpr(new Sprite(0, 0, (int)Utils.Scl(32f), (int)Utils.Scl(32f), TxrDPADLeft), "BlocksLeft");
            craftingOverlayBatch.AddSpr(new Sprite(Globals.ScrW - (int)Utils.Scl(32f), 0, (int)Utils.Scl(32f), (int)Utils.Scl(32f), TxrDPADRight), "BlocksRight");
        }

        private void DrawHeadsUpDisplay()
        {
            if (texPreviewMesh != null)
            {
                texPreviewMesh.Render();
            }

            // The crosshair is drawn only for Pc input.
            if (Globals.ActiveInputMethod == InputMethodType.Pc)
            {
                crosshairMesh.Render();
            }
        }

        /// <summary>
        /// Draws the held item in view space: the matrix is reset to identity, so the position is
        /// relative to the camera and not the world, and depth testing is off so terrain cannot
        /// cover it.
        /// </summary>
        private void DrawBlockPreview()
        {
            var x = (int)cam.Pos.X;
            var y = (int)cam.Pos.Y;
            var z = (int)cam.Pos.Z;

            // Sampled at the camera position truncated to integers; it selects the half-brightness
            // mesh below.
            bool lightb = terrain.IsBlockAbove(x, y, z);

            Utils.DisableDepthTest();

            Utils.GlPushMatrix();
            Utils.GlLoadIdentity();

            // Entities sit closer to the screen centre than blocks: (2, -2) instead of (3, -3).
            if (!entitySelected)
            {
                Utils.GlTranslatef(3, -3, -4.5f);
            }
            else
            {
                Utils.GlTranslatef(2, -2, -4.5f);
            }

            Utils.GlScalef(2, 2, 2);

            // While the dig animation reports progress, the mesh dips and tilts by the sine of its
            // counter.
            if (digAnim.Update())
            {
                float val = Utils.Sinf(digAnim.Counter);
                Utils.GlTranslatef(0, -val, -val);
                Utils.GlRotatef(val * 16 * MathHelper.Pi, -1, 0.5f, 0);
            }

            // The put motion only slides the mesh down, by 1.5 times its counter.
            if (putAnim.Update())
            {
                Utils.GlTranslatef(0, -putAnim.Counter * 1.5f, 0);
            }

            // Blending is switched on just for entity previews and switched off again after the
            // draw.
            if (entitySelected) { Utils.EnableBlending(); }

            if (lightb)
            {
                darkBlockPreviewMesh.Render();
            }
            else
            {
                blockPreviewMesh.Render();
            }

            if (entitySelected) { Utils.DisableBlending(); }

            Utils.GlPopMatrix();

            Utils.EnableDepthTest();
        }

        /// <summary>
        /// Each inner joystick knob is moved to the last touch point minus 16, half the unscaled
        /// inner size, with y flipped against ScrH to match the orthographic frame.
        /// </summary>
        private void DrawControlsOverlay(bool digMode)
        {
            // RipoffDPAD swaps the left stick for the five d-pad quads; the right stick and
            // dig/put button appear only when the method is neither Ripoff nor RipoffDPAD.
            if (Globals.ActiveInputMethod != InputMethodType.RipoffDPAD)
            {
                leftOuterCircleMesh.Render();
                Utils.GlPushMatrix();
                Utils.GlTranslatef(
                    InputMethod.LastLeftJoystickTouch[0] - 16,
                    Globals.ScrH - InputMethod.LastLeftJoystickTouch[1] - 16,
                    0);
                innerCircleMesh.Render();
                Utils.GlPopMatrix();
            }
            else
            {
                dpadLeftMesh.Render();
                dpadRightMesh.Render();
                dpadUpMesh.Render();
                dpadDownMesh.Render();
                dpadJumpMesh.Render();
            }

            if (Globals.ActiveInputMethod != InputMethodType.Ripoff && Globals.ActiveInputMethod != InputMethodType.RipoffDPAD)
            {
                rightOuterCircleMesh.Render();
                Utils.GlPushMatrix();
                Utils.GlTranslatef(
                    InputMethod.LastRightJoystickTouch[0] - 16,
                    Globals.ScrH - InputMethod.LastRightJoystickTouch[1] - 16,
                    0);
                innerCircleMesh.Render();
                Utils.GlPopMatrix();

                if (!digMode)
                {
                    digBtnMesh.Render();
                }
                else
                {
                    putBtnMesh.Render();
                }
            }

            menuBtnMesh.Render();

            // The jump button is drawn for every method except RipoffDPAD.
            if (Globals.ActiveInputMethod != InputMethodType.RipoffDPAD)
            {
                jumpBtnMesh.Render();
            }

            if (drawfcircles)
            {
                DrawFeedbackCircles();
            }
        }

        private void DrawFeedbackCircles()
        {
            // an offset of 48 makes the inner and outer circle look centered relative to each other
            Utils.GlPushMatrix();
            Utils.GlTranslatef(fcx, fcy, 0);
            outerFeedbackCircle.Render();

            // Keeps the scaled inner circle centred on the outer one. With ScaleFactor 1 and fciz
            // 0.5 the offset is 24, and the 96-pixel inner quad is scaled to 48, so both centres
            // land at 48.
            float coffset = ((Globals.ScaleFactor) * 48) * (1 - fciz);
            Utils.GlTranslatef(coffset, coffset, 0);
            Utils.GlScalef(fciz, fciz, 1);
            innerFeedbackCircle.Render();
            Utils.GlPopMatrix();
        }

        /// <summary>
        /// Writes frame rate and camera position as text rows 20 pixels apart, offset right of the
        /// Scl(32) preview tile.
        /// </summary>
        private void DrawInfo()
        {
            fsb.Clear();
            Vector3 pos = cam.Pos;

            long fps;
            long timePast = Utils.GetTicks() - lastTicks;
            // A zero interval would divide by zero, so 99999 is shown instead; an interval of 20
            // ticks gives 1000 / 20 = 50.
            if (timePast > 0)
            {
                fps = 1000 / timePast;
            }
            else
            {
                fps = 99999;
            }

            lastTicks = Utils.GetTicks();
            string sFps = string.Format("FPS {0}", fps);

            int left = Utils.Scl(32) + 10;
            fsb.AddText(left, Globals.ScrH - 20, sFps);

            string sX = string.Format("x {0:F0}", pos.X);
            fsb.AddText(left, Globals.ScrH - 40, sX);
            sX = string.Format("y {0:F0}", pos.Y);
            fsb.AddText(left, Globals.ScrH - 60, sX);
            sX = string.Format("z {0:F0}", pos.Z);
            fsb.AddText(left, Globals.ScrH - 80, sX);

            fsb.Render();
        }
    }
}
