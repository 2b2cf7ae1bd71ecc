/*
 * Moves a first-person camera through block terrain. Walking and strafing go through
 * CommonMovement, which steps the camera, tests a probe point 0.3 ahead, and uses
 * ResetPosIfCrashed to roll blocked axes back to oldPos. A blocked step may also latch onto a
 * ladder or start an auto-jump. Update applies gravity and jump motion, then clamps the camera
 * with RestrictToBox; on a ladder gravity is off and forward and backward climb instead, and in
 * fly mode only the clamp runs. Speeds scale with delta, the elapsed time passed in.
 */
using System;
using Microsoft.Xna.Framework;
using SteinkraftXNA.Framework;

namespace SteinkraftXNA
{
    public class Movement
    {
        /// <summary>
        /// Base walk speed. CommonMovement scales it by delta * 0.05, so delta 16 gives a step of
        /// 0.005 * 16 * 0.05 = 0.004 units.
        /// </summary>
        private const float MovSpeed = 0.005f;
        /// <summary>
        /// Ticks between the first blocked step and the auto-jump.
        /// </summary>
        private const long AutoJumpDelay = 200L;
        private const bool AutoJumping = true;
        private readonly PerspectiveCamera cam;
        private readonly Terrain terrain;
        private float accelFallY;
        private float accelJumpY;
        /// <summary>
        /// Probe points that ResetPosIfCrashed fills in place on each call.
        /// </summary>
        private Vector3 aheadBelow;
        private Vector3 aheadX;
        private Vector3 aheadXBelow;
        private Vector3 aheadY;
        private Vector3 aheadYBelow;
        private Vector3 aheadZ;
        private Vector3 aheadZBelow;
        private bool falling;
        private bool flyMode;
        private long jumpTryStarted;
        private bool jumping;
        private CubeFace ladderFace;
        /// <summary>
        /// Unit offset from the player's block to the ladder's block: index 0 on X, index 1 on Z.
        /// </summary>
        private readonly int[] ladderOffsets = new int[2];
        private long lastWalkSoundTriggered;
        /// <summary>
        /// Position before the latest step, used to undo blocked axes.
        /// </summary>
        private Vector3 oldPos;
        private bool onLadder;
        private bool tryingToAutoJump;
        private float velFallY;
        private float velJumpY;
        private bool walking;

        public Movement(PerspectiveCamera camera, Terrain terrain, bool flyMode)
        {
            cam = camera;
            this.terrain = terrain;
            this.flyMode = flyMode;
            oldPos = cam.Pos.Copy();
        }

        public void MouseLook(int dX, int dY, long delta)
        {
            if (dX < 0)
            {
                // The angle grows with both mouse distance and delta: dX = -4 and delta = 16 give
                // 0.016. A leftward move gives a positive turn about world up.
                cam.Rotate(Vector3.Up, 0.00025f*Utils.Abs(dX)*delta);
            }
            else if (dX > 0)
            {
                cam.Rotate(Vector3.Up, -0.00025f*Utils.Abs(dX)*delta);
            }

            // Copied after the horizontal turn, so the vertical turn uses the updated axis.
            var up = cam.U.Copy();

            if (dY < 0)
            {
                cam.Rotate(up, 0.00025f*Utils.Abs(dY)*delta);
            }
            else if (dY > 0)
            {
                cam.Rotate(up, -0.00025f*Utils.Abs(dY)*delta);
            }
        }

        public void RotateLeft(long delta)
        {
            cam.Rotate(Vector3.Up, delta*0.00025f);
        }

        public void RotateRight(long delta)
        {
            cam.Rotate(Vector3.Up, delta*-0.00025f);
        }

        public void RotateUp(long delta)
        {
            cam.Rotate(cam.U, delta*0.00025f);
        }

        public void RotateDown(long delta)
        {
            cam.Rotate(cam.U, delta*-0.00025f);
        }

        public void StrafeLeft(long delta, Vector3 t)
        {
            StrafeLeft(delta, t, false);
        }

        public void StrafeLeft(long delta, Vector3 t, bool crouching)
        {
            // Sideways moves are ignored while on a ladder.
            if (onLadder)
            {
                return;
            }
            var tc = t.Copy();

            // Left uses sign -1 and right uses +1 along the given direction t.
            CommonMovement(tc, -1f, crouching, delta);
        }

        public void StrafeRight(long delta, Vector3 t)
        {
            StrafeRight(delta, t, false);
        }

        public void StrafeRight(long delta, Vector3 t, bool crouching)
        {
            if (onLadder)
            {
                return;
            }
            var tc = t.Copy();

            CommonMovement(tc, 1f, crouching, delta);
        }

        public void MoveBackward(long delta)
        {
            MoveBackward(delta, false);
        }

        public void MoveBackward(long delta, bool crouching)
        {
            // On a ladder, backward means climbing down and forward means climbing up.
            if (onLadder)
            {
                ClimbDown(delta);
                return;
            }
            Vector3 dir = cam.Normal;

            CommonMovement(dir, -1f, crouching, delta);
        }

        public void MoveForward(long delta)
        {
            MoveForward(delta, false);
        }

        public void MoveForward(long delta, bool crouching)
        {
            if (onLadder)
            {
                ClimbUp(delta);
                return;
            }
            Vector3 dir = cam.Normal;

            CommonMovement(dir, 1f, crouching, delta);
        }

        public void Update(long delta)
        {
            Update(delta, false);
        }

        public void Update(long delta, bool crouching)
        {
            if (flyMode)
            {
                RestrictMovement();
                return;
            }

            if (onLadder)
            {
                return;
            }

            float camX = cam.Pos.X;
            float camY = cam.Pos.Y;
            float camZ = cam.Pos.Z;

            if (!falling)
            {
                // Falling starts only when the cells one and two units below the camera are both
                // empty, and never while crouching, so a crouched player does not drop off an
                // edge.
                if(terrain.IsEmptyPos(camX, camY-2f, camZ) && 
                    terrain.IsEmptyPos(camX, camY-1f, camZ) &&
                    !crouching)
                {
                    // No ground below so the player puts a foot into the void
                    falling = true;
                    // The fall starts from rest; UpdateFall adds this acceleration on each update.
                    accelFallY = -0.0003f;
                    velFallY = 0f;
                }
            }

            // Jump sets falling as well, so the fall takes over once UpdateJump ends at the apex
            // or at a ceiling.
            if (falling && !jumping)
            {
                UpdateFall(delta);
            }

            if (jumping)
            {
                UpdateJump(delta);
            }

            RestrictMovement();

            if (!jumping && !falling)
            {
                if (walking)
                {
                    if (Utils.GetTicks() - lastWalkSoundTriggered >= 500L)
                    {
                        lastWalkSoundTriggered = Utils.GetTicks();
                    }
                }
            }
            // CommonMovement sets walking on each unblocked step; clearing it here limits the flag
            // to the current frame.
            walking = false;
        }

        public void Jump()
        {
            Jump(false);
        }

        public void Jump(bool forceJump)
        {
            Vector3 pos = cam.Pos;

            // Jumping off a ladder first steps a quarter unit away from the ladder's block.
            // Vector3 is a struct, so pos is a copy and must be written back to cam.Pos.
            if (onLadder && !forceJump)
            {
                onLadder = false;
                pos.X -= ladderOffsets[0]*0.25f;
                pos.Z -= ladderOffsets[1]*0.25f;
                cam.Pos = pos;
            }

            int fx = (int)pos.X;
            float fy = pos.Y; // Used to check if on ground
            int fz = (int)pos.Z;

            // && binds tighter than ||, so forceJump skips both the ground test and the
            // already-jumping test.
            if ((terrain.DYtoSolidBelow(fx, fy, fz) < 3f || pos.Y < 0.5f) && !jumping || forceJump)
            {
                // constant down acceleration
                accelJumpY = -0.0001f;
                // init speed
                velJumpY = 0.08f;
                // With delta 16 the first UpdateJump rises 0.08 * 16 * 0.05 = 0.064 and velocity
                // drops by 0.0016, reaching zero after 50 updates.
                jumping = true;
                falling = true;
                accelFallY = -0.0003f;
                velFallY = 0f;
                Utils.PlaySound(SoundsType.Jump);
            }
        }

        public void ToggleFlyMode()
        {
            flyMode = !flyMode;
        }

        private Vector3 GenAhead(Vector3 dir, float c)
        {
            // Point c units along dir from the camera; CommonMovement passes a unit-length dir.
            return cam.Pos.Copy() + dir*c;
        }

        private void CommonMovement(Vector3 dir, float d, bool crouching, long delta)
        {
            oldPos = cam.Pos.Copy();
            var nrm = dir;

            if (!flyMode)
            {
                // Outside fly mode the direction is flattened before normalizing, so looking up or
                // down neither slows walking nor lifts the player.
                nrm.Y = 0f;
            }

            nrm.Normalize();
            nrm *= d*MovSpeed*delta*0.05f;

            // ahead is the unit direction, so the probe al stays 0.3 ahead whatever the step size.
            var ahead = nrm.Copy();
            ahead.Normalize();

            var al = GenAhead(ahead, 0.3f);

            // Crouching moves a quarter step.
            cam.Pos += nrm * (crouching ? 0.25f : 1f);

            if (!ResetPosIfCrashed(al))
            {
                walking = true;
            }
            else
            {
                int x = (int) al.X;
                // y is the block one below the probe, the level where ladders and low obstacles
                // are checked.
                int y = (int) al.Y - 1;
                int z = (int) al.Z;

                int cx = (int) cam.Pos.X;
                int cz = (int) cam.Pos.Z;

                if (!flyMode && terrain.HasEntities())
                {
                    var ent = terrain.GetEntitiesAtPos(x, y, z, EntityType.Ladder);
                    foreach (Entity e in ent)
                    {
                        CubeFace fc = e.Cface;

                        // Matches a ladder on the facing side of the neighbouring block: Left
                        // means the ladder block is at cx + 1, Right at cx - 1, Back at cz + 1,
                        // Front at cz - 1, with the other axis equal.
                        if ((fc == CubeFace.Left && x == cx + 1 && z == cz) ||
                            (fc == CubeFace.Right && x == cx - 1 && z == cz) ||
                            (fc == CubeFace.Back && x == cx && z == cz + 1) ||
                            (fc == CubeFace.Front && x == cx && z == cz - 1))
                        {
                            // The switch stores the same direction in ladderOffsets, which
                            // IsLadderAhead and the ladder exits rely on.
                            onLadder = true;
                            ladderOffsets[0] = ladderOffsets[1] = 0;
                            ladderFace = fc;
                            switch (fc)
                            {
                                case CubeFace.Left:
                                    ladderOffsets[0] = 1;
                                    break;
                                case CubeFace.Right:
                                    ladderOffsets[0] = -1;
                                    break;
                                case CubeFace.Front:
                                    ladderOffsets[1] = -1;
                                    break;
                                case CubeFace.Back:
                                    ladderOffsets[1] = 1;
                                    break;
                            }
                            return;
                        }
                    }
                }

                // Auto-jumps only when the cell at probe height is free, so the obstacle is one
                // block high. The first blocked step starts the timer, and a blocked step after
                // AutoJumpDelay ticks jumps.
                if (terrain.Get(x, y + 1, z) == 0 && !falling)
                {
                    if (tryingToAutoJump)
                    {
                        if (Utils.GetTicks() - jumpTryStarted > AutoJumpDelay) 
                        {
                            Jump();
                            tryingToAutoJump = false;
                        }
                    }
                    else
                    {
                        tryingToAutoJump = true;
                        jumpTryStarted = Utils.GetTicks();
                    }
                }
            }
        }

        private bool ResetPosIfCrashed(Vector3 ahead)
        {
            // Tests both the probe and the cell below it, since the body spans two blocks in
            // height.
            Utils.VecSetTo(ref aheadBelow, ahead.X, ahead.Y - 1f, ahead.Z);

            if (!terrain.IsEmptyPos(ahead) || !terrain.IsEmptyPos(aheadBelow))
            {
                Vector3 newPos = cam.Pos;
                Utils.VecSetTo(ref aheadX, ahead.X, oldPos.Y, oldPos.Z);
                Utils.VecSetTo(ref aheadY, oldPos.X, ahead.Y, oldPos.Z);
                Utils.VecSetTo(ref aheadZ, oldPos.X, oldPos.Y, ahead.Z);
                Utils.VecSetTo(ref aheadXBelow, ahead.X, oldPos.Y - 1f, oldPos.Z);
                Utils.VecSetTo(ref aheadYBelow, oldPos.X, ahead.Y - 1f, oldPos.Z);
                Utils.VecSetTo(ref aheadZBelow, oldPos.X, oldPos.Y - 1f, ahead.Z);
                // Each axis is tested on its own against oldPos and only blocked axes roll back,
                // so a diagonal move into a wall slides along it. If only the X probe hits, X
                // reverts and the Z step stays.
                var tNewPos = newPos.Copy();

                if (!terrain.IsEmptyPos(aheadX) || !terrain.IsEmptyPos(aheadXBelow))
                {
                    tNewPos.X = oldPos.X;
                }
                if (!terrain.IsEmptyPos(aheadY) || !terrain.IsEmptyPos(aheadYBelow))
                {
                    tNewPos.Y = oldPos.Y;
                }
                if (!terrain.IsEmptyPos(aheadZ) || !terrain.IsEmptyPos(aheadZBelow))
                {
                    tNewPos.Z = oldPos.Z;
                }
                cam.Pos = tNewPos;
                // True means something was hit at the probe, even if no axis had to roll back.
                return true;
            }

            return false;
        }

        private bool ResetIfFalling(Vector3 ahead)
        {
            // Rolls back to oldPos when not flying, with the probe above height 1 and the cell
            // under it empty.
            if (!flyMode && 
                ahead.Y - 1f > 0f &&
                terrain.Get((int) ahead.X, (int) ahead.Y - 1, (int) ahead.Z) == 0)
            {
                cam.Pos = oldPos;
                return true;
            }

            return false;
        }

        private void UpdateFall(long delta)
        {
            oldPos = cam.Pos.Copy();
            // Position moves with the old velocity before the velocity updates. With delta 16,
            // velocity drops by 0.0003 * 16 * 0.5 = 0.0024 per update.
            cam.Pos += new Vector3(0f, velFallY*delta*0.05f, 0f);

            velFallY += accelFallY*delta*0.5f;
            // Probe half a unit below the camera; hitting ground ends the fall.
            var c = cam.Pos + new Vector3(0f, -0.5f, 0f);

            if (ResetPosIfCrashed(c))
            {
                falling = false;
                accelFallY = velFallY = 0f;
                Utils.PlaySound(SoundsType.Fall);
            }
        }

        private void UpdateJump(long delta)
        {
            oldPos = cam.Pos.Copy();
            cam.Pos += new Vector3(0f, velJumpY*delta*0.05f, 0f);
            velJumpY += accelJumpY*delta;

            var ahead = cam.Pos.Copy();
            // Probe half a unit above the camera, which detects a ceiling.
            ahead.Y += 0.5f;

            if (ResetPosIfCrashed(ahead) || velJumpY <= 0f)
            {
                jumping = false;
                accelJumpY = velJumpY = 0f;
            }
        }

        private void ClimbUp(long delta)
        {
            var pos = cam.Pos;
            int x = (int)pos.X;
            int y = (int)pos.Y;
            int z = (int)pos.Z;

            float stepSize = 0.25f;
            // Climbing stops when the cell a quarter unit above is solid.
            if (!terrain.IsEmptyPos(x, (int)(pos.Y + stepSize), z))
            {
                return;
            }

            cam.MoveUp(delta*0.0001f);

            // Once no ladder is found beside the player, the ladder is left with a forced jump,
            // whatever the ground below.
            if (!IsLadderAhead(x, y, z))
            {
                onLadder = false;
                Jump(true);
            }
        }

        private void ClimbDown(long delta)
        {
            cam.MoveDown(delta*0.0001f);
            var pos = cam.Pos;

            int x = (int) pos.X;
            int y = (int) pos.Y;
            int z = (int) pos.Z;

            // The ladder is left when solid ground lies within 1.5 below or the ladder ends.
            if (!terrain.IsEmptyPos(cam.Pos + new Vector3(0f, -1.5f, 0f)) || !IsLadderAhead(x, y, z))
            {
                // Rounding off to remove floating point errors.
                onLadder = false;
                pos.X = x - ladderOffsets[0]*0.25f;
                pos.Z = z - ladderOffsets[1]*0.25f;
            }
        }

        private void RestrictMovement()
        {
            cam.RestrictToBox(1f, 1f, 1f, 255f, 21, 255f);
        }

        private bool IsLadderAhead(int cx, int cy, int cz)
        {
            // Looks for the ladder in the neighbouring block given by ladderOffsets, on the face
            // it was grabbed from.
            return terrain.HasLadderOnFace(cx + ladderOffsets[0], cy, cz + ladderOffsets[1], ladderFace);
        }
    }
}
