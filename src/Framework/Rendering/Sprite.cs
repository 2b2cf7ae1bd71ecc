/*
 * Describes a screen rectangle in pixels together with the texture region drawn into it, with
 * value equality over all eight fields. Every constructor chains into the one taking raw
 * coordinates. The TexCoordRect form divides its values by Globals.ActTexSize, turning texel
 * positions into fractions of the texture. PointInside hit-tests the rectangle, and Equals,
 * GetHashCode and the operators all use the same field set.
 */
using System;
using Microsoft.Xna.Framework.Graphics;

namespace SteinkraftXNA.Framework.Rendering
{
	public class Sprite
	{
		public int H;
		public float MaxU;
		public float MaxV;
		public float MinU;
		public float MinV;
		public int W;
		public int X;
		public int Y;

		public Sprite() : this(0, 0, 0, 0, new TexCoordRect()) { }

		public Sprite(int x, int y, int w, int h, float minU, float maxU, float minV, float maxV)
		{
			X = x;
			Y = y;
			W = w;
			H = h;
			MinU = minU;
			MaxU = maxU;
			MinV = minV;
			MaxV = maxV;
		}

		/// <summary>
		/// Pair1's U and V become MinU and MaxU, and pair2's U and V become MinV and MaxV.
		/// </summary>
		public Sprite(int x, int y, int w, int h, TexCoordPair pair1, TexCoordPair pair2)
			: this(x, y, w, h, pair1.U, pair1.V, pair2.U, pair2.V) { }

		public Sprite(int x, int y, int w, int h, TexCoordRect tcr)
			: this(x, y, w, h, tcr.MinU / Globals.ActTexSize, tcr.MaxU / Globals.ActTexSize, tcr.MinV / Globals.ActTexSize, tcr.MaxV / Globals.ActTexSize) { }

		public bool PointInside(int px, int py)
		{
			// Both edges count as inside, so X=10, W=5 accepts px from 10 through 15.
			return px >= X && px <= X + W && py >= Y && py <= Y + H;
		}

		public bool Equals(Sprite other)
		{
			return other.H == H && other.MaxU.Equals(MaxU) && other.MaxV.Equals(MaxV) && other.MinU.Equals(MinU) &&
			       other.MinV.Equals(MinV) && other.W == W && other.X == X && other.Y == Y;
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj))
				return false;
			// Requires the exact type, so an instance of a subclass never equals a Sprite.
			return obj.GetType() == typeof (Sprite) && Equals((Sprite) obj);
		}

		public override int GetHashCode()
		{
			// Unchecked lets the multiplications wrap on overflow instead of throwing.
			unchecked
			{
				int result = H;
				result = (result*397) ^ MaxU.GetHashCode();
				result = (result*397) ^ MaxV.GetHashCode();
				result = (result*397) ^ MinU.GetHashCode();
				result = (result*397) ^ MinV.GetHashCode();
				result = (result*397) ^ W;
				result = (result*397) ^ X;
				result = (result*397) ^ Y;
				return result;
			}
		}

		public static bool operator ==(Sprite left, Sprite right)
		{
			// The static object.Equals handles null and identical references before calling the
			// overridden Equals.
			return Equals(left, right);
		}

		public static bool operator !=(Sprite left, Sprite right)
		{
			return !Equals(left, right);
		}
	}

}
