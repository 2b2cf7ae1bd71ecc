/*
 * Extension helpers on Vector3: rotation about an axis, a copy, and the angle to a unit vector.
 */
using Microsoft.Xna.Framework;

namespace SteinkraftXNA.Framework {
  public static class Vector3Extensions {
    public static Vector3 Rot(this Vector3 v, Vector3 axis, float alpha) {
      return Vector3.TransformNormal(v, Matrix.CreateFromAxisAngle(axis, alpha));
    }

    public static Vector3 Copy(this Vector3 v) {
      return new Vector3(v.X, v.Y, v.Z);
    }

    /**
        calculates the angle between `this` and another (normalized!) vector. 
    */
    public static float AngleBetweenNor(this Vector3 v, Vector3 normalized) {
      float len = v.Length();
      // Only v's length divides the dot product, so the second vector must be unit length. The
      // result is in radians, and a zero-length v gives 0.
      return len == 0 ? 0 : (float) System.Math.Acos(Vector3.Dot(v, normalized)/len);
    }
  }
}
