/*
 * A first-person camera that keeps a position, a forward vector (Normal), an up vector (LookUp)
 * and U, which is perpendicular to both. Translate, Move and Rotate only change these fields.
 * Update must run afterwards to rebuild ViewMx, and it notifies observers only when the position
 * changed since the previous Update. GetPickRay and CalcFrustum read ViewMx, so they reflect the
 * last Update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SteinkraftXNA.Framework {
  public class PerspectiveCamera : Camera {
    public Vector3 LookUp;
    public Vector3 Normal;
    public Vector3 Pos;
    public Vector3 U;
    public float Yaw;
    private Vector3 oldPos;

    public PerspectiveCamera(Vector3 pos, Vector3 normal, Vector3 lookUp, float fov, float aspectRatio)
      : base(Matrix.CreatePerspectiveFieldOfView(fov, aspectRatio, 0.1f, 1000f), Matrix.Identity, Matrix.Identity) {
      Pos = pos;
      Normal = normal;
      LookUp = lookUp;
      UpdateU();
      oldPos = Pos.Copy();
    }

    public void Translate(float dx, float dy, float dz) {
      Pos.X += dx;
      Pos.Y += dy;
      Pos.Z += dz;
    }

    public void Rotate(Vector3 axis, float alpha) {
      // Only the exact axis (0, 1, 0) adds to Yaw; any other vector, even a scaled up axis, leaves
      // it unchanged.
      if (axis.X == 0 && axis.Y == 1 && axis.Z == 0) {
        Yaw += alpha;
      }

      Vector3 prevLookUp = LookUp.Copy();
      LookUp = LookUp.Rot(axis, alpha);
      // A rotation that would tip LookUp below the horizon is dropped entirely, which keeps the
      // camera from rolling over; Normal and U stay unchanged too.
      if (LookUp.Y < 0) {
        LookUp = prevLookUp;
        return;
      }

      Normal = Normal.Rot(axis, alpha);
      UpdateU();
    }

    private void UpdateU() {
      U = Vector3.Cross(Normal, LookUp);
      U.Normalize();
    }

    public void Update() {
      ViewMx = Matrix.CreateLookAt(Pos, Pos + Normal, LookUp);
      if (!Pos.Equals(oldPos)) {
        NotifyObservers(Pos);
        oldPos = Pos.Copy();
      }
    }

    public Ray GetPickRay(int x, int y) {
      Viewport viewport = MainGame.GetInstance().GraphicsDevice.Viewport;
      // Depths 0 and 1 unproject to the near and far planes, and the ray runs from the near point
      // toward the far one.
      var nearPoint = new Vector3(x, y, 0);
      var farPoint = new Vector3(x, y, 1);
      nearPoint = viewport.Unproject(nearPoint, ProjMx, ViewMx, WorldMx);
      farPoint = viewport.Unproject(farPoint, ProjMx, ViewMx, WorldMx);
      Vector3 direction = farPoint - nearPoint;
      direction.Normalize();
      return new Ray(nearPoint, direction);
    }

    public void RestrictToBox(float minX, float minY, float minZ, float maxX, float maxY, float maxZ) {
      if (Pos.X < minX) {
        Pos.X = minX;
      }

      if (Pos.Y < minY) {
        Pos.Y = minY;
      }

      if (Pos.Z < minZ) {
        Pos.Z = minZ;
      }

      if (Pos.X >= maxX) {
        Pos.X = maxX;
      }

      if (Pos.Y >= maxY) {
        Pos.Y = maxY;
      }

      if (Pos.Z >= maxZ) {
        Pos.Z = maxZ;
      }
    }

    public void MoveUp(float c) {
      // Moves along world Y, whatever LookUp points to.
      Pos += new Vector3(0, c, 0);
    }

    public void MoveDown(float c) {
      Pos += new Vector3(0, -c, 0);
    }

    public BoundingFrustum CalcFrustum() {
      return new BoundingFrustum(ViewMx*ProjMx);
    }
  }
}
