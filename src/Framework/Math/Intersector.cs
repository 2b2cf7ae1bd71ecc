using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace SteinkraftXNA.Framework.Math
{
    public static class Intersector
    {
        /// <summary>
        /// Möller–Trumbore ray/triangle test. Hits behind the ray origin (t &lt; 0) are rejected,
        /// and isection is written only when true is returned.
        /// </summary>
        private static bool IntersectRayTriangle(Ray ray,  Vector3 t1, Vector3 t2, Vector3 t3, ref Vector3 isection)
        {
            // Find vectors for two edges sharing vert0
            Vector3 edge1 = t2 - t1;
            Vector3 edge2 = t3 - t1;

            // Begin calculating determinant - also used to calculate U parameter
            Vector3 pVec = Vector3.Cross(ray.Direction, edge2);

            // If determinant is 0 (nearly so), ray is parallel to triangle plane, and no intersection
            float det = Vector3.Dot(pVec, edge1);
            if (det == 0.0f) return false;

            float invDet = 1.0f / det;

            var originDiff = ray.Position - t1;

            // Calculate U parameter and test bounds
            float u = Vector3.Dot(originDiff, pVec) * invDet;
            if (u < 0.0f || u > 1.0f) return false;

            // Prepare to test V parameter
            var qVec = Vector3.Cross(originDiff, edge1);

            // Calculate V parameter and test bounds
            float v = Vector3.Dot(ray.Direction, qVec) * invDet;
            if (v < 0.0f || (u + v) > 1.0f) return false;

            // Calculate t, the distance to intersect point
            float t = Vector3.Dot(edge2, qVec) * invDet;
            if (t < 0.0f) return false;

            isection = ray.Position + (ray.Direction*t);
            return true;
        }


        /// <summary>
        /// Each array is a flat triangle list of 9 floats per triangle (three xyz vertices), so its
        /// length must be a multiple of 9. Returns the hit nearest the ray origin and leaves isect
        /// untouched when nothing is hit.
        /// </summary>
        public static bool IntersectRayTriangles(Ray ray, List<float[]> triArrays, ref Vector3 isect)
        {
            var isectTemp = new Vector3();
            float nearest = float.MaxValue;
            var nearestV = new Vector3();

            var ct1 = new Vector3();
            var ct2 = new Vector3();
            var ct3 = new Vector3();

            foreach (var t in triArrays)
            {
                for (var i = 0; i < t.Length; i += 9)
                {
                    Utils.VecSetTo(ref ct1, t[i + 0], t[i + 1], t[i + 2]);
                    Utils.VecSetTo(ref ct2, t[i + 3], t[i + 4], t[i + 5]);
                    Utils.VecSetTo(ref ct3, t[i + 6], t[i + 7], t[i + 8]);

                    if (!IntersectRayTriangle(ray, ct1, ct2, ct3, ref isectTemp))
                        continue;

                    var distToTarget = (ray.Position - isectTemp).Length();

                    if (distToTarget < nearest)
                    {
                        nearest = distToTarget;
                        nearestV = isectTemp;
                    }
                }
            }

            // nearest can only still equal MaxValue when no triangle was hit.
            if (nearest != float.MaxValue)
            {
                isect = nearestV;
                return true;
            }
            return false;
        }
    }
}
