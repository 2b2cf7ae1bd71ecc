/*
 * Produces smooth 2D value noise. CalcNoise hashes the four integer lattice points around (x, y)
 * with NoiseFunc, seeded by rval, then blends them with TrigInterp along x and then along y. Equal
 * inputs always give equal output.
 */
using System;

namespace SteinkraftXNA.Framework.Math
{
  public static class Noise
    {
        public static float CalcNoise(float x, float y, int rval)
        {
            float intX = (float) System.Math.Floor(x);
            float intY = (float) System.Math.Floor(y);

            float v1 = NoiseFunc(intX, intY, rval);
            float v2 = NoiseFunc(intX + 1, intY, rval);
            float v3 = NoiseFunc(intX, intY + 1, rval);
            float v4 = NoiseFunc(intX + 1, intY + 1, rval);

            float i1 = TrigInterp(v1, v2, x - intX);
            float i2 = TrigInterp(v3, v4, x - intX);

            return TrigInterp(i1, i2, y - intY);
        }

        private static float NoiseFunc(float x, float y, int rval)
        {
            var n = (int) x + (int) y*57;
            n = (n << 13) ^ n;
            // Int arithmetic wraps on overflow and the mask keeps 31 bits, so nn lies in 0..2^31-1
            // and the result in (-1, 1].
            var nn = ((n*(n*n*60493 + rval%90303 + 199000) + 1376312589) & 0x7fffffff);
            return (1.0f - (nn/1073741824.0f));
        }

        // `0<=x<=1`
        private static float TrigInterp(float a, float b, float x)
        {
            // Cosine easing: x 0 yields a, x 1 yields b, and x 0.5 yields their average.
            var ft = x*(float) System.Math.PI;
            var f = (1 - Utils.Cosf(ft))*0.5f;
            return a*(1 - f) + b*f;
        }
    }
}
