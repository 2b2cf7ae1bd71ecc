/*
 * Fills a mesh with one screen-space rectangle made of two triangles: six vertices of nine floats
 * each, holding position at z 0, texture coordinates, white color and the given alpha. Update can
 * be called again to move or retexture it.
 */
using SteinkraftXNA.Framework.Rendering;

namespace SteinkraftXNA.Rendering.Meshes {
  /**
      Represents a textured, axis-aligned rectangle in 2D space
  */

  public class QuadMesh : Mesh {
    /** constructs a quad at the given position and size with a texture cell as texcoords */

    public QuadMesh(int texRow, int texCol, int x, int y, int w, int h) {
      // Cell (row, col) spans TexCoordFactor*col to TexCoordFactor*(col+1) in u, and likewise in
      // v: col 2 gives u from 2f to 3f, where f is the factor.
      Update(Globals.TexCoordFactor*texCol, Globals.TexCoordFactor*(texCol + 1), Globals.TexCoordFactor*texRow, Globals.TexCoordFactor*(texRow + 1), x, y,
        w, h);
    }

    public QuadMesh(TexCoordRect tcr, int x, int y, int w, int h) : this(tcr, x, y, w, h, 1f) {
    }

    public QuadMesh(TexCoordRect tcr, int x, int y, int w, int h, float alpha) {
      Update(tcr.MinU/Globals.ActTexSize, tcr.MaxU/Globals.ActTexSize, tcr.MinV/Globals.ActTexSize, tcr.MaxV/Globals.ActTexSize, x, y, w, h, alpha);
    }

    public QuadMesh(float minU, float maxU, float minV, float maxV, int x, int y, int w, int h) {
      Update(minU, maxU, minV, maxV, x, y, w, h);
    }

    public QuadMesh(float minU, float maxU, float minV, float maxV, int x, int y, int w, int h, float alpha) {
      Update(minU, maxU, minV, maxV, x, y, w, h, alpha);
    }

    /// <summary>
    /// The Rectangle is top-down while the mesh is y-up. With ScrH 480, Y 10 and Height 50, the
    /// bottom edge of the quad sits at y 420.
    /// </summary>
    public QuadMesh(TexCoordRect texCoordRect, Microsoft.Xna.Framework.Rectangle rectangle, float alpha)
      : this(texCoordRect, rectangle.X, Globals.ScrH - rectangle.Y - rectangle.Height, rectangle.Width, rectangle.Height,
        alpha) {
    }

    public void Update(float minU, float maxU, float minV, float maxV, int x, int y, int w, int h) {
      Update(minU, maxU, minV, maxV, x, y, w, h, 1);
    }

    public void Update(float minU, float maxU, float minV, float maxV, int x, int y, int w, int h, float alpha) {
      // The top edge (y + h) takes minV and the bottom edge maxV, so the texture shows upright in
      // y-up coordinates.
      var qdata = new[] {
        // position    TexCoords   color    alpha
        x, y + h, 0, minU, minV, 1, 1, 1, alpha,
        x, y, 0, minU, maxV, 1, 1, 1, alpha,
        x + w, y, 0, maxU, maxV, 1, 1, 1, alpha,

        x + w, y, 0, maxU, maxV, 1, 1, 1, alpha,
        x + w, y + h, 0, maxU, minV, 1, 1, 1, alpha,
        x, y + h, 0, minU, minV, 1, 1, 1, alpha
        // triangle-wise (x,y,z + u,v + r,g,b,a)[vertex 1], (vertex 2), (vertex 3)
      };

      SetData(qdata);
    }
  }
}
