/*
 * Builds and draws one mesh for all terrain entities inside an x/z rectangle. The constructor runs
 * Update at once. Update fetches the entities and per-type counts, sizes a single vertex array
 * from them, writes each entity's quads through AddQuadOnBlockFace and hands the array to the
 * mesh. Render draws only if the last Update found entities.
 */
using System.Collections.Generic;
using SteinkraftXNA.Framework.Rendering;

namespace SteinkraftXNA.Rendering.Meshes {
  public class EntityBatch : System.IDisposable {
    private readonly int maxX;
    private readonly int maxZ;
    private readonly int minX;
    private readonly int minZ;
    private readonly Terrain t;
    private bool empty;
    private Mesh mesh;

    public EntityBatch(Terrain t, int minX, int maxX, int minZ, int maxZ) {
      empty = true;
      this.t = t;
      this.minX = minX;
      this.maxX = maxX;
      this.minZ = minZ;
      this.maxZ = maxZ;
      Update();
    }

    public void Dispose() {
      Framework.Utils.SafeDispose(ref mesh);
    }

    public void Update() {
      int numGlass = 0, numCrossed = 0, numDoors = 0;
      List<Entity> es = t.GetEntitiesInArea(minX, maxX, minZ, maxZ, ref numGlass, ref numCrossed, ref numDoors);
      // An empty area drops the mesh; SafeDispose nulls it, so a later non-empty Update creates a
      // new one.
      if (es.Count == 0) {
        Framework.Utils.SafeDispose(ref mesh);
        empty = true;
        return;
      }

      // glass has 6 quads, crossed entities and doors have 4, everything else 1
      int len = (es.Count + numGlass*5 + numCrossed*3 + numDoors*3)*6*9;
      var coords = new float[len];
      int index = 0;
      foreach (Entity e in es) {
        int offX = 0, offZ = 0;
        // A wall-mounted entity is lit by the column of the neighbouring block it faces toward;
        // doors reset this to their own column.
        switch (e.Cface) {
          case CubeFace.Front:
            offZ = 1;
            break;

          case CubeFace.Back:
            offZ = -1;
            break;

          case CubeFace.Left:
            offX = -1;
            break;

          case CubeFace.Right:
            offX = 1;
            break;
        }

        if (Terrain.IsDoorIndex(e.Type)) {
          offX = offZ = 0;
        }

        // Brightness halves when IsBlockAbove reports a block over that column; torches always
        // keep full brightness.
        float bri = t.IsBlockAbove(e.Pos.X + offX, e.Pos.Y, e.Pos.Z + offZ) ? 0.5f : 1.0f;
        int trow = 2 + (int) (e.Type);
        bri = e.Type == EntityType.Torch ? 1.0f : bri;

        if (e.Type == EntityType.Flower || (e.Type == EntityType.Torch && e.Cface == CubeFace.Top) ||
            e.Type == EntityType.Mushroom) {
          // The ±0.5 offsets shift the four side quads half a block along x or z, placing them
          // inside the entity's own cell.
          index = AddQuadOnBlockFace(e.Pos, CubeFace.Left, trow, 8, coords, index, bri, 0.5f, 0, 0);
          index = AddQuadOnBlockFace(e.Pos, CubeFace.Right, trow, 8, coords, index, bri, -0.5f, 0, 0);
          index = AddQuadOnBlockFace(e.Pos, CubeFace.Front, trow, 8, coords, index, bri, 0, 0, -0.5f);
          index = AddQuadOnBlockFace(e.Pos, CubeFace.Back, trow, 8, coords, index, bri, 0, 0, 0.5f);
        } else if (e.Type == EntityType.DoorX || e.Type == EntityType.DoorZOpen) {
          trow = 1;
          // Doors are two blocks tall: offY 0 with texture row 1 draws the lower half and offY 1
          // with row 0 the upper half. The -1 offset moves one quad of each pair one block along
          // the axis. An open door of one axis shares the layout of a closed door of the other.
          index = AddQuadOnBlockFace(e.Pos, CubeFace.Left, trow, 8, coords, index, bri, 0, 0, 0);
          index = AddQuadOnBlockFace(e.Pos, CubeFace.Right, trow, 8, coords, index, bri, -1, 0, 0);
          trow = 0;
          index = AddQuadOnBlockFace(e.Pos, CubeFace.Left, trow, 8, coords, index, bri, 0, 1, 0);
          index = AddQuadOnBlockFace(e.Pos, CubeFace.Right, trow, 8, coords, index, bri, -1, 1, 0);
        } else if (e.Type == EntityType.DoorZ || e.Type == EntityType.DoorXOpen) {
          trow = 1;
          index = AddQuadOnBlockFace(e.Pos, CubeFace.Front, trow, 8, coords, index, bri, 0, 0, -1);
          index = AddQuadOnBlockFace(e.Pos, CubeFace.Back, trow, 8, coords, index, bri, 0, 0, 0);
          trow = 0;
          index = AddQuadOnBlockFace(e.Pos, CubeFace.Front, trow, 8, coords, index, bri, 0, 1, -1);
          index = AddQuadOnBlockFace(e.Pos, CubeFace.Back, trow, 8, coords, index, bri, 0, 1, 0);
        } else if (e.Type == EntityType.Glass) {
          // Glass has no attachment face, so it is lit by its own column.
          bri = t.IsBlockAbove(e.Pos.X, e.Pos.Y, e.Pos.Z) ? 0.5f : 1.0f;
          index = AddQuadOnBlockFace(e.Pos, CubeFace.Left, trow, 8, coords, index, bri);
          index = AddQuadOnBlockFace(e.Pos, CubeFace.Right, trow, 8, coords, index, bri);
          index = AddQuadOnBlockFace(e.Pos, CubeFace.Top, trow, 8, coords, index, bri);
          index = AddQuadOnBlockFace(e.Pos, CubeFace.Bottom, trow, 8, coords, index, bri);
          index = AddQuadOnBlockFace(e.Pos, CubeFace.Front, trow, 8, coords, index, bri);
          index = AddQuadOnBlockFace(e.Pos, CubeFace.Back, trow, 8, coords, index, bri);
        } else {
          index = AddQuadOnBlockFace(e.Pos, e.Cface, trow, 8, coords, index, bri);
        }
      }

      // The mesh object is reused across updates, and SetData replaces its contents.
      if (mesh == null) {
        mesh = new Mesh();
      }
      mesh.SetData(coords);
      empty = false;
    }

    public void Render() {
      if (!empty) {
        mesh.Render();
      }
    }

    private int AddQuadOnBlockFace(BlockPos pos, CubeFace cface, int trow, int tcol, float[] coords, int startIndex, float brightness) {
      return AddQuadOnBlockFace(pos, cface, trow, tcol, coords, startIndex, brightness, 0, 0, 0);
    }

    private static int AddQuadOnBlockFace(BlockPos pos, CubeFace cface, int trow, int tcol, float[] coords, int startIndex, float brightness, float offX, float offY, float offZ) {
      var absPos = new float[3];
      var cell = new TexCell(trow, tcol);
      absPos[0] = pos.X + offX;
      absPos[1] = pos.Y + offY;
      absPos[2] = pos.Z + offZ;
      // The face index times 12 picks that face's values in CubeVertices. Corners 0-1-2 and 2-3-0
      // split the face into two triangles, and each call returns the advanced write index.
      startIndex = CubeVertices.BuildTri((int) cface*4*3, 0, 1, 2, coords, startIndex, cell, 1.0f, false, absPos, brightness);
      startIndex = CubeVertices.BuildTri((int) cface*4*3, 2, 3, 0, coords, startIndex, cell, 1.0f, false, absPos, brightness);
      return startIndex;
    }
  }
}
