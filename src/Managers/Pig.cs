/*
 * Moves one pig through the voxel terrain held in the static T, which must be set before Update or
 * CanFall runs. Each Update applies gravity, drifts the heading toward a randomly chosen target,
 * then steps forward. When the new cell is solid or sits over a drop, the step is undone and the
 * pig turns around.
 */
using Microsoft.Xna.Framework;
using SteinkraftXNA.Framework;

namespace SteinkraftXNA.Managers
{
	public class Pig
	{
		public static Terrain T;

		private float fallVel;
		private bool falling;

		public Pig(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
			Rot = Utils.Rand()%360;
			DestRot = Rot;
		}

		public float X { get; set; }
		public float Y { get; set; }
		public float Z { get; set; }
		public float Rot { get; set; }
		public long LastDestRotChange { get; set; }
		public float DestRot { get; set; }

		public bool InChk(int cmx, int cmz)
		{
			// Chunk bounds are half-open: with ChunkSize 8, cmx=2 accepts X from 16 up to but not
			// including 24.
			int x1 = cmx*Terrain.ChunkSize,
			    x2 = (cmx + 1)*Terrain.ChunkSize,
			    z1 = cmz*Terrain.ChunkSize,
			    z2 = (cmz + 1)*Terrain.ChunkSize;

			return X >= x1 && Z >= z1 && X < x2 && Z < z2;
		}

		public void Update(int cx, int cy, int cz, long delta)
		{
			float fdelta = PigManager.PigSpeed*delta;

			if (CanFall())
			{
				falling = true;
				// Adds the larger of fallVel and the per-tick cap, so one step never goes below
				// MaxFspeedPerTick.
				Y += fallVel < PigManager.MaxFspeedPerTick ? PigManager.MaxFspeedPerTick : fallVel;
				fallVel -= PigManager.PigFallAccel*delta;
			}
			else if (falling)
			{
				// Lifts the pig by half a block on the update it lands.
				Y += 0.5f;
				falling = false;
			}

			if (Utils.GetTicks() - LastDestRotChange > PigManager.RotChgFreq)
			{
				DestRot = Utils.Rand()%365;
				LastDestRotChange = Utils.GetTicks();
			}

			// Turns by a fixed step only while more than one degree away from the target heading.
			if (DestRot - Rot > 1)
				Rot += PigManager.RotAdaptionSpeed;
			else if (Rot - DestRot > 1)
				Rot -= PigManager.RotAdaptionSpeed;

			Vector3 oldPos = new Vector3(X, Y, Z);

			float rad = MathHelper.ToRadians(Rot);
			X += Utils.Sinf(rad)*fdelta;
			Z += Utils.Cosf(rad)*fdelta;

			// Keeps the step only when the new cell is empty and has ground below it; otherwise
			// the old position is restored and the target heading is set 180 degrees away.
			if (T.IsEmptyPos(X, Y, Z) && !CanFall())
				return;

			X = oldPos.X;
			Y = oldPos.Y;
			Z = oldPos.Z;
			DestRot = Rot + 180;
			LastDestRotChange = Utils.GetTicks();
		}

		public bool CanFall()
		{
			return T.IsEmptyPos(X, Y - 1f, Z);
		}
	}
}
